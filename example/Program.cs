/*
 * Logs in to an application server through AppServerProxy, then prints the server's date, the
 * results of three SQL statements and the rows of the new table read as a provider. The arguments
 * are the server address, the service name and the user. A login that returns an error text ends
 * the run before any other call.
 */
namespace Example
{
    using System;
    using KactusBridge;

    /// <summary>
    /// Does a COM client's part: dotnet run --project example -- HOST:PORT KBpMzrceWCF USER
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (AppServerProxy proxy = new AppServerProxy())
            {
                proxy.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                // The user name travels as the only element of the login's input array.
                int resultado = proxy.ProgramLogin(new object[] { args[2] }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + resultado + " " + error);
                if (!string.IsNullOrEmpty(error))
                    return;

                Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
                // Each array holds the SQL text first and then its positional values, so the
                // INSERT binds 1, "Ana", 2 and "Luis" to its four question marks in that order.
                foreach (object[] sql in new[]
                {
                    new object[] { "CREATE TABLE clientes (id INTEGER, nombre TEXT)" },
                    new object[] { "INSERT INTO clientes VALUES (?, ?), (?, ?)", 1, "Ana", 2, "Luis" },
                    new object[] { "SELECT * FROM clientes" },
                })
                {
                    resultado = proxy.EjecutarSQL(sql, out datos, out error);
                    Console.WriteLine("EjecutarSQL " + sql[0] + ": " + resultado + " " + error + Filas(datos));
                }

                Console.WriteLine("AS_GetProviderNames: " + proxy.AS_GetProviderNames());
                object parametros = DBNull.Value;
                object propietario = null;
                int registros;
                // DBNull.Value parameters, a null CommandText and a Count of -1 ask for every row
                // of the named table.
                object filas = proxy.AS_GetRecords("clientes", -1, out registros, 0, null, ref parametros, ref propietario);
                Console.WriteLine("AS_GetRecords clientes: " + registros + Filas(filas));
            }
        }

        /// <summary>
        /// Expects an array of row arrays and puts each row's values in brackets. For example, the
        /// two inserted rows give " [1, Ana] [2, Luis]".
        /// </summary>
        static string Filas(object filas)
        {
            string texto = "";
            foreach (object[] fila in (object[])filas)
                texto += " [" + string.Join(", ", fila) + "]";
            return texto;
        }
    }
}
