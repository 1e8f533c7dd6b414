/*
 * Checks each member of AppServerProxy against a server process that Servidor starts with mono,
 * then the rules the proxy keeps. These are how null and DBNull.Value are converted, that a server
 * fault surfaces as a COMException with the fault's message, that a timed-out call is not sent
 * again, how Dispose ends the channel, and what happens after the server restarts. One server is
 * shared by all tests of AppServerProxyTests, so each test uses its own table name. The
 * reconnection test runs a server of its own, because it stops and restarts it.
 */
namespace KactusBridge.Tests
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// Each member of AppServerProxy against one stand-in server, then the rules they rest on.
    /// </summary>
    public class AppServerProxyTests : IClassFixture<Servidor>
    {
        /// <summary>
        /// Given once per test class through IClassFixture. Tables made by one test stay in the
        /// server's single in-memory database for the others.
        /// </summary>
        readonly Servidor servidor;

        public AppServerProxyTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Creates tabla with columns id and nombre and two rows, through EjecutarSQL.
        /// </summary>
        static void CrearTabla(AppServerProxy proxy, string tabla)
        {
            // Results and errors are ignored. If the table already existed, CREATE would fail
            // quietly and INSERT would add two more rows. The second row's nombre is the empty
            // string, which later tests use to see how "" and DBNull.Value come back.
            object datos;
            string error;
            proxy.EjecutarSQL(new object[] { "CREATE TABLE " + tabla + " (id INTEGER, nombre TEXT)" }, out datos, out error);
            proxy.EjecutarSQL(new object[] { "INSERT INTO " + tabla + " VALUES (?, ?), (?, ?)", 1, "Ana", 2, "" }, out datos, out error);
        }

        [Fact]
        public void ProgramLogin_DevuelveElResultadoDelServidor()
        {
            // Built by hand rather than through Conectar, so that the login itself is the call
            // under test.
            AppServerProxy proxy = new AppServerProxy();
            proxy.Set_Appserver("127.0.0.1:" + servidor.Puerto, "KBpMzrceWCF");
            object datos;
            string error;

            // An empty name gives 1 and the server's error text; a valid name gives 0 and the
            // input echoed back in datos.
            Assert.Equal(1, proxy.ProgramLogin(new object[] { "" }, out datos, out error));
            Assert.Equal("El usuario no es válido", error);
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
        }

        [Fact]
        public void ProgramLogin_SinServidor_DevuelveCeroYElError()
        {
            // A server started and killed at once leaves a port on which nothing listens.
            Servidor apagado = new Servidor();
            apagado.Detener();
            AppServerProxy proxy = new AppServerProxy();
            proxy.Set_Appserver("127.0.0.1:" + apagado.Puerto, "KBpMzrceWCF");
            object datos;
            string error;

            // With no server, the proxy is expected to return 0 with datos set to 0 and a nonempty
            // error text rather than throw. The example program stops on that error text.
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana" }, out datos, out error));
            Assert.Equal(0, datos);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            // Server and test run on the same machine, so the server's clock should fall within a
            // minute of the test's either way.
            using (AppServerProxy proxy = servidor.Conectar("ana"))
                Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Generic_EnviaLosDatos_YDBNullComoVacio()
        {
            using (AppServerProxy proxy = servidor.Conectar("ana"))
            {
                object datos;
                // Generic gives back its input, and the count is its length.
                Assert.Equal(2, proxy.Generic(new object[] { "a", 5 }, out datos));
                Assert.Equal(new object[] { "a", 5 }, datos);
                // DBNull.Value is expected to reach the server as a one-element array holding "",
                // so the count is 1.
                Assert.Equal(1, proxy.Generic(DBNull.Value, out datos));
                Assert.Equal(new object[] { "" }, datos);
            }
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilas_YElErrorDelSQL()
        {
            using (AppServerProxy proxy = servidor.Conectar("ana"))
            {
                CrearTabla(proxy, "sql_filas");
                object datos;
                string error;

                // A query returns how many rows it read and the rows as arrays, with 1 bound to
                // the question mark. A failing statement returns -1 and puts SQLite's message in
                // error instead of throwing.
                Assert.Equal(1, proxy.EjecutarSQL(new object[] { "SELECT nombre FROM sql_filas WHERE id = ?", 1 }, out datos, out error));
                Assert.Equal(new object[] { new object[] { "Ana" } }, datos);
                Assert.Equal(-1, proxy.EjecutarSQL(new object[] { "SELECT * FROM no_existe" }, out datos, out error));
                Assert.Contains("no such table", error);
            }
        }

        [Fact]
        public void AsignaEmpresa_LlegaAlServidor()
        {
            using (AppServerProxy proxy = servidor.Conectar("ana"))
            {
                // AsignaEmpresa returns nothing, so the test waits for the server to print the
                // company.
                proxy.AsignaEmpresa(new object[] { "Empresa77" });
                Assert.True(servidor.Imprimio("Empresa77"));
            }
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            using (AppServerProxy proxy = servidor.Conectar("luis"))
            {
                proxy.ActualizarSalidas("PRG42");
                // The printed text joins the program code with the user given to Conectar, which
                // shows that the session kept "luis".
                Assert.True(servidor.Imprimio("PRG42 por luis"));
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaRutaPorPrograma()
        {
            using (AppServerProxy proxy = servidor.Conectar("ana"))
            {
                object datos;
                proxy.BuscarPathProgramaArreglo(new object[] { "nomina", "ventas" }, "", "", "", out datos);
                object[] rutas = (object[])datos;
                // Only file names are compared, since the server puts its own base directory
                // before each one.
                Assert.Equal(new[] { "nomina.exe", "ventas.exe" }, new[] { Path.GetFileName((string)rutas[0]), Path.GetFileName((string)rutas[1]) });
            }
        }

        [Fact]
        public void GenerarRMT_DevuelveCuantosRecibio()
        {
            using (AppServerProxy proxy = servidor.Conectar("ana"))
            {
                // The count returned is the number of items sent. Seeing the last one printed
                // shows all three arrived.
                Assert.Equal(3, proxy.GenerarRMT(new object[] { "x", "y", "z" }));
                Assert.True(servidor.Imprimio("RMT: z"));
            }
        }

        [Fact]
        public void Proveedores_SeLeen()
        {
            using (AppServerProxy proxy = servidor.Conectar("ana"))
            {
                CrearTabla(proxy, "prov_lectura");
                object propietario = null;
                object parametros = DBNull.Value;
                int registros;

                // The names come as one comma-separated string. Tables of other tests appear too,
                // hence Contains.
                Assert.Contains("prov_lectura", ((string)proxy.AS_GetProviderNames()).Split(','));
                // The column names come back in table order.
                Assert.Equal(new object[] { "id", "nombre" }, proxy.AS_GetParams("prov_lectura", ref propietario));
                // Count 1 keeps only the first row, and an empty CommandText reads the whole
                // table. SQLite integers arrive as long, hence 1L. RecsOut counts the rows
                // returned, not the rows in the table.
                Assert.Equal(new object[] { new object[] { 1L, "Ana" } }, proxy.AS_GetRecords("prov_lectura", 1, out registros, 0, "", ref parametros, ref propietario));
                Assert.Equal(1, registros);
                // The first value of Row is matched as text against each row's first column, so
                // the int 2 finds the row whose id is 2L.
                Assert.Equal(new object[] { new object[] { 2L, "" } }, proxy.AS_RowRequest("prov_lectura", new object[] { 2 }, 0, ref propietario));
                Assert.Equal(new object[] { "d" }, proxy.AS_DataRequest("prov_lectura", new object[] { "d" }));
            }
        }

        [Fact]
        public void Proveedores_SeModifican()
        {
            using (AppServerProxy proxy = servidor.Conectar("ana"))
            {
                CrearTabla(proxy, "prov_cambios");
                object propietario = null;
                object parametros = new object[] { 1 };
                int errores;
                int registros;

                // An update with no errors is expected to come back as DBNull.Value.
                Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("prov_cambios", new object[] { new object[] { 3, "Eva" } }, -1, out errores, ref propietario));
                Assert.Equal(0, errores);
                // A one-value row cannot go into a two-column table. The error count is 1, and the
                // result holds SQLite's message, which mentions values.
                object resultado = proxy.AS_ApplyUpdates("prov_cambios", new object[] { new object[] { 4 } }, -1, out errores, ref propietario);
                Assert.Equal(1, errores);
                Assert.Contains("values", (string)((object[])resultado)[0]);
                // The single value in parametros binds to the question mark and deletes id 1. That
                // leaves ids 2 and 3, because row 4 was never inserted.
                proxy.AS_Execute("prov_cambios", "DELETE FROM prov_cambios WHERE id = ?", ref parametros, ref propietario);
                Assert.Equal(new object[] { new object[] { 2L }, new object[] { 3L } }, proxy.AS_GetRecords("prov_cambios", -1, out registros, 0, "SELECT id FROM prov_cambios ORDER BY id", ref parametros, ref propietario));
            }
        }

        [Fact]
        public void Proveedores_ConviertenNullYDBNull()
        {
            using (AppServerProxy proxy = servidor.Conectar("ana"))
            {
                CrearTabla(proxy, "prov_nulos");
                object propietario = null;
                object parametros = DBNull.Value;
                int registros;

                // A null CommandText is expected to read the whole table as an empty one does.
                // Afterwards, the ref parametros comes back as "".
                Assert.Equal(2, ((object[])proxy.AS_GetRecords("prov_nulos", -1, out registros, 0, null, ref parametros, ref propietario)).Length);
                Assert.Equal("", parametros);
                parametros = DBNull.Value;
                // A DBNull.Value parameter is expected to bind as "", so it matches the second
                // row, whose nombre is empty.
                Assert.Equal(new object[] { new object[] { 2L } }, proxy.AS_GetRecords("prov_nulos", -1, out registros, 0, "SELECT id FROM prov_nulos WHERE nombre = ?", ref parametros, ref propietario));
                // A single value that is not an array is expected to act as the one parameter.
                // Again, parametros comes back as "".
                parametros = 1;
                Assert.Equal(new object[] { new object[] { "Ana" } }, proxy.AS_GetRecords("prov_nulos", -1, out registros, 0, "SELECT nombre FROM prov_nulos WHERE id = ?", ref parametros, ref propietario));
                Assert.Equal("", parametros);
                // DBNull.Value data comes back as an array holding one "".
                Assert.Equal(new object[] { "" }, proxy.AS_DataRequest("prov_nulos", DBNull.Value));
            }
        }

        [Fact]
        public void FallaDelServidor_EsCOMExceptionConSuMensaje()
        {
            using (AppServerProxy proxy = servidor.Conectar("ana"))
            {
                object parametros = null;
                object propietario = null;

                // SQLite's error on dropping a missing table must arrive as a COMException
                // carrying that text. The next call shows the session still works after the fault.
                COMException ex = Assert.Throws<COMException>(() => proxy.AS_Execute("x", "DROP TABLE no_existe", ref parametros, ref propietario));
                Assert.Contains("no such table: no_existe", ex.Message);
                Assert.IsType<string>(proxy.AS_GetProviderNames());
            }
        }

        /// <summary>
        /// Gives the proxy's current channel a 200 ms timeout, far shorter than an insert into lenta.
        /// </summary>
        static void AgotarPronto(AppServerProxy proxy)
        {
            // Reads the proxy's private field com by reflection and casts it to IContextChannel.
            // If that field is renamed or changes type, this helper throws.
            FieldInfo canal = typeof(AppServerProxy).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance);
            ((IContextChannel)canal.GetValue(proxy)).OperationTimeout = TimeSpan.FromMilliseconds(200);
        }

        [Fact]
        public void TiempoAgotado_NoRepiteLosCambios()
        {
            using (AppServerProxy proxy = servidor.Conectar("ana"))
            {
                object datos;
                string error;
                int errores;
                object propietario = null;
                // numeros gets 400 rows. The trigger on lenta counts their three-way cross join,
                // 400 × 400 × 400 = 64,000,000 combinations, so each insert into lenta runs far
                // longer than 200 ms.
                proxy.EjecutarSQL(new object[] { "CREATE TABLE numeros (n INTEGER)" }, out datos, out error);
                proxy.EjecutarSQL(new object[] { "WITH RECURSIVE c(n) AS (SELECT 1 UNION ALL SELECT n + 1 FROM c WHERE n < 400) INSERT INTO numeros SELECT n FROM c" }, out datos, out error);
                proxy.EjecutarSQL(new object[] { "CREATE TABLE lenta (id INTEGER)" }, out datos, out error);
                proxy.EjecutarSQL(new object[] { "CREATE TRIGGER lento AFTER INSERT ON lenta BEGIN SELECT count(*) FROM numeros a, numeros b, numeros c; END" }, out datos, out error);

                // While a timed-out statement still runs, the stand-in under Mono drops new
                // connections, so the next call waits until it has ended.
                AgotarPronto(proxy);
                // The timeout message begins "El tiempo de inactividad". After the wait, exactly
                // one row in lenta shows the insert ran once and was not sent again.
                Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "INSERT INTO lenta VALUES (1)" }, out datos, out error)).Message);
                Thread.Sleep(2000);
                Assert.Equal(1, proxy.EjecutarSQL(new object[] { "SELECT id FROM lenta" }, out datos, out error));
                AgotarPronto(proxy);
                // The same holds for AS_ApplyUpdates. A second row, not a third, proves this call
                // also went out only once.
                Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => proxy.AS_ApplyUpdates("lenta", new object[] { new object[] { 2 } }, -1, out errores, ref propietario)).Message);
                Thread.Sleep(2000);
                Assert.Equal(2, proxy.EjecutarSQL(new object[] { "SELECT id FROM lenta" }, out datos, out error));
            }
        }

        [Fact]
        public void Dispose_CierraElCanal_OLoAbortaSiFallo()
        {
            AppServerProxy proxy = servidor.Conectar("ana");
            // After Dispose, a call is expected to fail with a COMException whose message names
            // ObjectDisposedException.
            proxy.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => proxy.GenerarRMT(new object[0])).Message);

            Servidor apagado = new Servidor();
            proxy = apagado.Conectar("ana");
            apagado.Detener();
            // The second call after the server is gone leaves the channel faulted.
            Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());
            Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());
            // Dispose on the faulted channel must not throw.
            proxy.Dispose();
        }
    }

    /// <summary>
    /// A dropped session, after the stand-in server is restarted on the same port.
    /// </summary>
    public class ReconexionTests
    {
        [Fact]
        public void TrasReiniciarElServidor_ReconectaOAvisaLaInactividad()
        {
            // Has a server of its own, because stopping and restarting the shared one would break
            // the other tests' sessions.
            using (Servidor servidor = new Servidor())
            {
                AppServerProxy reconecta = servidor.Conectar("ana");
                // An empty user is rejected at login, so this proxy starts without a session.
                AppServerProxy rechazado = servidor.Conectar("");
                AppServerProxy generic = servidor.Conectar("ana");
                AppServerProxy fecha = servidor.Conectar("ana");
                servidor.Detener();
                // The restarted process listens on the same port, with an empty database and no
                // sessions.
                servidor.Iniciar();
                object parametros = DBNull.Value;
                object propietario = null;
                object datos;
                string error;
                int registros;

                // A proxy that had logged in is expected to reconnect and answer the query.
                Assert.Equal(new object[] { new object[] { "ok" } }, reconecta.AS_GetRecords("x", -1, out registros, 0, "SELECT 'ok'", ref parametros, ref propietario));
                // The rejected proxy is expected to surface the server's login error as a
                // COMException.
                Assert.Equal("El usuario no es válido", Assert.Throws<COMException>(() => rechazado.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error)).Message);
                // Generic and BuscarFechaServidor are expected to report the inactivity message
                // rather than reconnect.
                Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => generic.Generic(DBNull.Value, out datos)).Message);
                Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => fecha.BuscarFechaServidor()).Message);
            }
        }
    }
}
