// Stand-in for the application server, which is the product's whole back end and can't be had
// here. It hosts IAppServerWcf over net.tcp as ServiceWrapper reaches it, one session per client,
// and computes every answer from what the call brought. Under Mono an object-typed part can't
// carry an object[], so those answers are written out as text, and a fault's own message is sent
// only with IncludeExceptionDetailInFaults.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using KNmRcpfsBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerStub : IAppServerWcf
    {
        static int sessions;
        string user;
        readonly List<string> providers = new List<string>();

        // Arguments: port service
        static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Listening on net.tcp://localhost:{0}/{1}", args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Start(int port, string service)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerStub));
            host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/" + service);
            host.Open();
            return host;
        }

        static string Show(object value)
        {
            object[] values = value as object[];
            if (values != null)
                return "{" + string.Join(", ", Array.ConvertAll(values, Show)) + "}";
            return value is string ? "'" + value + "'" : value == null ? "null" : value.ToString();
        }

        void CheckLogin(string ProviderName = null)
        {
            if (user == null)
                throw new FaultException("Sesion sin login");
            if (ProviderName != null && !providers.Contains(ProviderName))
                providers.Add(ProviderName);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Usuario vacio";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user, Interlocked.Increment(ref sessions) };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin(ProviderName);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin(ProviderName);
            RecsOut = Params.Length;
            return Show(new object[] { CommandText, Params });
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin(ProviderName);
            return Show(Data);
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin(ProviderName);
            return Show(new object[] { ProviderName, OwnerData });
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin(ProviderName);
            return Show(new object[] { Row, RequestType });
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin(ProviderName);
            if (string.IsNullOrEmpty(CommandText))
                throw new FaultException("CommandText vacio");
            Params = Show(new object[] { CommandText, Params });
            OwnerData = ProviderName + " " + Show(OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Console.WriteLine("ActualizarSalidas {0}: {1}", user, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[] { pArrPrograma, pStParams, pStTipUsua, pStCodUsua };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            Console.WriteLine("AsignaEmpresa {0}: {1}", user, Show(pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
