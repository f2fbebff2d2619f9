namespace KNmPrecrBD.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using AppServer;
    using Xunit;

    /// <summary>
    /// The stand-in application server, started in-process on a free local port.
    /// </summary>
    public class AppServerFixture : IDisposable
    {
        public AppServerFixture()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.Port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            this.Host = KNmPrecrService.Start(this.Port);
        }

        public int Port { get; private set; }

        public ServiceHost Host { get; set; }

        public void Dispose()
        {
            this.Host.Abort();
        }
    }

    [CollectionDefinition("AppServer")]
    public class AppServerCollection : ICollectionFixture<AppServerFixture>
    {
    }

    [Collection("AppServer")]
    public class KNmPrecrTests
    {
        private readonly AppServerFixture server;

        public KNmPrecrTests(AppServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void ProgramLoginGivesTheUserOrTheErrorAndOpensTheSession()
        {
            KNmPrecr knm = new KNmPrecr();
            knm.Set_Appserver("localhost", this.server.Port.ToString());
            COMException before = Assert.Throws<COMException>(() => knm.BuscarFechaServidor());
            Assert.Equal("Sesión no iniciada", before.Message);
            object datos;
            string error;
            Assert.Equal(1, knm.ProgramLogin(new object[] { "", "" }, out datos, out error));
            Assert.Equal("Debe indicar el usuario", error);
            Assert.Equal(0, knm.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
        }
    }
}
