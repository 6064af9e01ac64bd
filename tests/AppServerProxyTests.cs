/*
 * Drives AppServerProxy against AppServerStub hosted in the test process: the constructor picks a
 * free loopback port, starts the stub there and points the proxy at it, and Dispose closes the
 * host, once per test since xUnit builds a new instance for each. Most tests first log in through
 * Login, because the stub faults any call from a session with no user, and then check how the
 * proxy turns arguments and answers (null, DBNull, arrays, faults, lost connections) into what the
 * stub shows. RestartServer, FaultChannel and the Channel property reach into the host and the
 * proxy's hidden channel to stage broken connections. ServerConsole captures what the stub prints,
 * which works because it shares this process's Console.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.ServiceModel.Channels;
using AppServer;
using Xunit;

namespace KNmRcpfsBD.Tests
{
    /// <summary>
    /// Each test uses AppServerProxy as the desktop application does (Set_Appserver, ProgramLogin,
    /// then the call), against the stand-in server hosted on a free localhost port.
    /// </summary>
    public class AppServerProxyTests : IDisposable
    {
        /// <summary>
        /// The same name is the stub's endpoint path and the proxy's service argument, so the two
        /// addresses agree.
        /// </summary>
        const string Service = "KNmRcpfs";
        /// <summary>
        /// Finds private and protected instance members: the proxy's "com" field, Mono's real proxy
        /// field and CommunicationObject.Fault.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Text the proxy is expected to append straight after the exception type's name when
        /// Generic loses its connection.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly int port;
        readonly AppServerProxy proxy = new AppServerProxy();
        ServiceHost host;
        object dataOut;
        string error;
        /// <summary>
        /// Starts as "o", which is why several expected answers contain 'o'.
        /// </summary>
        object owner = "o";
        int count;

        public AppServerProxyTests()
        {
            // Port 0 lets the system choose a free port; the listener is stopped again so the stub
            // can bind that same port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The port is kept in a field so RestartServer can reopen the stub at the same address
            // the proxy already points to.
            host = AppServerStub.Start(port, Service);
            proxy.Set_Appserver("localhost:" + port, Service);
        }

        public void Dispose()
        {
            host.Close();
        }

        /// <summary>
        /// "ana" is the user the console tests expect in the stub's output; an empty user makes the
        /// stub answer 1 with "Usuario vacio" and store no user.
        /// </summary>
        int Login(string user = "ana")
        {
            return proxy.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error);
        }

        void RestartServer()
        {
            // Closing drops every session, so the new host gives the proxy a fresh AppServerStub
            // instance with no user; later calls succeed only if the proxy logs in again.
            host.Close();
            host = AppServerStub.Start(port, Service);
        }

        IClientChannel Channel
        {
            // Reads the proxy's private field named "com" by name, so renaming that field breaks
            // these tests only at run time.
            get { return (IClientChannel)typeof(AppServerProxy).GetField("com", Hidden).GetValue(proxy); }
        }

        // Faults the channel as a broken connection does on .NET. Mono leaves its channel open after
        // one, so this reaches Mono's channel behind the transparent proxy.
        void FaultChannel()
        {
            RealProxy real = RemotingServices.GetRealProxy(Channel);
            object channel = real.GetType().GetField("channel", Hidden).GetValue(real);
            // Calls the protected Fault on the channel object itself, moving it to the Faulted
            // state without any network error.
            typeof(CommunicationObject).GetMethod("Fault", Hidden).Invoke(channel, null);
        }

        static string ServerConsole(Action call)
        {
            TextWriter console = Console.Out;
            StringWriter written = new StringWriter();
            Console.SetOut(written);
            // Console.Out is restored in finally, so a throwing call doesn't leave later output
            // captured.
            try { call(); } finally { Console.SetOut(console); }
            return written.ToString();
        }

        [Fact]
        public void SetAppserver_ReachesTheServer()
        {
            // With no login yet the stand-in answers with its fault.
            Assert.Equal("Sesion sin login", Assert.Throws<COMException>(() => proxy.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void ProgramLogin_GivesTheServersAnswer()
        {
            Assert.Equal(0, Login());
            Assert.Equal("", error);
            // The stub answers a login with {user, session count}, so index 0 is the user name.
            Assert.Equal("ana", ((object[])dataOut)[0]);
            Assert.Equal(1, Login(""));
            Assert.Equal("Usuario vacio", error);
        }

        [Fact]
        public void AS_GetRecords_SendsNullTextAsEmptyWrapsAValueAndClearsParams()
        {
            Login();
            object prms = "x";
            // The null CommandText arrives as '' and the single value "x" arrives wrapped as
            // {'x'}, so the stub's RecsOut, the Params length, is 1; afterwards prms is expected
            // to be cleared to "".
            Assert.Equal("{'', {'x'}}", proxy.AS_GetRecords("clientes", -1, out count, 0, null, ref prms, ref owner));
            Assert.Equal(1, count);
            Assert.Equal("", prms);
        }

        [Fact]
        public void AS_GetRecords_SendsDBNullAsEmptyAndAnArrayAsItIs()
        {
            Login();
            object prms = DBNull.Value;
            // DBNull arrives as a one-item array holding an empty string; an object[] arrives
            // unchanged, so 2 stays a number.
            Assert.Equal("{'sql', {''}}", proxy.AS_GetRecords("clientes", -1, out count, 0, "sql", ref prms, ref owner));
            prms = new object[] { "a", 2 };
            Assert.Equal("{'sql', {'a', 2}}", proxy.AS_GetRecords("clientes", -1, out count, 0, "sql", ref prms, ref owner));
        }

        [Fact]
        public void AS_ApplyUpdates_GivesANullAnswerAsDBNull()
        {
            Login();
            // The stub returns null, which the proxy is expected to hand back as DBNull.Value.
            Assert.Same(DBNull.Value, proxy.AS_ApplyUpdates("clientes", "delta", -1, out count, ref owner));
            Assert.Equal(0, count);
        }

        [Fact]
        public void AS_DataRequest_SendsTheArrayAndDBNullAsEmpty()
        {
            Login();
            Assert.Equal("{'a', 1}", proxy.AS_DataRequest("clientes", new object[] { "a", 1 }));
            Assert.Equal("{''}", proxy.AS_DataRequest("clientes", DBNull.Value));
        }

        [Fact]
        public void AS_GetProviderNames_ListsTheProvidersAskedFor()
        {
            Login();
            proxy.AS_RowRequest("clientes", "fila", 1, ref owner);
            // The stub records provider names only from calls that pass one, without duplicates;
            // Login passes none, so the RowRequest leaves exactly "clientes".
            Assert.Equal("clientes", proxy.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_GivesTheServersAnswer()
        {
            Login();
            Assert.Equal("{'clientes', 'o'}", proxy.AS_GetParams("clientes", ref owner));
        }

        [Fact]
        public void AS_RowRequest_GivesTheServersAnswer()
        {
            Login();
            // The stub answers with Row and RequestType, so 2 shows unquoted.
            Assert.Equal("{'fila', 2}", proxy.AS_RowRequest("clientes", "fila", 2, ref owner));
        }

        [Fact]
        public void AS_Execute_GivesBackParamsAndOwnerData()
        {
            Login();
            object prms = "p";
            proxy.AS_Execute("clientes", "borrar", ref prms, ref owner);
            // Both ref arguments come back replaced: Params by the text of the command and old
            // params, OwnerData by the provider name and the old owner text.
            Assert.Equal("{'borrar', 'p'}", prms);
            Assert.Equal("clientes 'o'", owner);
        }

        [Fact]
        public void Generic_SendsTheArrayAndDBNullAsEmpty()
        {
            Login();
            Assert.Equal(2, proxy.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
            // The stub echoes the array and returns its length, so DBNull sent as {""} gives 1.
            Assert.Equal(1, proxy.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_GivesTheServersClock()
        {
            Login();
            // The stub reads DateTime.Now in this same process, so a one-minute window leaves room
            // for the call's duration.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            Login();
            Assert.Contains("ActualizarSalidas ana: PRG01", ServerConsole(() => proxy.ActualizarSalidas("PRG01")));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesTheServersAnswer()
        {
            Login();
            proxy.BuscarPathProgramaArreglo(new object[] { "PRG01" }, "p", "A", "ana", out dataOut);
            // The nested array comes back as a single element, not flattened.
            Assert.Equal(new object[] { new object[] { "PRG01" }, "p", "A", "ana" }, dataOut);
        }

        [Fact]
        public void GenerarRMT_GivesTheServersAnswer()
        {
            Login();
            Assert.Equal(2, proxy.GenerarRMT(new object[] { "a", "b" }));
        }

        [Fact]
        public void AsignaEmpresa_ReachesTheServer()
        {
            Login();
            // The stub's Show quotes strings, hence '01'.
            Assert.Contains("AsignaEmpresa ana: {'01'}", ServerConsole(() => proxy.AsignaEmpresa(new object[] { "01" })));
        }

        [Fact]
        public void EjecutarSQL_GivesTheServersAnswer()
        {
            Login();
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal("", error);
            Assert.Equal(new object[] { "select 1" }, dataOut);
        }

        [Fact]
        public void Reconnect_ReplaysTheLoginAfterTheServerRestarts()
        {
            Login();
            // After each restart the session has no user, so these calls pass only if the proxy
            // reconnects and replays the last login; the second restart checks the replay happens
            // again.
            RestartServer();
            object prms = "x";
            Assert.Equal("{'', {'x'}}", proxy.AS_GetRecords("clientes", -1, out count, 0, "", ref prms, ref owner));
            RestartServer();
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        }

        [Fact]
        public void Reconnect_ReplacesAFaultedChannel()
        {
            Login();
            // Expects the proxy to replace the faulted channel with a new one and the call to
            // succeed.
            FaultChannel();
            Assert.Equal("{'clientes', 'o'}", proxy.AS_GetParams("clientes", ref owner));
        }

        [Fact]
        public void Reconnect_RefusedReplayBecomesCOMExceptionWithItsText()
        {
            Login("");
            // The replayed login uses the empty user and is refused, and the proxy is expected to
            // raise that refusal's error text as a COMException.
            RestartServer();
            Assert.Equal("Usuario vacio", Assert.Throws<COMException>(() => proxy.AS_ApplyUpdates("clientes", "delta", -1, out count, ref owner)).Message);
        }

        [Fact]
        public void Errors_ServerFaultBecomesCOMExceptionWithItsMessage()
        {
            Login();
            object prms = "p";
            // An empty CommandText makes the stub throw its own fault, whose message reaches the
            // client because the stub includes fault details.
            Assert.Equal("CommandText vacio", Assert.Throws<COMException>(() => proxy.AS_Execute("clientes", "", ref prms, ref owner)).Message);
        }

        [Fact]
        public void Errors_LostConnectionInProgramLoginAnswersZeroWithTheText()
        {
            Login();
            host.Close();
            // With the host closed, ProgramLogin is expected not to throw but to answer 0, set
            // dataOut to 0 and put the exception's text in error.
            Assert.Equal(0, Login());
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Errors_LostConnectionInGenericNamesTheTypeAndInactivity()
        {
            Login();
            host.Close();
            // The expected message is the full type name of the exception, here TimeoutException,
            // followed directly by Inactividad.
            Assert.Equal("System.TimeoutException" + Inactividad, Assert.Throws<COMException>(() => proxy.Generic(new object[] { "a" }, out dataOut)).Message);
        }

        [Fact]
        public void Errors_LostConnectionInAS_ExecuteCarriesItsMessage()
        {
            Login();
            FaultChannel();
            object prms = "p";
            // Compared with a new CommunicationObjectFaultedException's message, so the test
            // follows the framework's default text instead of a literal.
            Assert.Equal(new CommunicationObjectFaultedException().Message,
                Assert.Throws<COMException>(() => proxy.AS_Execute("clientes", "borrar", ref prms, ref owner)).Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            IClientChannel channel = Channel;
            // No call was made, so the channel is closed from its unopened state.
            proxy.Dispose();
            Assert.Equal(CommunicationState.Closed, channel.State);
        }

        [Fact]
        public void Dispose_AbortsAFaultedChannel()
        {
            // A faulted channel's Close throws, so the proxy is expected to Abort it, which also
            // ends in Closed; Channel is read after Dispose to see that state.
            FaultChannel();
            proxy.Dispose();
            Assert.Equal(CommunicationState.Closed, Channel.State);
        }
    }
}
