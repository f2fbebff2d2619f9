// Stand-in for the application server behind IKNmPrecrWCF, which can't be had here. It serves the
// contract over net.tcp from one in-memory SQLite database made from datos.sql, and computes every
// answer from what it is sent. Any non-empty user logs in.
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Text;
    using KNmPrecrBD.ServiceReference;
    using Mono.Data.Sqlite;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmPrecrService : IKNmPrecrWCF
    {
        private static readonly object Lock = new object();
        private static SqliteConnection db;
        private string usuario;
        private string empresa = "";

        /// <summary>
        /// Creates the database on the first start, then serves net.tcp://localhost:port/IKNmPrecrWCF.
        /// </summary>
        public static ServiceHost Start(int port)
        {
            lock (Lock)
            {
                if (db == null)
                {
                    db = new SqliteConnection("Data Source=:memory:");
                    db.Open();
                    using (Stream stream = typeof(KNmPrecrService).Assembly.GetManifestResourceStream("datos.sql"))
                    {
                        Run(new StreamReader(stream).ReadToEnd(), null);
                    }
                }
            }
            ServiceHost host = new ServiceHost(typeof(KNmPrecrService));
            host.AddServiceEndpoint(typeof(IKNmPrecrWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKNmPrecrWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Start(args.Length > 0 ? int.Parse(args[0]) : 8090);
            Console.WriteLine(host.Description.Endpoints[0].Address);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { user };
            pStError = "";
            if (user == "")
            {
                pStError = "Debe indicar el usuario";
                return 1;
            }
            this.usuario = user;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            this.Check();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.Check();
            this.empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            this.Check();
            Run("INSERT INTO salidas VALUES (@p1, @p2, @p3)", new object[] { this.usuario, this.empresa, pStCodProg });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            this.Check();
            pDataOUT = pArrPrograma.Select(codigo =>
            {
                List<string[]> rows = Run("SELECT ruta FROM programas WHERE codigo = @p1", new object[] { codigo });
                return rows.Count < 2 ? "" : rows[1][0] + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams);
            }).ToArray<object>();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            this.Check();
            Run("INSERT INTO rmt VALUES (@p1, @p2)", new object[] { this.empresa, string.Join("|", pDataIN) });
            return pDataIN.Length;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            this.Check();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            this.Check();
            pStError = "";
            try
            {
                int changed;
                List<string[]> rows = Run(Convert.ToString(pDataIN[0]), pDataIN.Skip(1).ToArray(), out changed);
                pDataOUT = rows[0].Length == 0 ? new object[] { changed } : rows.Skip(1).Select(row => string.Join("|", row)).ToArray<object>();
                return 0;
            }
            catch (SqliteException exception)
            {
                pStError = exception.Message;
                pDataOUT = new object[0];
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            this.Check();
            return string.Join(",", Tables());
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            this.Check();
            return string.Join(",", Columns(ProviderName));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            this.Check();
            string all = "SELECT * FROM " + Provider(ProviderName);
            List<string[]> rows = Run(CommandText == "" ? all : CommandText, Params);
            if (Count > 0 && rows.Count > Count + 1)
            {
                rows.RemoveRange(Count + 1, rows.Count - Count - 1);
            }
            RecsOut = rows.Count - 1;
            return Packet(rows);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            this.Check();
            return Packet(Run("SELECT * FROM " + Provider(ProviderName) + " WHERE " + Columns(ProviderName)[0] + " = @p1", new object[] { Row }));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            this.Check();
            string sql = "SELECT COUNT(*) FROM " + Provider(ProviderName);
            if (Convert.ToString(Data[0]) != "")
            {
                sql += " WHERE " + Columns(ProviderName)[0] + " = @p1";
            }
            return int.Parse(Run(sql, Data)[1][0]);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            this.Check();
            string[] lines = Encoding.UTF8.GetString((byte[]) Delta).Split('\n');
            string[] columns = lines[0].Split('|');
            if (columns.Except(Columns(ProviderName)).Any())
            {
                throw new FaultException("Columnas desconocidas en " + ProviderName + ": " + lines[0]);
            }
            string sql = "INSERT INTO " + ProviderName + " (" + string.Join(", ", columns) + ") VALUES ("
                + string.Join(", ", columns.Select((column, i) => "@p" + (i + 1))) + ")";
            List<string> errors = new List<string>();
            foreach (string line in lines.Skip(1).Where(line => line != ""))
            {
                if (MaxErrors != -1 && errors.Count > MaxErrors)
                {
                    break;
                }
                try
                {
                    Run(sql, line.Split('|'));
                }
                catch (SqliteException exception)
                {
                    errors.Add(exception.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            this.Check();
            Provider(ProviderName);
            int changed;
            Run(CommandText, new object[] { Params }, out changed);
            Params = changed;
        }

        private static List<string[]> Run(string sql, object[] values)
        {
            int changed;
            return Run(sql, values, out changed);
        }

        /// <summary>
        /// Runs sql with values bound to @p1, @p2...: gives the column names, then a line per row,
        /// each field as text; a statement that gives no columns leaves the rows it changed.
        /// </summary>
        private static List<string[]> Run(string sql, object[] values, out int changed)
        {
            lock (Lock)
            {
                using (SqliteCommand command = new SqliteCommand(sql, db))
                {
                    for (int i = 0; values != null && i < values.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + (i + 1), values[i]);
                    }
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        List<string[]> rows = new List<string[]>();
                        rows.Add(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray());
                        while (reader.Read())
                        {
                            rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture)).ToArray());
                        }
                        changed = reader.RecordsAffected;
                        return rows;
                    }
                }
            }
        }

        private static byte[] Packet(List<string[]> rows)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", rows.Select(row => string.Join("|", row))));
        }

        private static List<string> Tables()
        {
            return Run("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null).Skip(1).Select(row => row[0]).ToList();
        }

        private static string Provider(string name)
        {
            if (!Tables().Contains(name))
            {
                throw new FaultException("Proveedor desconocido: " + name);
            }
            return name;
        }

        private static string[] Columns(string provider)
        {
            return Run("SELECT * FROM " + Provider(provider) + " LIMIT 0", null)[0];
        }

        private void Check()
        {
            if (this.usuario == null)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }
    }
}
