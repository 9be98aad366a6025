namespace KNmProrrBD.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Text;
    using Xunit;

    /// <summary>
    /// Runs each job through KNmProrr, as a client calls it, against the stand-in application
    /// server hosted in this process on a free localhost port.
    /// </summary>
    public class KNmProrrTests : IDisposable
    {
        /// <summary>
        /// The port is kept as text for Set_Appserver and parsed again when the host is reopened.
        /// </summary>
        private string port;
        private ServiceHost host;
        private KNmProrr server = new KNmProrr();
        private object dataOut;
        private string error;
        /// <summary>
        /// OwnerData is passed by ref and shared across the calls of one test, so later asserts see
        /// what earlier calls wrote into it.
        /// </summary>
        private object owner = "o";
        private int count;

        /// <summary>
        /// Opens the stand-in on a free port and logs in through a new KNmProrr.
        /// </summary>
        public KNmProrrTests()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            this.Reopen();
            this.server.Set_Appserver("localhost", this.port);
            this.server.ProgramLogin(new object[] { "ana", "secreto" }, out this.dataOut, out this.error);
        }

        /// <summary>
        /// Closes the stand-in's host, if one is open, and opens a new one on the same port.
        /// </summary>
        private void Reopen()
        {
            // The constructor's first call has no host yet, hence the null check.
            this.host?.Close();
            this.host = AppServer.Program.Open(int.Parse(this.port), new[] { "Clientes", "Pedidos" });
        }

        public void Dispose()
        {
            // xUnit disposes each instance after its test, so every host is closed.
            this.host.Close();
        }

        [Fact]
        public void ProgramLoginAnswersTheUserOrTheReason()
        {
            Assert.Equal(0, this.server.ProgramLogin(new object[] { "ana", "secreto" }, out this.dataOut, out this.error));
            Assert.Equal(new object[] { "ana" }, this.dataOut);
            Assert.Equal("", this.error);
            // An empty password gives code 1, with the reason in the error text rather than a
            // fault.
            Assert.Equal(1, this.server.ProgramLogin(new object[] { "ana", "" }, out this.dataOut, out this.error));
            Assert.Equal("User and password are required", this.error);
        }

        [Fact]
        public void BuscarFechaServidorAnswersTheServerClock()
        {
            Assert.InRange(this.server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void GenericSendsItsItems()
        {
            Assert.Equal(2, this.server.Generic(new object[] { "a", 2 }, out this.dataOut));
            Assert.Equal(new object[] { "a,2" }, this.dataOut);
        }

        [Fact]
        public void EjecutarSQLSendsItsItems()
        {
            Assert.Equal(2, this.server.EjecutarSQL(new object[] { "UPDATE t SET a = :a", 5 }, out this.dataOut, out this.error));
            Assert.Equal(new object[] { "UPDATE t SET a = :a,5" }, this.dataOut);
            Assert.Equal("", this.error);
            // Under Mono a dropped session shows as a timeout: the call may have run, so it is
            // not sent again, but the next call goes through a new session.
            this.Reopen();
            // After Reopen, the first call fails as a COMException whose text mentions
            // TimeoutException. The call that follows succeeds.
            Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => this.server.EjecutarSQL(new object[] { "UPDATE t" }, out this.dataOut, out this.error)).Message);
            Assert.Equal(1, this.server.EjecutarSQL(new object[] { "UPDATE t" }, out this.dataOut, out this.error));
        }

        [Fact]
        public void AsignaEmpresaPassesACompanyAndReportsAnEmptyOne()
        {
            this.server.AsignaEmpresa(new object[] { "01", "Acme" });
            Assert.Equal("AsignaEmpresa: the company is empty", Assert.Throws<COMException>(() => this.server.AsignaEmpresa(new object[] { "" })).Message);
        }

        [Fact]
        public void BuscarPathProgramaArregloAnswersAPathForEachProgram()
        {
            // One path is built for each program, in the form user/type/program?params.
            this.server.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "x=1", "A", "ana", out this.dataOut);
            Assert.Equal(new object[] { "ana/A/P1?x=1", "ana/A/P2?x=1" }, this.dataOut);
        }

        [Fact]
        public void ActualizarSalidasPassesAProgramAndReportsAnEmptyOne()
        {
            this.server.ActualizarSalidas("P1");
            Assert.Equal("ActualizarSalidas: the program code is empty", Assert.Throws<COMException>(() => this.server.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void GenerarRMTSendsItsItems()
        {
            Assert.Equal(3, this.server.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void MidasReadingGoesThroughTheProvider()
        {
            // Provider names come back comma-joined, in the order given to Open.
            Assert.Equal("Clientes,Pedidos", this.server.AS_GetProviderNames());
            Assert.Equal("Clientes:o", this.server.AS_GetParams("Clientes", ref this.owner));
            object parameters = new object[] { 1, "b" };
            // RecsOut is the number of parameters, here 2, and the bytes decode to the command
            // text with its parameters.
            Assert.Equal("SELECT(1,b)", Encoding.UTF8.GetString((byte[])this.server.AS_GetRecords("Clientes", -1, out this.count, 0, "SELECT", ref parameters, ref this.owner)));
            Assert.Equal(2, this.count);
            Assert.Equal("r:2", this.server.AS_RowRequest("Pedidos", "r", 2, ref this.owner));
            Assert.Equal("1,b", this.server.AS_DataRequest("Pedidos", new object[] { 1, "b" }));
        }

        [Fact]
        public void MidasWritingGoesThroughTheProvider()
        {
            Assert.Equal(DBNull.Value, this.server.AS_ApplyUpdates("Clientes", new byte[] { 7, 8 }, 0, out this.count, ref this.owner));
            Assert.Equal(0, this.count);
            Assert.Equal("{7,8}", this.owner);
            object parameters = "p";
            this.server.AS_Execute("Clientes", "DELETE", ref parameters, ref this.owner);
            Assert.Equal("DELETE(p)", this.owner);
            // Reopen drops the session, so the next AS_ApplyUpdates times out. The repeated call
            // then succeeds and overwrites owner with {9}.
            this.Reopen();
            Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => this.server.AS_ApplyUpdates("Clientes", new byte[] { 9 }, 0, out this.count, ref this.owner)).Message);
            this.server.AS_ApplyUpdates("Clientes", new byte[] { 9 }, 0, out this.count, ref this.owner);
            Assert.Equal("{9}", this.owner);
        }

        [Fact]
        public void NullAndDBNullInputsAreSentAsEmptyText()
        {
            // DBNull arrives as a single item whose text is empty, giving a count of 1 and one
            // empty string.
            Assert.Equal(1, this.server.Generic(DBNull.Value, out this.dataOut));
            Assert.Equal(new object[] { "" }, this.dataOut);
            Assert.Equal("", this.server.AS_DataRequest("Clientes", DBNull.Value));
            object parameters = 5;
            // A null CommandText is sent as empty text, so only the scalar parameter 5 shows,
            // giving (5). The ref parameters come back as empty text.
            Assert.Equal("(5)", Encoding.UTF8.GetString((byte[])this.server.AS_GetRecords("Clientes", -1, out this.count, 0, null, ref parameters, ref this.owner)));
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AnInputThatIsNotAnArrayIsCastBeforeOrInsideTheTry()
        {
            // Generic's cast fails before any translation to COMException and surfaces as
            // InvalidCastException. AsignaEmpresa's cast fails where it is translated, so it
            // arrives as a COMException naming it.
            Assert.Throws<InvalidCastException>(() => this.server.Generic("x", out this.dataOut));
            Assert.Contains("System.InvalidCastException", Assert.Throws<COMException>(() => this.server.AsignaEmpresa("x")).Message);
        }

        [Fact]
        public void ServiceFaultsComeBackAsCOMExceptionWithTheirText()
        {
            Assert.Equal("Unknown provider Otro", Assert.Throws<COMException>(() => this.server.AS_GetParams("Otro", ref this.owner)).Message);
            this.server.Set_Appserver("localhost", this.port);
            Assert.Equal("BuscarFechaServidor: no user has logged in", Assert.Throws<COMException>(() => this.server.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void ADroppedSessionIsReopenedWithTheLastLogin()
        {
            object parameters = new object[] { 1 };
            this.Reopen();
            // Unlike EjecutarSQL, this call succeeds right after Reopen, with the session logged
            // in again as ana.
            Assert.Equal("SELECT(1)", Encoding.UTF8.GetString((byte[])this.server.AS_GetRecords("Clientes", -1, out this.count, 0, "SELECT", ref parameters, ref this.owner)));

            // The last login had an empty password. Repeating it after the drop yields that
            // login's reason as a COMException.
            this.server.ProgramLogin(new object[] { "ana", "" }, out this.dataOut, out this.error);
            this.Reopen();
            Assert.Equal("User and password are required", Assert.Throws<COMException>(() => this.server.AS_GetRecords("Clientes", -1, out this.count, 0, "SELECT", ref parameters, ref this.owner)).Message);
        }

        [Fact]
        public void ProgramLoginAnswersZeroWithTheTextWhenTheSessionIsGone()
        {
            this.host.Close();
            // With the host closed, ProgramLogin throws nothing: it answers 0, sets dataOut to 0
            // and puts text into the error.
            Assert.Equal(0, this.server.ProgramLogin(new object[] { "ana", "secreto" }, out this.dataOut, out this.error));
            Assert.Equal(0, this.dataOut);
            Assert.NotEmpty(this.error);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            this.server.Dispose();
            // After Dispose, calls fail as a COMException whose text mentions
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => this.server.BuscarFechaServidor()).Message);
        }
    }
}
