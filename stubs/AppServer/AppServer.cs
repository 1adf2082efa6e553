// Stand-in for the application server behind IKNmPsegvWCF, which can't be had here: a console
// program that hosts the library's own contract over net.tcp on a loopback port, with one
// in-memory SQLite database for all sessions. Not the real server; it only lets the library run.
using System;
using System.Collections.Concurrent;
using System.Data;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using KNmPsegvBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKNmPsegvWCF
    {
        static readonly SqliteConnection db = AbrirBase();
        static readonly ConcurrentDictionary<int, Task<object>> procesos = new ConcurrentDictionary<int, Task<object>>();
        static int ultimoProceso;
        string usuario;
        object empresa;

        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8090;
            Iniciar(puerto);
            Console.WriteLine("AppServer escuchando en net.tcp://localhost:" + puerto + "/IKNmPsegvWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Iniciar(int puerto)
        {
            var host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKNmPsegvWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/IKNmPsegvWCF");
            host.Open();
            return host;
        }

        static SqliteConnection AbrirBase()
        {
            var conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            using (var cmd = new SqliteCommand("create table bitacora(operacion, datos, usuario); create table programas(codigo, ruta)", conexion))
                cmd.ExecuteNonQuery();
            return conexion;
        }

        /// <summary>
        /// Runs sql with valores[desde..] bound in order to its ? marks (items beyond them are
        /// ignored). A statement with columns gives its DataTable, any other its rows affected.
        /// </summary>
        static object Correr(string sql, object[] valores, int desde)
        {
            lock (db)
                using (var cmd = new SqliteCommand(sql, db))
                {
                    int marcas = sql.Split('?').Length - 1;
                    for (int i = desde; valores != null && i < valores.Length && i - desde < marcas; i++)
                        cmd.Parameters.Add(new SqliteParameter { Value = valores[i] });
                    using (var lector = cmd.ExecuteReader())
                    {
                        if (lector.FieldCount == 0) return lector.RecordsAffected;
                        var tabla = new DataTable("fila");
                        tabla.Load(lector);
                        return tabla;
                    }
                }
        }

        static string Paquete(object tabla)
        {
            var texto = new StringWriter();
            ((DataTable)tabla).WriteXml(texto, XmlWriteMode.WriteSchema);
            return texto.ToString();
        }

        void Sesion()
        {
            if (usuario == null) throw new FaultException("Sesion no iniciada");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN != null && pDataIN.Length >= 2 && !string.IsNullOrEmpty(pDataIN[0] as string) && !string.IsNullOrEmpty(pDataIN[1] as string))
            {
                usuario = (string)pDataIN[0];
                pDataOUT = new object[] { usuario, OperationContext.Current.SessionId };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave invalidos";
            return 1;
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            var tabla = (DataTable)Correr("select name from sqlite_master where type = 'table'", null, 0);
            var nombres = new string[tabla.Rows.Count];
            for (int i = 0; i < nombres.Length; i++) nombres[i] = (string)tabla.Rows[i][0];
            return string.Join(",", nombres);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            var tabla = (DataTable)Correr("select * from " + ProviderName + " limit 0", null, 0);
            var nombres = new string[tabla.Columns.Count];
            for (int i = 0; i < nombres.Length; i++) nombres[i] = tabla.Columns[i].ColumnName;
            return string.Join(",", nombres);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            var tabla = (DataTable)Correr(string.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText, Params, 0);
            while (Count >= 0 && tabla.Rows.Count > Count) tabla.Rows.RemoveAt(tabla.Rows.Count - 1);
            RecsOut = tabla.Rows.Count;
            return Paquete(tabla);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            var delta = new DataTable();
            delta.ReadXml(new StringReader((string)Delta));
            var columnas = new string[delta.Columns.Count];
            for (int i = 0; i < columnas.Length; i++) columnas[i] = delta.Columns[i].ColumnName;
            string sql = "insert into " + ProviderName + " (" + string.Join(",", columnas) + ") values ("
                + string.Join(",", new string[columnas.Length]).Replace(",", "?,") + "?)";
            ErrorCount = 0;
            string errores = null;
            foreach (DataRow fila in delta.Rows)
            {
                try { Correr(sql, fila.ItemArray, 0); }
                catch (SqliteException e) { ErrorCount++; errores += e.Message + "\n"; }
            }
            return errores;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Paquete(Correr("select * from " + ProviderName + " where rowid = ?", new[] { Row }, 0));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return ProviderName + ":" + string.Join(",", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Correr(CommandText, new[] { Params }, 0);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[pDataIN.Length + 2];
            pDataOUT[0] = usuario;
            pDataOUT[1] = empresa;
            pDataIN.CopyTo(pDataOUT, 2);
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = pDataIN[0];
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Correr("insert into bitacora values ('ActualizarSalidas', ?, ?)", new object[] { pStCodProg, usuario }, 0);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            var tabla = (DataTable)Correr("insert into bitacora values ('GenerarRMT', ?, ?); select last_insert_rowid()",
                new object[] { string.Join(",", pDataIN), usuario }, 0);
            return Convert.ToInt32(tabla.Rows[0][0]);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                var tabla = (DataTable)Correr("select ruta from programas where codigo = ?", pArrPrograma, i);
                pDataOUT[i] = tabla.Rows.Count > 0 ? tabla.Rows[0][0] : "";
            }
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            try
            {
                object resultado = Correr((string)pDataIN[0], pDataIN, 1);
                pDataOUT = new[] { resultado is DataTable ? Paquete(resultado) : resultado };
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Sesion();
            int numero = Interlocked.Increment(ref ultimoProceso);
            procesos[numero] = Task.Run(() => Correr((string)pDataIn[0], pDataIn, 1));
            pDataOut = new object[] { numero };
            pStError = "";
            return 0;
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Sesion();
            Task<object> proceso;
            pStError = "";
            if (!procesos.TryGetValue(Convert.ToInt32(pDataIn[0]), out proceso))
            {
                pDataOut = new object[0];
                pStError = "Proceso no existe";
                return 1;
            }
            pDataOut = proceso.IsCompleted ? new[] { 100, proceso.Result } : new object[] { 0 };
            return 0;
        }
    }
}
