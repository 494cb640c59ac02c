/*
 * Tests ComBridge against the AppServer.KNmFaConWCF service, hosted in the same process over
 * net.tcp. xUnit builds a new ComBridgeTests for each test, so each test gets its own free
 * loopback port and a host that knows ana:secreto, and Dispose aborts that host. A bridge is made
 * through Interaction.CreateObject by ProgId, pointed at localhost and the port, and logged in
 * before the call under test. RestartServer replaces the host on the same port, so tests can check
 * what the bridge does after its session is gone.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Microsoft.VisualBasic;
using Xunit;

namespace KactusComBridge.Tests
{
    /// <summary>
    /// Each test hosts the stand-in application server on a free loopback port and drives a
    /// ComBridge as a COM client does: Set_Appserver, ProgramLogin, then the call.
    /// </summary>
    public class ComBridgeTests : IDisposable
    {
        /// <summary>
        /// Shared by the host and by every bridge in this test; set once in the constructor.
        /// </summary>
        readonly int port;
        ServiceHost host;

        public ComBridgeTests()
        {
            // Binding to port 0 makes the OS pick a free port; the listener is stopped at once so
            // that Start can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServer.KNmFaConWCF.Start(port, new[] { "ana:secreto" });
        }

        public void Dispose()
        {
            // Abort shuts the host down at once, without the graceful close that Close performs.
            host.Abort();
        }

        ComBridge Connect()
        {
            // The cast expects the object created for this ProgId to be a ComBridge.
            var bridge = (ComBridge)Interaction.CreateObject("KNmFaConBD.KNmFaCon", "");
            bridge.Set_Appserver("localhost", port.ToString());
            return bridge;
        }

        ComBridge LogIn()
        {
            ComBridge bridge = Connect();
            object output;
            string error;
            // Because the login is asserted here, any test that uses LogIn fails at this line if
            // the login is refused.
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "secreto" }, out output, out error));
            return bridge;
        }

        /// <summary>
        /// Closes the server and opens it again on the same address, so the bridge's session is lost.
        /// </summary>
        void RestartServer()
        {
            host.Close();
            // Passing no pairs does not remove ana: Users is static and Start only adds to it. The
            // bridge's old session is lost, but logging in again as ana:secreto still succeeds,
            // and the retry test depends on that.
            host = AppServer.KNmFaConWCF.Start(port, new string[0]);
        }

        [Fact]
        public void ProgramLogin_AcceptsTheRightPasswordAndPassesOnTheRefusalText()
        {
            ComBridge bridge = Connect();
            object output;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "secreto" }, out output, out error));
            // The service answers a good login with a one-item array holding the user name.
            Assert.Equal(new object[] { "ana" }, (object[])output);
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "ana", "mal" }, out output, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
        }

        [Fact]
        public void MidasReads_ReturnWhatTheServiceComputedFromTheInput()
        {
            Midas.IAppServer app = LogIn();
            int recsOut;
            object parameters = new object[] { 1, 2 };
            object owner = "o1";
            // Traced through the service: "clientes" + " SELECT" + " [1,2]" + " o1". The object
            // holding an array arrives as the service's object[] Params, and recsOut is its
            // Length, 2.
            Assert.Equal("clientes SELECT [1,2] o1", app.AS_GetRecords("clientes", -1, out recsOut, 0, "SELECT", ref parameters, ref owner));
            Assert.Equal(2, recsOut);
            Assert.Equal("pedidos [a,b]", app.AS_DataRequest("pedidos", new object[] { "a", "b" }));
            Assert.Equal("clientes o1", app.AS_GetParams("clientes", ref owner));
            Assert.Equal("clientes 7 2 o1", app.AS_RowRequest("clientes", 7, 2, ref owner));
            // The service's providers list records each provider name once, in order of first use
            // in the session: clientes, then pedidos.
            Assert.Equal("clientes,pedidos", app.AS_GetProviderNames());
        }

        [Fact]
        public void MidasWrites_ApplyUpdatesGivesDBNullForNullAndExecuteReachesTheService()
        {
            Midas.IAppServer app = LogIn();
            int errors;
            object owner = "o1";
            // The service returns null; the bridge is expected to hand DBNull.Value to the caller
            // instead.
            Assert.Equal(DBNull.Value, app.AS_ApplyUpdates("clientes", "delta", 0, out errors, ref owner));
            Assert.Equal(0, errors);
            object parameters = 5;
            app.AS_Execute("clientes", "DELETE", ref parameters, ref owner);
            // The service writes "provider command params" into OwnerData; the ref owner is
            // expected to come back updated.
            Assert.Equal("clientes DELETE 5", owner);
        }

        [Fact]
        public void Generic_ReturnsTheServiceCountAndOutput()
        {
            object output;
            // The service echoes the input and returns its length, 2.
            Assert.Equal(2, LogIn().Generic(new object[] { "x", 3 }, out output));
            Assert.Equal(new object[] { "x", 3 }, (object[])output);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServerClock()
        {
            // The check allows one minute either way, because the service reads DateTime.Now at a
            // different moment from the test.
            Assert.InRange(LogIn().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramPathsAndExits_ReachTheService()
        {
            ComBridge bridge = LogIn();
            object paths;
            bridge.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-p", "ADM", "ana", out paths);
            // The service builds each path as type/user/code.exe followed by the params.
            Assert.Equal(new object[] { "ADM/ana/NM001.exe -p", "ADM/ana/NM002.exe -p" }, (object[])paths);
            // Salidas is static and outlives each test, so putting the port into the code lets
            // this test find its own entry.
            string code = "NM" + port;
            bridge.ActualizarSalidas(code);
            Assert.Contains("ana " + code, AppServer.KNmFaConWCF.Salidas);
        }

        [Fact]
        public void EjecutarSQL_RunsUnderTheCompanySetByAsignaEmpresa()
        {
            ComBridge bridge = LogIn();
            bridge.AsignaEmpresa(new object[] { "EMP01" });
            object output;
            string error;
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out output, out error));
            // The service returns user, company and statement; the company is the value
            // AsignaEmpresa stored in the session.
            Assert.Equal(new object[] { "ana", "EMP01", "SELECT 1" }, (object[])output);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServiceCount()
        {
            // The service counts items that are neither null nor "": "a" and "b", which gives 2.
            Assert.Equal(2, LogIn().GenerarRMT(new object[] { "a", "", "b" }));
        }

        [Fact]
        public void EjecutarSQL_AfterTheSessionWasLost_LogsInAgainAndRetriesUnderTheSameCompany()
        {
            ComBridge bridge = LogIn();
            bridge.AsignaEmpresa(new object[] { "EMP01" });
            RestartServer();
            object output;
            string error;
            // The new host's session has neither user nor company. Getting EMP01 back therefore
            // means the bridge logged in again and set the company again before retrying.
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out output, out error));
            Assert.Equal(new object[] { "ana", "EMP01", "SELECT 1" }, (object[])output);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            ComBridge bridge = LogIn();
            bridge.Dispose();
            // After Dispose, a call is expected to fail as a COMException.
            Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
        }

        [Fact]
        public void ServiceFaultsAndAMissingChannel_ReachTheCallerAsCOMException()
        {
            ComBridge bridge = Connect();
            // Before any login, the service's LoggedUser raises a fault with this text, and the
            // test expects it unchanged as the COMException message.
            Assert.Equal("La sesion no ha iniciado: llame primero a ProgramLogin", Assert.Throws<COMException>(() => bridge.BuscarFechaServidor()).Message);
            object output;
            // A ComBridge that Set_Appserver was never called on has no channel, and the call is
            // still expected as a COMException.
            Assert.Throws<COMException>(() => new ComBridge().Generic(new object[] { "x" }, out output));
        }

        [Fact]
        public void AS_GetRecords_SendsDBNullAndSingleParamsAsArraysAndNullCommandTextAsEmpty()
        {
            Midas.IAppServer app = LogIn();
            int recsOut;
            object owner = "o1";
            object parameters = DBNull.Value;
            // The service throws on a null CommandText, so the two spaces show that the bridge
            // sent "". DBNull became a one-element array, so recsOut is 1 and it joins as "[]".
            Assert.Equal("clientes  [] o1", app.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref owner));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
            parameters = 5;
            // A single value 5 is expected to go out as a one-element array, which joins as "[5]".
            Assert.Equal("clientes  [5] o1", app.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref owner));
            Assert.Equal("", parameters);
        }

        [Fact]
        public void DataRequestAndGeneric_SendDBNullAsOneEmptyString_AndDataRequestRejectsANonArray()
        {
            ComBridge bridge = LogIn();
            Assert.Equal("pedidos []", bridge.AS_DataRequest("pedidos", DBNull.Value));
            object output;
            // DBNull is expected to go out as one empty string: a length of 1, and the input
            // echoed back as { "" }.
            Assert.Equal(1, bridge.Generic(DBNull.Value, out output));
            Assert.Equal(new object[] { "" }, (object[])output);
            Assert.Throws<InvalidCastException>(() => bridge.AS_DataRequest("pedidos", "a"));
        }

        [Fact]
        public void CallNotRetried_AfterTheConnectionWasLost_ThrowsTheSessionExpiredText()
        {
            ComBridge bridge = LogIn();
            RestartServer();
            // The expected message is the session-expired text, not the service's not-logged-in
            // fault.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => bridge.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void ProgramLogin_OnALostConnection_ReturnsZeroWithTheErrorText()
        {
            ComBridge bridge = LogIn();
            RestartServer();
            object output;
            string error;
            // The password is deliberately wrong: the service would return 1 for it, so the
            // expected 0 cannot come from the service's password check.
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "mal" }, out output, out error));
            Assert.Equal(0, output);
            Assert.NotEmpty(error);
        }
    }
}
