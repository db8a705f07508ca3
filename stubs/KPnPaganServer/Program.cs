// Stand-in for the application server that KPnPagan forwards to, which can't be had here: it hosts
// the session contract IKPnPaganWCF over net.tcp on an in-memory SQLite database made from seed.sql.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using KactusDiscovery;
using KPnPaganBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KPnPaganServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Service : IKPnPaganWCF
    {
        static SqliteConnection db;
        string user;

        static void Main(string[] args)
        {
            string address = "net.tcp://localhost:" + (args.Length > 0 ? args[0] : "8523") + "/IKPnPaganWCF";
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            Run(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.sql")));
            ServiceHost host = new ServiceHost(typeof(Service));
            KnownTypesBehavior.Apply(host.AddServiceEndpoint(typeof(IKPnPaganWCF), new NetTcpBinding(SecurityMode.None), address));
            // Mono's default lets only ten sessions in at once; an eleventh client waits.
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 100 });
            host.Open();
            Console.WriteLine("KPnPaganServer listening on " + address);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>Runs sql with positional parameters: its rows, or null and the rows affected for a statement that returns none.</summary>
        static object[] Run(string sql, IEnumerable<object> args, out int affected)
        {
            lock (db)
            using (SqliteCommand cmd = new SqliteCommand(sql, db))
            {
                foreach (object arg in args)
                    cmd.Parameters.Add(new SqliteParameter { Value = arg });
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    List<object> rows = new List<object>();
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                    bool none = reader.FieldCount == 0;
                    reader.Close();
                    affected = reader.RecordsAffected;
                    return none ? null : rows.ToArray();
                }
            }
        }

        static object[] Run(string sql, params object[] args)
        {
            int affected;
            return Run(sql, args, out affected);
        }

        void Session()
        {
            if (user == null)
                throw new FaultException("Sesion no iniciada");
        }

        static object[] Columns(string provider)
        {
            return Run("PRAGMA table_info(" + provider + ")").Select(c => ((object[])c)[1]).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] rows = Run("SELECT USUARIO, NOMBRE, EMPRESA FROM USUARIOS WHERE USUARIO = ? AND CLAVE = ?", pDataIN[0], pDataIN[1]);
            if (rows.Length == 0)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no valida";
                return 1;
            }
            pDataOUT = (object[])rows[0];
            user = (string)pDataOUT[0];
            pStError = "";
            return 0;
        }

        public object AS_GetProviderNames()
        {
            Session();
            return string.Join(",", Run("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(r => ((object[])r)[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Session();
            IEnumerable<object> rows = Run(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Params);
            if (Count >= 0)
                rows = rows.Take(Count);
            object[] result = rows.ToArray();
            RecsOut = result.Length;
            return result;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Session();
            List<object> errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Run("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", row.Select(v => "?")) + ")", row);
                }
                catch (SqliteException ex)
                {
                    errors.Add(ex.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Session();
            Run(CommandText, Params as object[] ?? new[] { Params });
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Session();
            return Columns(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Session();
            return Run("SELECT * FROM " + ProviderName + " WHERE " + Columns(ProviderName)[0] + " = ?", Row).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Session();
            return Data;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Session();
            try
            {
                int affected;
                pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1), out affected) ?? new object[] { affected };
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Session();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Session();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Session();
            Run("INSERT INTO SALIDAS VALUES (?, ?)", pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Session();
            pDataOUT = pArrPrograma.Select(code => ((object[])Run("SELECT PATH FROM PROGRAMAS WHERE CODIGO = ?", code).FirstOrDefault() ?? new object[] { "" })[0]).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Session();
            int affected;
            Run("INSERT INTO RMT VALUES (?, ?)", pDataIN, out affected);
            return affected;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Session();
            Run("UPDATE USUARIOS SET EMPRESA = ? WHERE USUARIO = ?", pDataIN[0], user);
        }
    }
}
