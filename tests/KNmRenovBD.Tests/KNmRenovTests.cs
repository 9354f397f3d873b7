/*
 * Drives one KNmRenov against the in-memory Servidor over net.tcp on loopback, using two
 * interfaces: IKNmRenov for login and program calls, and Midas.IAppServer for provider calls.
 * xUnit builds a new instance for each test, so the constructor takes a free port, opens a host
 * there and points the client at it, and Dispose closes both. Servidor keeps its tables in a
 * static dictionary keyed by company, and Salidas and the RMT counter are also static, so data
 * outlives hosts and is shared between tests. Entrar gives each test its own empty company, and
 * Reiniciar replaces the host to drop the server session.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using AppServer;
using Xunit;

namespace KNmRenovBD.Tests
{
    public class KNmRenovTests : IDisposable
    {
        readonly int puerto;
        ServiceHost host;
        readonly KNmRenov renov = new KNmRenov();
        IKNmRenov Cliente => renov;
        Midas.IAppServer App => renov;
        object ownerData;

        public KNmRenovTests()
        {
            // Port 0 makes the system pick a free port, which is read and released so the host can
            // bind it.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = Servidor.Abrir(puerto);
            Cliente.Set_Appserver("127.0.0.1", puerto.ToString());
        }

        public void Dispose()
        {
            renov.Dispose();
            host.Close();
        }

        /// <summary>
        /// Servidor.Tablas faults with "Sesión no iniciada" until ProgramLogin has stored a user,
        /// so provider calls need this first; a new GUID company starts with no tables.
        /// </summary>
        void Entrar()
        {
            Assert.Equal(0, Cliente.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
            Cliente.AsignaEmpresa(new object[] { Guid.NewGuid().ToString() });
        }

        object Guardar(string proveedor, string filas) => App.AS_ApplyUpdates(proveedor, Encoding.UTF8.GetBytes(filas), 0, out _, ref ownerData);

        /// <summary>
        /// Count -1 becomes int.MaxValue rows in Servidor and the empty CommandText matches every
        /// row, so this returns the whole table joined by newlines.
        /// </summary>
        string Leer(string proveedor)
        {
            object parametros = DBNull.Value;
            return Encoding.UTF8.GetString((byte[])App.AS_GetRecords(proveedor, -1, out _, 0, "", ref parametros, ref ownerData));
        }

        /// <summary>
        /// The new host creates a new PerSession Servidor whose usuario is null, while the static
        /// tables survive; the client's channel still points at the closed host.
        /// </summary>
        void Reiniciar()
        {
            host.Close();
            host = Servidor.Abrir(puerto);
        }

        [Fact]
        public void Login_da_0_y_los_datos_o_1_y_el_error_del_servidor()
        {
            Assert.Equal(0, Cliente.ProgramLogin(new object[] { "ana", "clave" }, out object datos, out string error));
            Assert.Equal(new object[] { "ana" }, (object[])datos);
            // An empty password makes Servidor return 1 with its message in error.
            Assert.Equal(1, Cliente.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Equal("Usuario o contraseña vacíos", error);
        }

        [Fact]
        public void Guarda_lee_y_ejecuta_sobre_un_proveedor()
        {
            Entrar();
            // Servidor returns null here, and the test expects the client to hand that back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, Guardar("Clientes", "1;Ana\n2;Luis\n12;Marta"));
            object parametros = DBNull.Value;
            // Count 2 keeps the first two rows. Servidor's Contains would throw on a null
            // CommandText, so this expects the client to send a non-null text, and parametros is
            // expected back as "" although Servidor never assigns Params.
            var datos = App.AS_GetRecords("Clientes", 2, out int recsOut, 0, null, ref parametros, ref ownerData);
            Assert.Equal("1;Ana\n2;Luis", Encoding.UTF8.GetString((byte[])datos));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parametros);
            parametros = new object[] { "p" };
            datos = App.AS_GetRecords("Clientes", -1, out recsOut, 0, "Luis", ref parametros, ref ownerData);
            Assert.Equal("2;Luis", Encoding.UTF8.GetString((byte[])datos));
            Assert.Equal("", parametros);
            // The first row that starts with "2" is "2;Luis"; "12;Marta" contains a 2 but does not
            // start with one.
            Assert.Equal("2;Luis", App.AS_RowRequest("Clientes", "2", 0, ref ownerData));
            // Rows that contain "a" are "1;Ana" and "12;Marta", giving 2.
            Assert.Equal(2, App.AS_DataRequest("Clientes", new object[] { "a" }));
            // Servidor reads Data[0], so a count of 3 means DBNull must arrive as an array whose
            // first item converts to the empty string, which every row contains.
            Assert.Equal(3, App.AS_DataRequest("Clientes", DBNull.Value));

            parametros = "";
            // RemoveAll drops the rows containing "Marta" and its count, 1, comes back through
            // Params.
            App.AS_Execute("Clientes", "Marta", ref parametros, ref ownerData);
            Assert.Equal(1, parametros);
            Assert.Equal("1;Ana\n2;Luis", Leer("Clientes"));
        }

        [Fact]
        public void Catalogo_y_parametros_de_los_proveedores()
        {
            Entrar();
            Guardar("Clientes", "1;Ana");
            Guardar("Pedidos", "7;mesa\n8;silla");
            Assert.Equal("Clientes,Pedidos", App.AS_GetProviderNames());
            // In Servidor, AS_GetParams returns the row count, which is 2 for Pedidos.
            Assert.Equal(2, App.AS_GetParams("Pedidos", ref ownerData));
        }

        [Fact]
        public void EjecutarSQL_da_codigo_filas_y_error()
        {
            Entrar();
            Guardar("Clientes", "1;Ana\n2;Luis");
            // Servidor takes the text after the 14-character prefix "select * from ", so
            // "Clientes" names the provider.
            Assert.Equal(0, Cliente.EjecutarSQL(new object[] { "select * from Clientes" }, out object filas, out string error));
            Assert.Equal(new object[] { "1;Ana", "2;Luis" }, (object[])filas);
            Assert.Equal("", error);
            // Any text without that prefix, compared case-insensitively, returns 1 with the
            // statement quoted in the error.
            Assert.Equal(1, Cliente.EjecutarSQL(new object[] { "drop table Clientes" }, out filas, out error));
            Assert.Equal("Sentencia no admitida: 'drop table Clientes'", error);
        }

        [Fact]
        public void AsignaEmpresa_cambia_la_empresa_que_ve_Generic()
        {
            Entrar();
            Guardar("Clientes", "1;Ana");
            Cliente.AsignaEmpresa(new object[] { "B" });
            Assert.Equal(0, Cliente.Generic(new object[] { "x" }, out object salida));
            Assert.Equal(new object[] { "ana", "B", "x" }, (object[])salida);
            // The expected "" means DBNull input must reach Servidor as a one-item array holding
            // an empty string.
            Cliente.Generic(DBNull.Value, out salida);
            Assert.Equal(new object[] { "ana", "B", "" }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor_da_el_reloj_del_servidor()
        {
            // No login is needed, because BuscarFechaServidor does not call Tablas; one minute
            // either way absorbs clock drift and call time.
            Assert.InRange(Cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Programas_rutas_salidas_y_RMT()
        {
            Entrar();
            // Servidor builds "/" + type + "/" + user + "/" + program + "?" + params for each
            // program.
            Cliente.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "x=1", "adm", "ana", out object rutas);
            Assert.Equal(new object[] { "/adm/ana/P1?x=1", "/adm/ana/P2?x=1" }, (object[])rutas);
            Cliente.ActualizarSalidas("P1");
            // Salidas is static and shared by all tests, so only inclusion is checked.
            Assert.Contains("ana: P1", Servidor.Salidas);
            int rmt = Cliente.GenerarRMT(new object[] { "E" });
            // The counter is static and incremented with Interlocked, so only the step between two
            // consecutive calls is checked.
            Assert.Equal(rmt + 1, Cliente.GenerarRMT(new object[] { "E" }));
        }

        [Fact]
        public void Tras_reiniciar_el_servidor_reconecta_entra_de_nuevo_y_repite()
        {
            // Without Entrar the test uses company "" in the shared static store, so a unique
            // provider name keeps its rows apart.
            string proveedor = "Reconexion" + Guid.NewGuid();
            Assert.Equal(0, Cliente.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
            Guardar(proveedor, "1;Ana");
            // The read is expected to succeed against the new host, and the row survives because
            // the tables are static.
            Reiniciar();
            Assert.Equal("1;Ana", Leer(proveedor));
            Reiniciar();
            // After the second restart, the first call is expected to fail with the idle-timeout
            // message and the identical next call to succeed.
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => Guardar(proveedor, "2;Luis")).Message);
            Assert.Equal(DBNull.Value, Guardar(proveedor, "2;Luis"));
            Reiniciar();
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => Cliente.EjecutarSQL(new object[] { "select * from " + proveedor }, out _, out _)).Message);
            Assert.Equal(0, Cliente.EjecutarSQL(new object[] { "select * from " + proveedor }, out object filas, out _));
            // Exactly these two rows mean the failed Guardar stored nothing; otherwise "2;Luis"
            // would appear twice.
            Assert.Equal(new object[] { "1;Ana", "2;Luis" }, (object[])filas);
            Reiniciar();
            var ex = Assert.Throws<COMException>(() => App.AS_GetProviderNames());
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        [Fact]
        public void Un_fallo_del_servidor_llega_como_COMException_con_su_mensaje()
        {
            Entrar();
            // Tabla faults on an unknown provider, and because IncludeExceptionDetailInFaults is
            // set, its text is expected inside the COMException.
            var ex = Assert.Throws<COMException>(() => App.AS_GetParams("Nada", ref ownerData));
            Assert.Contains("Proveedor desconocido: Nada", ex.Message);
        }

        [Fact]
        public void Dispose_cierra_el_canal_y_no_falla_con_la_sesion_perdida()
        {
            // The test's own Dispose later calls renov.Dispose a second time, so that second call
            // must not throw.
            renov.Dispose();
            Assert.Throws<COMException>(() => Cliente.BuscarFechaServidor());

            var otro = new KNmRenov();
            otro.Set_Appserver("127.0.0.1", puerto.ToString());
            Assert.Equal(0, otro.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
            // Closing the host drops otro's session, and otro.Dispose must still complete without
            // an exception.
            host.Close();
            Assert.Throws<COMException>(() => otro.BuscarFechaServidor());
            otro.Dispose();
        }
    }
}
