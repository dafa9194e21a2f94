// Stand-in for the Kactus KNmRacumWCF service's operations: one instance per session, answering
// from the stand-in's SQLite database as ../../../shared/stand-in.md describes.
using System;
using System.Collections.Generic;
using System.Linq;
using KNmRacumBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KNmRacumWCF
{
    public class KNmRacumWCFService : IKNmRacumWCF
    {
        private readonly SqliteConnection db;
        private string empresa;

        public string Usuario { get; private set; }

        public KNmRacumWCFService(SqliteConnection db)
        {
            this.db = db;
        }

        // Ejecuta la sentencia con los parametros @p1, @p2, ...; devuelve sus filas y las filas afectadas.
        public static object[] Ejecutar(SqliteConnection db, string sql, object parametros, out int afectadas)
        {
            lock (db)
            {
                using SqliteCommand comando = db.CreateCommand();
                comando.CommandText = sql;
                object[] valores = parametros as object[] ?? new[] { parametros };
                for (int i = 0; i < valores.Length; i++)
                    comando.Parameters.AddWithValue("@p" + (i + 1), valores[i] ?? DBNull.Value);
                List<object> filas = new List<object>();
                using SqliteDataReader lector = comando.ExecuteReader();
                while (lector.Read())
                {
                    object[] fila = new object[lector.FieldCount];
                    lector.GetValues(fila);
                    filas.Add(Array.ConvertAll(fila, v => v is DBNull ? null : v));
                }
                afectadas = lector.RecordsAffected;
                return filas.ToArray();
            }
        }

        private object[] Ejecutar(string sql, object parametros)
        {
            return Ejecutar(db, sql, parametros, out _);
        }

        // La primera columna de cada fila.
        private object[] Valores(string sql, object parametros)
        {
            return Ejecutar(sql, parametros).Select(f => ((object[])f)[0]).ToArray();
        }

        private object[] Columnas(string proveedor)
        {
            return Valores("select name from pragma_table_info(@p1)", proveedor);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave vacios";
                return 1;
            }
            Usuario = (string)pDataIN[0];
            pDataOUT = new object[] { Usuario, BuscarFechaServidor() };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecutar("insert into salidas values (@p1, @p2, @p3, @p4)", new object[] { pStCodProg, Usuario, empresa, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, p => Valores("select ruta from programas where codigo = @p1", p).FirstOrDefault() ?? "");
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Convert.ToInt32(Valores("insert into rmt values (@p1, @p2, @p3); select last_insert_rowid()", new object[] { Usuario, empresa, string.Join(";", pDataIN) })[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                object[] filas = Ejecutar(db, (string)pDataIN[0], pDataIN.Skip(1).ToArray(), out int afectadas);
                pDataOUT = filas.Length > 0 || afectadas == -1 ? filas : new object[] { afectadas };
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = Ejecutar(string.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText, Params);
            if (Count != -1) filas = filas.Take(Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Ejecutar("insert into " + ProviderName + " values (" + string.Join(", ", fila.Select((v, i) => "@p" + (i + 1))) + ")", fila);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                    if (MaxErrors != -1 && errores.Count > MaxErrors) break;
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Ejecutar(db, CommandText, Params, out int afectadas);
            OwnerData = afectadas;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Valores("select name from sqlite_master where type = 'table'", null));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Ejecutar("select * from " + ProviderName + " where \"" + Columnas(ProviderName)[0] + "\" = @p1", Row);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }
    }
}
