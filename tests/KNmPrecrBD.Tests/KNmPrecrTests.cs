namespace KNmPrecrBD.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Text;
    using AppServer;
    using Xunit;

    /// <summary>
    /// The stand-in application server, started in-process on a free local port.
    /// </summary>
    public class AppServerFixture : IDisposable
    {
        public AppServerFixture()
        {
            // Binding port 0 lets the system choose a free loopback port, and the listener is
            // stopped at once so that Start can bind that same port.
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

    /// <summary>
    /// The name must match the Collection attribute on KNmPrecrTests. xUnit then builds one fixture
    /// for the collection and runs its tests one at a time, which Restart needs because it aborts
    /// the shared host.
    /// </summary>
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

        [Fact]
        public void BuscarFechaServidorGivesTheServerDate()
        {
            Assert.InRange(this.Login().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRecordsUserEmpresaAndProgram()
        {
            KNmPrecr knm = this.Login();
            knm.AsignaEmpresa(new object[] { "E01" });
            knm.ActualizarSalidas("NMSALIDA");
            Assert.Equal(new object[] { "ana|E01|NMSALIDA" }, this.Query(knm, "SELECT * FROM salidas WHERE programa = @p1", "NMSALIDA"));
            // A bare string is expected to be rejected with a COMException whose message begins
            // with the InvalidCastException type name.
            COMException wrong = Assert.Throws<COMException>(() => knm.AsignaEmpresa("E01"));
            Assert.StartsWith("System.InvalidCastException", wrong.Message);
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesEachProgramsPath()
        {
            object rutas;
            // NMPRECR has a row, so its path gets a space and the extra parameters appended, while
            // NOEXISTE gives only the header line and therefore an empty string.
            this.Login().BuscarPathProgramaArreglo(new object[] { "NMPRECR", "NOEXISTE" }, "-e 5", "U", "ana", out rutas);
            Assert.Equal(new object[] { "/kactus/bin/nmprecr.exe -e 5", "" }, rutas);
        }

        [Fact]
        public void GenerarRMTStoresTheItemsForTheEmpresa()
        {
            KNmPrecr knm = this.Login();
            knm.AsignaEmpresa(new object[] { "E02" });
            Assert.Equal(2, knm.GenerarRMT(new object[] { "RMT", 7 }));
            Assert.Equal(new object[] { "E02|RMT|7" }, this.Query(knm, "SELECT * FROM rmt WHERE empresa = @p1", "E02"));
        }

        [Fact]
        public void GenericHandsTheItemsOn()
        {
            KNmPrecr knm = this.Login();
            object datos;
            Assert.Equal(2, knm.Generic(new object[] { "a", 1 }, out datos));
            Assert.Equal(new object[] { "a", 1 }, datos);
            // A DBNull argument is expected to travel as a one-item array holding an empty string,
            // which the server echoes back.
            Assert.Equal(1, knm.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void EjecutarSQLRunsParameterizedStatementsAndGivesTheError()
        {
            KNmPrecr knm = this.Login();
            // An INSERT yields no columns, so EjecutarSQL gives the affected-row count, 1, instead
            // of rows.
            Assert.Equal(new object[] { 1 }, this.Query(knm, "INSERT INTO rmt VALUES (@p1, @p2)", "E03", "sql"));
            Assert.Equal(new object[] { "E03|sql" }, this.Query(knm, "SELECT * FROM rmt WHERE empresa = @p1", "E03"));
            object filas;
            string error;
            // SELEC is not an SQL keyword, so SQLite raises a syntax error, and the call returns
            // 1, the SQLite message and an empty array.
            Assert.Equal(1, knm.EjecutarSQL(new object[] { "SELEC 1" }, out filas, out error));
            Assert.Contains("syntax error", error);
            Assert.Empty((object[]) filas);
        }

        [Fact]
        public void ProviderNamesAndParams()
        {
            KNmPrecr knm = this.Login();
            object owner = "dueño";
            Assert.Equal("empleados,programas,rmt,salidas", knm.AS_GetProviderNames());
            Assert.Equal("codigo,nombre,cargo", knm.AS_GetParams("empleados", ref owner));
            Assert.Equal("dueño", owner);
        }

        [Fact]
        public void GetRecordsGivesThePacketWithinTheCount()
        {
            KNmPrecr knm = this.Login();
            object parametros = DBNull.Value;
            object owner = null;
            int registros;
            // Count 0 sets no limit, and a null command text is expected to act like an empty one
            // and select the whole table: the header plus 2 rows.
            Assert.Equal("codigo|ruta\nNMPRECR|/kactus/bin/nmprecr.exe\nNMLIQUI|/kactus/bin/nmliqui.exe", Text(knm.AS_GetRecords("programas", 0, out registros, 0, null, ref parametros, ref owner)));
            Assert.Equal(2, registros);
            // Count 1 keeps the header and the first row: of 3 lines the server removes 1, which
            // leaves RecsOut at 1.
            Assert.Equal("codigo|ruta\nNMPRECR|/kactus/bin/nmprecr.exe", Text(knm.AS_GetRecords("programas", 1, out registros, 0, "", ref parametros, ref owner)));
            Assert.Equal(1, registros);
            // The value 2 is bound to @p1, so only the row with codigo 2 comes back, and Params is
            // expected to return as an empty string.
            parametros = 2;
            Assert.Equal("nombre\nLuis Gómez", Text(knm.AS_GetRecords("empleados", 0, out registros, 0, "SELECT nombre FROM empleados WHERE codigo = @p1", ref parametros, ref owner)));
            Assert.Equal("", parametros);
            COMException unknown = Assert.Throws<COMException>(() => knm.AS_GetRecords("nada", 0, out registros, 0, "", ref parametros, ref owner));
            Assert.Equal("Proveedor desconocido: nada", unknown.Message);
        }

        [Fact]
        public void ApplyUpdatesInsertsTheRowsAndCountsTheFailures()
        {
            KNmPrecr knm = this.Login();
            object owner = null;
            int errores;
            byte[] delta = Encoding.UTF8.GetBytes("codigo|nombre|cargo\n20|Rosa Díaz|Auxiliar");
            // With no failed row the server answers null, which the caller is expected to see as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, knm.AS_ApplyUpdates("empleados", delta, 0, out errores, ref owner));
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { "Rosa Díaz" }, this.Query(knm, "SELECT nombre FROM empleados WHERE codigo = 20"));
            // One of these two rows is expected to fail. MaxErrors -1 sets no limit, so the loop
            // goes on, the row with code 21 is still inserted and the error text comes back as a
            // string.
            delta = Encoding.UTF8.GetBytes("codigo|nombre\n1|Otra\n21|Nueva");
            Assert.IsType<string>(knm.AS_ApplyUpdates("empleados", delta, -1, out errores, ref owner));
            Assert.Equal(1, errores);
            Assert.Equal(new object[] { "Nueva" }, this.Query(knm, "SELECT nombre FROM empleados WHERE codigo = 21"));
        }

        [Fact]
        public void RowRequestDataRequestAndExecute()
        {
            KNmPrecr knm = this.Login();
            object owner = null;
            Assert.Equal("codigo|nombre|cargo\n2|Luis Gómez|Contador", Text(knm.AS_RowRequest("empleados", 2, 0, ref owner)));
            // DBNull is expected to count every row, like an empty key that adds no WHERE clause,
            // while a key counts only the rows whose first column equals it.
            Assert.Equal(2, knm.AS_DataRequest("programas", DBNull.Value));
            Assert.Equal(1, knm.AS_DataRequest("programas", new object[] { "NMPRECR" }));
            object parametros = "NMPRECR";
            knm.AS_Execute("programas", "UPDATE programas SET ruta = ruta WHERE codigo = @p1", ref parametros, ref owner);
            Assert.Equal(1, parametros);
        }

        [Fact]
        public void ReconnectRebuildsTheChannelAndReplaysTheLogin()
        {
            KNmPrecr knm = this.Login();
            object parametros = DBNull.Value;
            object owner = null;
            int registros;
            // The restart kills the old channel, so the client is expected to build a new one and
            // repeat the login, and the call still yields the header and 2 rows, which is 3 lines.
            this.Restart();
            Assert.Equal(3, Text(knm.AS_GetRecords("programas", 0, out registros, 0, "", ref parametros, ref owner)).Split('\n').Length);
            this.Restart();
            Assert.Equal(new object[] { "2" }, this.Query(knm, "SELECT COUNT(*) FROM programas"));
            // After a third restart the call is expected to fail with a COMException whose message
            // is the TimeoutException type name joined to the text that follows.
            this.Restart();
            COMException dropped = Assert.Throws<COMException>(() => knm.AS_GetProviderNames());
            Assert.Equal("System.TimeoutExceptionEl tiempo de inactividad ha sido superado, por favor ingrese nuevamente", dropped.Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KNmPrecr knm = this.Login();
            knm.BuscarFechaServidor();
            knm.Dispose();
        }

        /// <summary>
        /// Logs in with a fixed user and ignores the login result, so a failed login shows up only
        /// in later calls.
        /// </summary>
        private KNmPrecr Login()
        {
            KNmPrecr knm = new KNmPrecr();
            knm.Set_Appserver("localhost", this.server.Port.ToString());
            object datos;
            string error;
            knm.ProgramLogin(new object[] { "ana", "" }, out datos, out error);
            return knm;
        }

        private object[] Query(KNmPrecr knm, params object[] sql)
        {
            object filas;
            string error;
            Assert.Equal(0, knm.EjecutarSQL(sql, out filas, out error));
            return (object[]) filas;
        }

        private void Restart()
        {
            // Abort drops the host at once, and Start finds the database already made, so the data
            // survives while the same port is served again.
            this.server.Host.Abort();
            this.server.Host = KNmPrecrService.Start(this.server.Port);
        }

        private static string Text(object packet)
        {
            return Encoding.UTF8.GetString((byte[]) packet);
        }
    }
}
