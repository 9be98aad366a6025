namespace KNmProrrBD.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using Xunit;

    /// <summary>
    /// Runs each job through KNmProrr against the stand-in application server in this process.
    /// </summary>
    public class KNmProrrTests
    {
        /// <summary>
        /// Opens the stand-in on a free localhost port.
        /// </summary>
        private static ServiceHost Open(out string port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            return AppServer.Program.Open(int.Parse(port), new[] { "Clientes", "Pedidos" });
        }

        [Fact]
        public void ProgramLoginAnswersTheUserOrTheReason()
        {
            string port;
            using (ServiceHost host = Open(out port))
            {
                KNmProrr server = new KNmProrr();
                server.Set_Appserver("localhost", port);
                object dataOut;
                string error;
                Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
                Assert.Equal(new object[] { "ana" }, dataOut);
                Assert.Equal("", error);
                Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
                Assert.Equal("User and password are required", error);
            }
        }
    }
}
