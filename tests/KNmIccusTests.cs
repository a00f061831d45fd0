using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmIccusBD.Tests
{
    /// <summary>The stand-in server, started once in this process on 127.0.0.1.</summary>
    public class Servidor : IDisposable
    {
        /// <summary>
        /// Both the fixture and every client that Conectar builds use this fixed port, and a
        /// restart reopens the host on the same port.
        /// </summary>
        public const string Puerto = "8732";
        /// <summary>
        /// The field initializer starts the host when xUnit builds the fixture, before any test in
        /// the class runs.
        /// </summary>
        public ServiceHost Host = AppServer.Servicio.Start("127.0.0.1", Puerto, "admin", "secreto");

        /// <summary>Closes the host and opens it again on the same port, which drops every session.</summary>
        public void Reiniciar(string clave = "secreto")
        {
            // Closing first frees the port for the new host. A different clave replaces the
            // server's login pair, so the credentials the clients hold stop working.
            Host.Close();
            Host = AppServer.Servicio.Start("127.0.0.1", Puerto, "admin", clave);
        }

        public void Dispose() => Host.Close();
    }

    public class KNmIccusTests : IClassFixture<Servidor>
    {
        readonly Servidor servidor;

        public KNmIccusTests(Servidor servidor) => this.servidor = servidor;

        /// <summary>
        /// With login false the client is connected but has no session, which Login and
        /// FaultBeforeLogin need.
        /// </summary>
        static KNmIccus Conectar(bool login = true)
        {
            var kn = new KNmIccus();
            kn.Set_Appserver("127.0.0.1", Servidor.Puerto);
            if (login)
                Assert.Equal(0, kn.ProgramLogin(new object[] { "admin", "secreto" }, out _, out _));
            return kn;
        }

        static object[] Sql(KNmIccus kn, params object[] datos)
        {
            Assert.Equal(0, kn.EjecutarSQL(datos, out var salida, out _));
            return (object[])salida;
        }

        [Fact]
        public void ConnectAndRelease()
        {
            var kn = Conectar();
            kn.BuscarFechaServidor();
            kn.Dispose();
            // Once disposed, the client throws COMException instead of reaching the server.
            Assert.Throws<COMException>(() => kn.BuscarFechaServidor());
        }

        [Fact]
        public void Login()
        {
            var kn = Conectar(false);
            Assert.Equal(1, kn.ProgramLogin(new object[] { "admin", "mala" }, out _, out var error));
            Assert.Equal("Usuario o clave no válidos", error);
            // A lone string in place of an object array is rejected with COMException.
            Assert.Throws<COMException>(() => kn.ProgramLogin("admin", out _, out _));
            Assert.Equal(0, kn.ProgramLogin(new object[] { "admin", "secreto" }, out var salida, out _));
            Assert.Equal(new object[] { "admin" }, salida);
        }

        [Fact]
        public void ReadProviderData()
        {
            var kn = Conectar();
            Sql(kn, "CREATE TABLE leer (codigo, nombre)");
            Sql(kn, "INSERT INTO leer VALUES (1, 'A'), (2, 'B'), ('', 'C')");
            object owner = null;
            Assert.Contains("leer", ((string)kn.AS_GetProviderNames()).Split('\n'));
            Assert.Equal("codigo\nnombre", kn.AS_GetParams("leer", ref owner));

            object p = DBNull.Value;
            // Count 1 stops after the first row, so recs is 1. With -1 all three rows return, and
            // the empty codigo gives an empty first field, "\tC".
            Assert.Equal("1\tA", kn.AS_GetRecords("leer", 1, out int recs, 0, null, ref p, ref owner));
            Assert.Equal(1, recs);
            Assert.Equal("1\tA\n2\tB\n\tC", kn.AS_GetRecords("leer", -1, out recs, 0, null, ref p, ref owner));
            Assert.Equal(3, recs);

            p = 2;
            Assert.Equal("B", kn.AS_GetRecords("leer", -1, out recs, 0, "SELECT nombre FROM leer WHERE codigo = @p1", ref p, ref owner));
            // After the call the ref Params comes back as an empty string.
            Assert.Equal("", p);

            Assert.Equal("2\tB", kn.AS_RowRequest("leer", 2, 0, ref owner));
            // DBNull.Value as Data matches only the row whose codigo is empty.
            Assert.Equal("\tC", kn.AS_DataRequest("leer", DBNull.Value));
        }

        [Fact]
        public void WriteProviderData()
        {
            var kn = Conectar();
            Sql(kn, "CREATE TABLE escribir (codigo, nombre)");
            object owner = null, p = DBNull.Value;
            // A successful ApplyUpdates returns DBNull.Value and counts no errors, and each line
            // of the delta becomes one row.
            Assert.Equal(DBNull.Value, kn.AS_ApplyUpdates("escribir", "1\tA\n2\tB", -1, out int errores, ref owner));
            Assert.Equal(0, errores);
            Assert.Equal("1\tA\n2\tB", kn.AS_GetRecords("escribir", -1, out _, 0, null, ref p, ref owner));

            p = "2";
            // The delta stored codigo as the text "2", so both the bound "2" and the literal '2'
            // below match it.
            kn.AS_Execute("escribir", "UPDATE escribir SET nombre = 'Z' WHERE codigo = @p1", ref p, ref owner);
            Assert.Equal(new object[] { "Z" }, Sql(kn, "SELECT nombre FROM escribir WHERE codigo = '2'")[0]);
        }

        [Fact]
        public void RunSql()
        {
            var kn = Conectar();
            // SQLite returns integers as Int64, so 3 + 4 comes back as 7L.
            Assert.Equal(new object[] { 7L, "siete" }, Sql(kn, "SELECT @p1 + 4, @p2", 3, "siete")[0]);
            Assert.Equal(1, kn.EjecutarSQL(new object[] { "SELEC mal" }, out var salida, out var error));
            Assert.Empty((object[])salida);
            // On a SQL error the return code is 1, salida is empty and error carries the SQLite
            // message.
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void ServerServices()
        {
            var kn = Conectar();
            // The server time is only checked to fall within a minute of local time.
            Assert.InRange(kn.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            kn.AsignaEmpresa(new object[] { "E1" });
            Assert.Equal(1, kn.Generic(new object[] { "x" }, out var salida));
            Assert.Equal(new object[] { "admin", "E1", "x" }, salida);
            // DBNull.Value as pDataIN arrives as a one-element array holding "", so the count is
            // 1.
            Assert.Equal(1, kn.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "admin", "E1", "" }, salida);

            kn.ActualizarSalidas("P1");
            Assert.Equal(new object[] { "admin" }, Sql(kn, "SELECT usuario FROM salidas WHERE programa = 'P1'")[0]);

            Sql(kn, "INSERT INTO programas VALUES ('P2', '/ruta/p2')");
            kn.BuscarPathProgramaArreglo(new object[] { "P2", "nada" }, "", "", "", out salida);
            // A code with no programas row gives null in its position.
            Assert.Equal(new object[] { "/ruta/p2", null }, salida);

            Assert.Equal(3, kn.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void Reconnect()
        {
            var kn = Conectar();
            object owner = null, p = DBNull.Value;

            // The restart drops the session, yet AS_GetRecords and then EjecutarSQL still succeed.
            servidor.Reiniciar();
            Assert.Contains("salidas", (string)kn.AS_GetRecords("sqlite_master", -1, out _, 0, "SELECT name FROM sqlite_master", ref p, ref owner));
            servidor.Reiniciar();
            Assert.Equal(new object[] { 1L }, Sql(kn, "SELECT 1")[0]);

            try
            {
                // After a restart under another password the stored login fails, and the finally
                // restores secreto so later tests can log in.
                servidor.Reiniciar("otra");
                var error = Assert.Throws<COMException>(() => kn.AS_GetRecords("salidas", -1, out _, 0, null, ref p, ref owner));
                // The server's login error text becomes the COMException message.
                Assert.Equal("Usuario o clave no válidos", error.Message);
            }
            finally { servidor.Reiniciar(); }

            // Calls that do not retry, each on a session of its own that the restart dropped.
            var kn2 = Conectar();
            var kn3 = Conectar();
            servidor.Reiniciar();
            // Generic on a dropped session surfaces the inactivity message instead of recovering.
            var ex = Assert.Throws<COMException>(() => kn2.Generic(new object[0], out _));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
            Assert.Throws<COMException>(() => kn3.AS_Execute("x", "SELECT 1", ref p, ref owner));
        }

        [Fact]
        public void FaultBeforeLogin()
        {
            var ex = Assert.Throws<COMException>(() => Conectar(false).BuscarFechaServidor());
            // Before login, the server's fault text reaches the caller as the COMException
            // message.
            Assert.Equal("Debe iniciar sesión antes de llamar al servidor", ex.Message);
        }
    }
}
