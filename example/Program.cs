/*
 * Logs in to the application server given on the command line through AppServerProxy, and only
 * when ProgramLogin answers 0 asks for the server's date and runs the fifth argument as SQL,
 * printing each answer. Show prints an object[] answer as {a, b} and any other value as its
 * Convert.ToString text.
 */
using System;
using KNmRcpfsBD;

namespace Example
{
    /// <summary>
    /// Does the desktop application's part: creates the proxy, connects, logs in and asks the server.
    /// Arguments: server service user password sql
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            AppServerProxy proxy = new AppServerProxy();
            proxy.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            int result = proxy.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: {0} error: '{1}' data: {2}", result, error, Show(dataOut));
            if (result == 0)
            {
                Console.WriteLine("BuscarFechaServidor: {0}", proxy.BuscarFechaServidor());
                string sqlError;
                result = proxy.EjecutarSQL(new object[] { args[4] }, out dataOut, out sqlError);
                Console.WriteLine("EjecutarSQL: {0} error: '{1}' data: {2}", result, sqlError, Show(dataOut));
            }
            // Dispose is reached whether or not the login succeeded, since the zero check only
            // guards the two server calls.
            proxy.Dispose();
        }

        static string Show(object value)
        {
            object[] values = value as object[];
            // A null answer prints as an empty string because Convert.ToString of a null object
            // gives one; array items are joined with their own ToString, so nested arrays show
            // only their type name.
            return values == null ? Convert.ToString(value) : "{" + string.Join(", ", values) + "}";
        }
    }
}
