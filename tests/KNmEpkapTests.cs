/*
 * These tests check KNmEpkap against a KNmEpkapWCF service. The constructor hosts that service on
 * a free loopback port, and Dispose tears down both the client and the host. xUnit builds a new
 * instance for each test, so each test gets its own server object and port. Calls must come in
 * order: Set_Appserver first, then ProgramLogin for everything except BuscarFechaServidor, because
 * the service faults on a session that has not logged in. RestartServer drops the live session on
 * the same port to imitate a lost connection.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KNmEpkapBD.Tests
{
    /// <summary>
    /// Each test calls KNmEpkap as a COM client would, against the stand-in's service hosted on a
    /// loopback port of its own.
    /// </summary>
    public class KNmEpkapTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;
        private readonly KNmEpkap server = new KNmEpkap();

        /// <summary>
        /// Provider data is shared by all sessions of the stand-in, so each test has a provider of its own.
        /// </summary>
        private readonly string provider = "Provider" + Guid.NewGuid().ToString("N");

        public KNmEpkapTests()
        {
            // Port 0 makes the operating system pick a free port. The listener is stopped at once
            // so that the ServiceHost can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = KNmEpkapWCF.Host(port);
        }

        public void Dispose()
        {
            server.Dispose();
            // Abort ends open sessions at once instead of waiting for them to close gracefully.
            host.Abort();
        }

        private void Connect()
        {
            server.Set_Appserver("127.0.0.1", port.ToString());
        }

        private void Login()
        {
            Connect();
            object dataOut;
            string error;
            // The service accepts any non-empty user and password and records the user for this
            // session only.
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secreta" }, out dataOut, out error));
        }

        private void RestartServer()
        {
            // The new host starts a fresh per-session service, so the client's session is gone.
            // Provider data and Salidas are static, so they survive the restart.
            host.Abort();
            host = KNmEpkapWCF.Host(port);
        }

        [Fact]
        public void SetAppserverReachesTheServerAndItsClock()
        {
            Connect();

            DateTime fecha = server.BuscarFechaServidor();

            // The window allows for the gap between the server reading its clock and the test
            // reading its own.
            Assert.InRange(fecha, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramLoginReturnsTheServerDataOrItsRefusal()
        {
            Connect();
            object dataOut;
            string error;

            // An empty password fails the service's check, giving code 1 and its message.
            Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("The password is missing", error);
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secreta" }, out dataOut, out error));
            // The reply holds the user and the company. The company stays empty until
            // AsignaEmpresa is called.
            Assert.Equal(new object[] { "ana", "" }, (object[])dataOut);
        }

        [Fact]
        public void ProviderWritesStoreTheDeltaAndRunTheCommand()
        {
            Login();
            object param = null;
            object ownerData = null;
            int errorCount;

            object applied = server.AS_ApplyUpdates(provider, new byte[] { 1, 2, 3 }, 0, out errorCount, ref ownerData);
            server.AS_Execute(provider, "CERRAR", ref param, ref ownerData);

            // The service returns null, yet the test requires DBNull.Value, so KNmEpkap's result
            // for null is pinned here.
            Assert.Equal(DBNull.Value, applied);
            Assert.Equal(0, errorCount);
            // AS_Execute writes "provider ran command" into OwnerData, and the ref argument
            // carries that back.
            Assert.Equal(provider + " ran CERRAR", ownerData);
        }

        [Fact]
        public void ProviderReadsWrapParamsAndClearThem()
        {
            Login();
            object ownerData = null;
            int errorCount;
            int recsOut;
            server.AS_ApplyUpdates(provider, new byte[] { 7, 8 }, 0, out errorCount, ref ownerData);
            object param = DBNull.Value;
            object single = 5;

            // A Count of 0 takes no records. This call only exercises a non-array Params value.
            server.AS_GetRecords(provider, 0, out recsOut, 0, "", ref single, ref ownerData);
            object records = server.AS_GetRecords(provider, -1, out recsOut, 0, null, ref param, ref ownerData);

            // Only the packet {7, 8} was stored under this test's own provider, so concatenating
            // every record gives those two bytes and RecsOut is 1.
            Assert.Equal(new byte[] { 7, 8 }, records);
            Assert.Equal(1, recsOut);
            // The service never changes Params. The test still requires both ref values to come
            // back as empty strings.
            Assert.Equal("", param);
            Assert.Equal("", single);
            Assert.Contains(provider, (string)server.AS_GetProviderNames());
            // AS_GetParams answers with the number of packets stored for the provider, which is 1
            // here.
            Assert.Equal(1, server.AS_GetParams(provider, ref ownerData));
            Assert.Equal("fila", server.AS_RowRequest(provider, "fila", 0, ref ownerData));
        }

        [Fact]
        public void DataRequestAndGenericSendDBNullAsOneEmptyString()
        {
            Login();
            object dataOut;

            // The service shows the array it received. This line pins a DBNull argument as an
            // array holding one empty string.
            Assert.Equal(provider + " received [\"\"]", server.AS_DataRequest(provider, DBNull.Value));
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            // Generic puts the session's company (empty here) in front of the data it received and
            // returns the data's length: {""} becomes {"", ""} with result 1.
            Assert.Equal(new object[] { "", "" }, (object[])dataOut);
        }

        [Fact]
        public void AsignaEmpresaIsKeptForTheSession()
        {
            Login();
            object dataOut;

            // The service instance lives for the whole session, so the company set here is still
            // there for the next Generic call.
            server.AsignaEmpresa(new object[] { "EMP01" });
            server.Generic(new object[] { "x" }, out dataOut);

            Assert.Equal(new object[] { "EMP01", "x" }, (object[])dataOut);
        }

        [Fact]
        public void ProgramFunctionsReachTheServer()
        {
            Login();
            object dataOut;

            server.ActualizarSalidas("PRG01");
            server.BuscarPathProgramaArreglo(new object[] { "A", "B" }, "?x", "U", "ana", out dataOut);

            // Salidas is static and shared by the whole test process, so the test checks
            // membership rather than the full list.
            Assert.Contains("PRG01", KNmEpkapWCF.Salidas);
            // Each program becomes type/code/program followed by the parameters, so "U", "ana",
            // "A", "?x" gives "U/ana/A?x".
            Assert.Equal(new object[] { "U/ana/A?x", "U/ana/B?x" }, (object[])dataOut);
            Assert.Equal(2, server.GenerarRMT(new object[] { "a", "b" }));
        }

        [Fact]
        public void EjecutarSQLReturnsCodeDataAndError()
        {
            Login();
            object dataOut;
            string error;

            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // The reply holds the session's company, still empty, followed by the SQL text.
            Assert.Equal(new object[] { "", "SELECT 1" }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void LostConnectionRetriesOnceWithTheLoginReplayed()
        {
            Login();
            object dataOut;
            string error;

            RestartServer();
            object param = DBNull.Value;
            object ownerData = null;
            int recsOut;
            // This call follows a restart. The test expects it to succeed with 0 records, because
            // nothing was stored under this provider.
            server.AS_GetRecords(provider, -1, out recsOut, 0, "", ref param, ref ownerData);
            RestartServer();
            int ret = server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error);
            RestartServer();
            // After a third restart, the test expects Generic to fail. The COMException message
            // must end with the inactivity text.
            COMException inactivity = Assert.Throws<COMException>(() => server.Generic(new object[] { "x" }, out dataOut));

            Assert.Equal(0, recsOut);
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", inactivity.Message);
            Assert.Equal(0, ret);
        }

        [Fact]
        public void ServerFaultsReachTheCallerAsCOMException()
        {
            Connect();
            object dataOut;

            COMException providerFault = Assert.Throws<COMException>(() => server.AS_GetProviderNames());
            COMException genericFault = Assert.Throws<COMException>(() => server.Generic(new object[] { "x" }, out dataOut));

            // With no login, the service's fault text arrives unchanged as the COMException
            // message, both for provider calls and for Generic.
            Assert.Equal("The session has not logged in: call ProgramLogin first", providerFault.Message);
            Assert.Equal("The session has not logged in: call ProgramLogin first", genericFault.Message);
        }

        [Fact]
        public void DisposeClosesTheChannelAndNeedsNone()
        {
            // Disposing an instance that never connected must not throw.
            new KNmEpkap().Dispose();
            Login();

            server.Dispose();

            // Once disposed, a call that needs no login still throws COMException.
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }
    }
}
