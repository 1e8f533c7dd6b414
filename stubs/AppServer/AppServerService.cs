// Stand-in for the remote application server, not that server: one instance per session keeps the
// logged-in user and the company; the providers are the tables of one in-memory SQLite database.
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using KactusBridge.ServiceReference;
    using Mono.Data.Sqlite;

    /// <summary>
    /// Each operation computes its answer from its input and the database.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerService : IAppServerService
    {
        static readonly SqliteConnection baseDeDatos = Abrir();

        string usuario;
        object empresa;

        static SqliteConnection Abrir()
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            return conexion;
        }

        void ExigirLogin()
        {
            if (usuario == null)
                throw new FaultException("La sesión no ha iniciado: ingrese con ProgramLogin");
        }

        /// <summary>
        /// Runs sql with its positional values. A query gives its rows (at most maximo when it is not
        /// negative); any other statement gives the count of rows it changed. An SQL error becomes a
        /// FaultException with SQLite's message.
        /// </summary>
        static int Ejecutar(string sql, IEnumerable<object> valores, int maximo, out object[] filas)
        {
            lock (baseDeDatos)
            {
                using (SqliteCommand comando = new SqliteCommand(sql, baseDeDatos))
                {
                    foreach (object valor in valores ?? new object[0])
                        comando.Parameters.Add(new SqliteParameter { Value = valor });
                    try
                    {
                        using (SqliteDataReader lector = comando.ExecuteReader())
                        {
                            List<object> leidas = new List<object>();
                            while ((maximo < 0 || leidas.Count < maximo) && lector.Read())
                            {
                                object[] fila = new object[lector.FieldCount];
                                for (int i = 0; i < fila.Length; i++)
                                    fila[i] = lector.IsDBNull(i) ? null : lector.GetValue(i);
                                leidas.Add(fila);
                            }
                            filas = leidas.ToArray();
                            return lector.FieldCount > 0 ? filas.Length : lector.RecordsAffected;
                        }
                    }
                    catch (SqliteException ex)
                    {
                        throw new FaultException(ex.Message);
                    }
                }
            }
        }

        static object[] Columnas(string ProviderName)
        {
            lock (baseDeDatos)
            {
                using (SqliteCommand comando = new SqliteCommand("SELECT * FROM " + ProviderName + " LIMIT 0", baseDeDatos))
                using (SqliteDataReader lector = comando.ExecuteReader())
                    return Enumerable.Range(0, lector.FieldCount).Select(i => (object)lector.GetName(i)).ToArray();
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            string nombre = pDataIN == null || pDataIN.Length == 0 ? "" : Convert.ToString(pDataIN[0]);
            if (nombre == "")
            {
                pStError = "El usuario no es válido";
                return 1;
            }
            usuario = nombre;
            pDataOUT = new object[] { pDataIN[0] };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ExigirLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ExigirLogin();
            empresa = pDataIN[0];
            Console.WriteLine("Empresa asignada: " + empresa);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ExigirLogin();
            Console.WriteLine("Salida del programa " + pStCodProg + " por " + usuario);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ExigirLogin();
            pDataOUT = pArrPrograma.Select(programa => (object)Path.Combine(AppDomain.CurrentDomain.BaseDirectory, programa + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ExigirLogin();
            foreach (object item in pDataIN)
                Console.WriteLine("RMT: " + item);
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ExigirLogin();
            pStError = "";
            try
            {
                return Ejecutar((string)pDataIN[0], pDataIN.Skip(1), -1, out pDataOUT);
            }
            catch (FaultException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return -1;
            }
        }

        public object AS_GetProviderNames()
        {
            ExigirLogin();
            object[] tablas;
            Ejecutar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null, -1, out tablas);
            return string.Join(",", tablas.Select(fila => ((object[])fila)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ExigirLogin();
            return Columnas(ProviderName);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ExigirLogin();
            object[] filas;
            RecsOut = Ejecutar(CommandText != "" ? CommandText : "SELECT * FROM " + ProviderName, Params, Count, out filas);
            return filas;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ExigirLogin();
            object[] filas;
            Ejecutar("SELECT * FROM " + ProviderName, null, -1, out filas);
            string clave = Convert.ToString(((object[])Row)[0]);
            return filas.Where(fila => Convert.ToString(((object[])fila)[0]) == clave).ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ExigirLogin();
            return Data;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ExigirLogin();
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    object[] ninguna;
                    Ejecutar("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", fila.Select(valor => "?")) + ")", fila, -1, out ninguna);
                }
                catch (FaultException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ExigirLogin();
            object[] ninguna;
            Ejecutar(CommandText, Params as object[], -1, out ninguna);
        }
    }
}
