/*
 * Runs each KNmRacum call against a KNmRacumWCFHost started in this process on a port the OS
 * picks, with an in-memory SQLite database. xUnit builds a new instance for every test, so each
 * test gets its own host and database, holding only the programas, salidas and rmt tables the host
 * creates, and Dispose stops that host afterwards. Login opens the session the stub needs for
 * every call except ProgramLogin and BuscarFechaServidor. Sql wraps EjecutarSQL, asserts success
 * and returns the rows.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using KNmRacumBD;
using KNmRacumWCF;
using Xunit;

namespace KNmRacumBD.Tests
{
    // Cada llamada de KNmRacum contra el stand-in de KNmRacumWCF, iniciado en este proceso.
    public class KNmRacumTests : IDisposable
    {
        /// <summary>
        /// A null database file gives ":memory:", so the data lasts only as long as this host's
        /// single connection; 600 is the idle limit in seconds.
        /// </summary>
        private readonly KNmRacumWCFHost host = new KNmRacumWCFHost(null, 600);
        private readonly KNmRacum racum = new KNmRacum();

        public KNmRacumTests()
        {
            racum.Set_Appserver("localhost", host.Start(0).ToString());
        }

        public void Dispose()
        {
            host.Stop();
        }

        private void Login()
        {
            Assert.Equal(0, racum.ProgramLogin(new object[] { "USUARIO", "CLAVE" }, out object _, out string _));
        }

        private object[] Sql(string sql, params object[] parametros)
        {
            object[] entrada = new object[parametros.Length + 1];
            entrada[0] = sql;
            parametros.CopyTo(entrada, 1);
            Assert.Equal(0, racum.EjecutarSQL(entrada, out object salida, out string error));
            return (object[])salida;
        }

        [Fact]
        public void ProgramLogin()
        {
            Assert.Equal(0, racum.ProgramLogin(new object[] { "USUARIO", "CLAVE" }, out object salida, out string error));
            object[] datos = (object[])salida;
            Assert.Equal("USUARIO", datos[0]);
            Assert.IsType<DateTime>(datos[1]);

            Assert.Equal(1, racum.ProgramLogin(new object[] { "USUARIO", "" }, out salida, out error));
            Assert.Equal("Usuario o clave vacios", error);
        }

        [Fact]
        public void EjecutarSQL()
        {
            Login();
            // The stub answers a statement that returns no rows with its affected-row count
            // wrapped in an array, which gives 0 here and 1 for a single insert.
            Assert.Equal(new object[] { 0 }, Sql("create table t(a, b)"));
            Assert.Equal(new object[] { 1 }, Sql("insert into t values (@p1, @p2)", 1, "uno"));
            Sql("insert into t values (@p1, @p2)", 2, null);
            // SQLite returns integers as long, hence 1L, and the stub turns DBNull into null.
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, null } }, Sql("select * from t order by a"));

            Assert.Equal(1, racum.EjecutarSQL(new object[] { "select * from no_existe" }, out object _, out string error));
            Assert.Contains("no such table: no_existe", error);
        }

        [Fact]
        public void AS_GetRecords()
        {
            Login();
            Sql("create table t(a, b)");
            Sql("insert into t values (1, 'uno'), (2, 'dos')");
            object parametros = DBNull.Value, owner = null;

            // Count -1 keeps every row, and a null command text makes the stub read the whole
            // provider table.
            object[] filas = (object[])racum.AS_GetRecords("t", -1, out int recs, 0, null, ref parametros, ref owner);
            Assert.Equal(2, recs);
            Assert.Equal(new object[] { 2L, "dos" }, filas[1]);

            racum.AS_GetRecords("t", 1, out recs, 0, "", ref parametros, ref owner);
            Assert.Equal(1, recs);

            parametros = 2;
            filas = (object[])racum.AS_GetRecords("t", -1, out recs, 0, "select b from t where a = @p1", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { "dos" } }, filas);
        }

        [Fact]
        public void AS_ApplyUpdates()
        {
            Login();
            Sql("create table t(a primary key, b)");
            object owner = null, parametros = DBNull.Value;

            object delta = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            // The stub returns null when no row fails; the test expects that to come back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, racum.AS_ApplyUpdates("t", delta, -1, out int errores, ref owner));
            Assert.Equal(0, errores);
            racum.AS_GetRecords("t", -1, out int recs, 0, null, ref parametros, ref owner);
            Assert.Equal(2, recs);

            // Key 1 already exists, so the insert fails; with MaxErrors 0 the stub stops after the
            // first error and returns its message.
            object[] mensajes = (object[])racum.AS_ApplyUpdates("t", new object[] { new object[] { 1, "otra" } }, 0, out errores, ref owner);
            Assert.Equal(1, errores);
            Assert.Contains("UNIQUE", (string)mensajes[0]);
        }

        [Fact]
        public void AS_ExecuteProveedoresParametrosFilasYDatos()
        {
            Login();
            Sql("create table t(a, b)");
            object parametros = new object[] { 7, "siete" }, owner = null;
            racum.AS_Execute("t", "insert into t values (@p1, @p2)", ref parametros, ref owner);
            Assert.Equal(1, owner);

            // Provider names are the table names, expected in creation order with the host's three
            // tables first.
            Assert.Equal("programas,salidas,rmt,t", racum.AS_GetProviderNames());
            Assert.Equal(new object[] { "a", "b" }, racum.AS_GetParams("t", ref owner));
            Assert.Equal(new object[] { new object[] { 7L, "siete" } }, racum.AS_RowRequest("t", 7, 0, ref owner));
            Assert.Equal(new object[] { "x", 1 }, racum.AS_DataRequest("t", new object[] { "x", 1 }));
            Assert.Equal(new object[] { "" }, racum.AS_DataRequest("t", DBNull.Value));
        }

        [Fact]
        public void GenericFechaEmpresaSalidasRutasYRMT()
        {
            Login();
            Assert.Equal(0, racum.Generic(DBNull.Value, out object salida));
            Assert.Equal(new object[] { "" }, salida);
            Assert.True(Math.Abs((racum.BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);

            racum.AsignaEmpresa(new object[] { "EMP01" });
            racum.ActualizarSalidas("NM001");
            Assert.Equal(new object[] { new object[] { "NM001", "USUARIO", "EMP01" } }, Sql("select programa, usuario, empresa from salidas"));

            Sql("insert into programas values ('NM001', 'C:\\Kactus\\NM001.exe')");
            // A code with no row in programas yields an empty string in its place.
            racum.BuscarPathProgramaArreglo(new object[] { "NM001", "NM999" }, "", "A", "USUARIO", out salida);
            Assert.Equal(new object[] { "C:\\Kactus\\NM001.exe", "" }, salida);

            // GenerarRMT returns the rowid of the inserted row, which is 1 in a fresh database,
            // and stores the data joined with semicolons.
            Assert.Equal(1, racum.GenerarRMT(new object[] { "a", "b" }));
            Assert.Equal(new object[] { new object[] { "USUARIO", "EMP01", "a;b" } }, Sql("select * from rmt"));
        }

        [Fact]
        public void Errores()
        {
            // A second host with a one-second idle limit, so the timeout, dispose and
            // stopped-server paths can be reached.
            KNmRacumWCFHost inactivo = new KNmRacumWCFHost(null, 1);
            string puerto = inactivo.Start(0).ToString();
            racum.Set_Appserver("localhost", puerto);
            // Before any login the stub faults with "Sesion no iniciada"; the test expects
            // KNmRacum to raise that text as a COMException.
            COMException e = Assert.Throws<COMException>(() => racum.Generic(new object[] { "x" }, out object _));
            Assert.Equal("Sesion no iniciada", e.Message);

            Login();
            Sql("create table t(a)");
            // Two seconds exceeds the one-second limit, so the host closes the idle connection.
            // Table t survives because the database belongs to the host, not to the session, and
            // the next two calls are still expected to succeed.
            Thread.Sleep(2000);
            object parametros = DBNull.Value, owner = null;
            racum.AS_GetRecords("t", -1, out int recs, 0, null, ref parametros, ref owner);
            Assert.Equal(0, recs);

            Thread.Sleep(2000);
            Assert.Equal(new object[] { 1 }, Sql("insert into t values (1)"));

            Thread.Sleep(2000);
            // After a third idle period, a Generic call is expected to fail with the inactivity
            // message instead.
            e = Assert.Throws<COMException>(() => racum.Generic(new object[] { "x" }, out object _));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);

            racum.Set_Appserver("localhost", puerto);
            Login();
            racum.Dispose();
            e = Assert.Throws<COMException>(() => racum.Generic(new object[] { "x" }, out object _));
            Assert.StartsWith("System.ObjectDisposedException", e.Message);

            racum.Set_Appserver("localhost", puerto);
            Login();
            inactivo.Stop();
            e = Assert.Throws<COMException>(() => racum.AS_GetRecords("t", -1, out int _, 0, null, ref parametros, ref owner));
            // Stopping the host closes its connections, and the error is expected to name the
            // endpoint address with the port.
            Assert.Contains("net.tcp://localhost:" + puerto, e.Message);
        }
    }
}
