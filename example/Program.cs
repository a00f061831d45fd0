// Stands in for the COM caller: Example.exe <host> <port> <user> <password>
using System;
using KNmIccusBD;

class Program
{
    static void Main(string[] args)
    {
        // Leaving the using block disposes kn, and a disposed client throws COMException on
        // further calls.
        using (var kn = new KNmIccus())
        {
            kn.Set_Appserver(args[0], args[1]);

            // Appending "x" makes the password wrong, so this first login is expected to return a
            // nonzero code and an error message before the real login runs.
            int r = kn.ProgramLogin(new object[] { args[2], args[3] + "x" }, out var salida, out var error);
            Console.WriteLine("Login with a wrong password: " + r + " " + error);
            r = kn.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error);
            // On success salida is an object array whose first element is the logged-in user.
            Console.WriteLine("Login: " + r + " as " + ((object[])salida)[0]);

            kn.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS clientes (codigo, nombre)" }, out salida, out error);
            // Values after the SQL text are bound in order as @p1, @p2.
            kn.EjecutarSQL(new object[] { "INSERT INTO clientes VALUES (@p1, @p2)", 1, "Alfa" }, out salida, out error);
            kn.EjecutarSQL(new object[] { "SELECT codigo, nombre FROM clientes" }, out salida, out error);
            // For a query, salida holds one object array per row, one element per column.
            foreach (object[] fila in (object[])salida)
                Console.WriteLine("EjecutarSQL row: " + string.Join(", ", fila));

            object owner = null;
            // The delta is text with one row per line and a tab between fields; res is DBNull when
            // every row is written.
            var res = kn.AS_ApplyUpdates("clientes", "2\tBeta\n3\tGamma", -1, out int errores, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + (res is DBNull ? "DBNull" : res) + ", " + errores + " errors");

            object parametros = DBNull.Value;
            // Count -1 asks for all rows, and a null CommandText reads the whole provider table.
            var datos = kn.AS_GetRecords("clientes", -1, out int filas, 0, null, ref parametros, ref owner);
            Console.WriteLine("AS_GetRecords: " + filas + " rows\n" + datos);

            Console.WriteLine("BuscarFechaServidor: " + kn.BuscarFechaServidor());
        }
    }
}
