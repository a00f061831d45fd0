// STAND-IN: the real application server is not to be had. This console program serves the
// library's contract IKNmIccusWCF on net.tcp (no security), as ServiceWrapper reaches it, over one
// SQLite database held in memory for the life of the process. Providers are its tables; a data
// packet is text, one line a row, fields separated by tabs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KNmIccusBD.ServiceReference;

namespace AppServer
{
    // Mono's WCF sends a FaultException's own text only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKNmIccusWCF
    {
        static string g_usuario, g_clave;
        static readonly SqliteConnection Db = AbrirDb();

        string usuario, empresa;

        /// <summary>Opens the host on net.tcp://host:port/IKNmIccusWCF; the login pair is user and password.</summary>
        public static ServiceHost Start(string host, string port, string user, string password)
        {
            g_usuario = user;
            g_clave = password;
            var h = new ServiceHost(typeof(Servicio));
            h.AddServiceEndpoint(typeof(IKNmIccusWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + host + ":" + port + "/" + nameof(IKNmIccusWCF));
            h.Open();
            return h;
        }

        static void Main(string[] args)
        {
            var h = Start(args[0], args[1], args[2], args[3]);
            Console.WriteLine("AppServer listening on net.tcp://" + args[0] + ":" + args[1] + "/" + nameof(IKNmIccusWCF) + " (Enter stops it)");
            Console.ReadLine();
            h.Close();
        }

        static SqliteConnection AbrirDb()
        {
            var db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            new SqliteCommand("CREATE TABLE salidas (usuario, programa, fecha); CREATE TABLE programas (codigo, path)", db).ExecuteNonQuery();
            return db;
        }

        void Sesion()
        {
            if (usuario == null) throw new FaultException("Debe iniciar sesión antes de llamar al servidor");
        }

        // Every value is bound as @p1, @p2, ... in order.
        static SqliteCommand Comando(string sql, IEnumerable<object> valores)
        {
            var cmd = new SqliteCommand(sql, Db);
            int i = 0;
            foreach (var v in valores)
                cmd.Parameters.AddWithValue("@p" + ++i, v);
            return cmd;
        }

        static object Valor(object v) => v is DBNull ? null : v;

        static string Tabla(string p) => "\"" + p.Replace("\"", "\"\"") + "\"";

        static SqliteCommand Todo(string p) => Comando("SELECT * FROM " + Tabla(p), new object[0]);

        // Rows whose first column passes the filter (every row when none), Count at most (all when -1).
        static string Paquete(SqliteCommand cmd, int count, out int recs, Func<object, bool> filtro = null)
        {
            var filas = new List<string>();
            lock (Db)
                using (var r = cmd.ExecuteReader())
                    while ((count < 0 || filas.Count < count) && r.Read())
                        if (filtro == null || filtro(r[0]))
                            filas.Add(string.Join("\t", Enumerable.Range(0, r.FieldCount).Select(i => Convert.ToString(r[i]))));
            recs = filas.Count;
            return string.Join("\n", filas);
        }

        static string Paquete(string p, Func<object, bool> filtro) =>
            Paquete(Todo(p), -1, out _, filtro);

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length == 2 && Equals(pDataIN[0], g_usuario) && Equals(pDataIN[1], g_clave))
            {
                usuario = g_usuario;
                pDataOUT = new object[] { usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pStError = "";
            try
            {
                var filas = new List<object>();
                lock (Db)
                    using (var r = Comando((string)pDataIN[0], pDataIN.Skip(1)).ExecuteReader())
                    {
                        while (r.Read())
                            filas.Add(Enumerable.Range(0, r.FieldCount).Select(i => Valor(r[i])).ToArray());
                        if (r.FieldCount == 0) filas.Add(r.RecordsAffected);
                    }
                pDataOUT = filas.ToArray();
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return Paquete(Comando("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0]), -1, out _);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            lock (Db)
                using (var r = Todo(ProviderName).ExecuteReader())
                    return string.Join("\n", Enumerable.Range(0, r.FieldCount).Select(r.GetName));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            var cmd = CommandText == "" ? Todo(ProviderName) : Comando(CommandText, Params);
            return Paquete(cmd, Count, out RecsOut);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            ErrorCount = 0;
            string error = null;
            foreach (var fila in ((string)Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var campos = fila.Split('\t');
                var sql = "INSERT INTO " + Tabla(ProviderName) + " VALUES (" + string.Join(", ", campos.Select((c, i) => "@p" + (i + 1))) + ")";
                try
                {
                    lock (Db) Comando(sql, campos).ExecuteNonQuery();
                }
                catch (SqliteException ex)
                {
                    ErrorCount++;
                    error = error ?? ex.Message;
                }
            }
            return error;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Paquete(ProviderName, v => Convert.ToString(v) == Convert.ToString(Row));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Paquete(ProviderName, v => Data.Any(d => Convert.ToString(v) == Convert.ToString(d)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            var valores = Params == null || Params as string == "" ? new object[0] : new[] { Params };
            lock (Db) Comando(CommandText, valores).ExecuteNonQuery();
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            lock (Db) Comando("INSERT INTO salidas VALUES (@p1, @p2, @p3)", new object[] { usuario, pStCodProg, DateTime.Now }).ExecuteNonQuery();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            lock (Db)
                pDataOUT = pArrPrograma.Select(p => Valor(Comando("SELECT path FROM programas WHERE codigo = @p1", new[] { p }).ExecuteScalar())).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }
    }
}
