/*
 * xUnit tests drive KPnPagan against the server process that the Server fixture starts, and check
 * both results and how failures reach the caller. Every test in KPnPaganTests shares one Server
 * through IClassFixture, and with it one database. Writes therefore use keys no other test reads
 * (W1 to W4, NM001, E1), and the user's EMPRESA column is left out of the login check. WhileBusy
 * puts a call under a 200 ms timeout while another session holds the database. DroppedSessionTests
 * starts a server of its own so that it can kill and restart it.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace KPnPaganBD.Tests
{
    public class KPnPaganTests : IClassFixture<Server>
    {
        readonly Server server;
        /// <summary>
        /// These are fields so that the ref and out arguments have a variable. xUnit builds a new
        /// instance for each test, so their values don't carry from one test to the next.
        /// </summary>
        object owner;
        int count;

        public KPnPaganTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public void Login_AcceptsTheSeededUserAndRejectsAWrongPassword()
        {
            KPnPagan client = new KPnPagan();
            client.Set_Appserver("localhost", server.Port);
            object data;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ADMIN", "kactus" }, out data, out error));
            // Only USUARIO and NOMBRE are compared, because ServerServices_ReachTheServer changes
            // EMPRESA to "02" on the shared server.
            Assert.Equal(new object[] { "ADMIN", "Administrador" }, ((object[])data).Take(2));
            Assert.Equal(1, client.ProgramLogin(new object[] { "ADMIN", "wrong" }, out data, out error));
            Assert.Equal("Usuario o clave no valida", error);
            // A login that times out is expected to return code 1, not to throw.
            server.WhileBusy(client, () => Assert.Equal(1, client.ProgramLogin(new object[] { "ADMIN", "kactus" }, out data, out error)));
        }

        [Fact]
        public void GetRecords_SendsDBNullAndScalarParamsAsArrays()
        {
            KPnPagan client = server.Login();
            object parameters = DBNull.Value;
            Assert.Equal(2, ((object[])client.AS_GetRecords("EMPLEADOS", -1, out count, 0, null, ref parameters, ref owner)).Length);
            Assert.Equal(2, count);
            // The DBNull.Value sent as parameters reads as "" after the call.
            Assert.Equal("", parameters);
            // A scalar is the single value bound to the one ? below.
            parameters = 2;
            object rows = client.AS_GetRecords("EMPLEADOS", -1, out count, 0, "SELECT NOMBRE FROM EMPLEADOS WHERE CODIGO = ?", ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { "Luis Gomez" } }, (object[])rows);
            Assert.Equal(1, count);
        }

        [Fact]
        public void ProviderCalls_ReturnNamesParamsRowAndData()
        {
            KPnPagan client = server.Login();
            // All five tables come back, sorted by name and joined by commas.
            Assert.Equal("EMPLEADOS,PROGRAMAS,RMT,SALIDAS,USUARIOS", client.AS_GetProviderNames());
            Assert.Equal(new object[] { "CODIGO", "NOMBRE", "SALARIO" }, (object[])client.AS_GetParams("EMPLEADOS", ref owner));
            // SQLite integers arrive as long, hence 1L. The row is matched on the first column,
            // CODIGO.
            Assert.Equal(new object[] { 1L, "Ana Perez", 1500000L }, (object[])client.AS_RowRequest("EMPLEADOS", 1, 0, ref owner));
            // DBNull.Value comes back as a one-element array holding "".
            Assert.Equal(new object[] { "" }, (object[])client.AS_DataRequest("EMPLEADOS", DBNull.Value));
        }

        [Fact]
        public void Writes_ApplyUpdatesCountsFailuresAndExecuteRuns()
        {
            KPnPagan client = server.Login();
            object delta = new object[] { new object[] { "W1", "a.exe" }, new object[] { "W2", "b.exe" } };
            // DBNull.Value and a count of 0 mean every row of the delta was inserted.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("PROGRAMAS", delta, 0, out count, ref owner));
            Assert.Equal(0, count);
            object parameters = new object[] { "c.exe", "W2" };
            client.AS_Execute("PROGRAMAS", "UPDATE PROGRAMAS SET PATH = ? WHERE CODIGO = ?", ref parameters, ref owner);
            parameters = DBNull.Value;
            object rows = client.AS_GetRecords("PROGRAMAS", -1, out count, 0, "SELECT * FROM PROGRAMAS WHERE CODIGO LIKE 'W%'", ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { "W1", "a.exe" }, new object[] { "W2", "c.exe" } }, (object[])rows);
            delta = new object[] { new object[] { "W1", "again.exe" }, new object[] { "W3", "d.exe" } };
            // W1 already exists from the first delta, so its insert fails and W3's succeeds. The
            // count is 1 and the result is no longer DBNull.
            Assert.NotEqual(DBNull.Value, client.AS_ApplyUpdates("PROGRAMAS", delta, 0, out count, ref owner));
            Assert.Equal(1, count);
            // Unlike ProgramLogin, a timed-out AS_ApplyUpdates throws COMException.
            server.WhileBusy(client, () => Assert.Throws<COMException>(() => client.AS_ApplyUpdates("PROGRAMAS", new object[] { new object[] { "W4", "e.exe" } }, 0, out count, ref owner)));
        }

        [Fact]
        public void EjecutarSQL_ReturnsRowsOrTheError()
        {
            KPnPagan client = server.Login();
            object rows;
            string error;
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT CODIGO FROM EMPLEADOS WHERE SALARIO > ?", 2000000 }, out rows, out error));
            // Only employee 2 earns more than 2000000, and the code comes back as a long.
            Assert.Equal(new object[] { new object[] { 2L } }, (object[])rows);
            // The invalid statement gives code 1 and SQLite's message in error, not an exception.
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELEC 1" }, out rows, out error));
            Assert.Contains("syntax error", error);
            server.WhileBusy(client, () => Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "INSERT INTO SALIDAS VALUES ('E1', '')" }, out rows, out error)));
        }

        [Fact]
        public void ServerServices_ReachTheServer()
        {
            KPnPagan client = server.Login();
            object data;
            string error;
            // The DBNull.Value input comes back as { "" }, and the return value is that array's
            // length, 1.
            Assert.Equal(1, client.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, (object[])data);
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            client.ActualizarSalidas("NM001");
            client.AsignaEmpresa(new object[] { "02" });
            Assert.Equal(1, client.GenerarRMT(new object[] { "02", "2026-12" }));
            // One query checks three earlier effects: one SALIDAS row for NM001, EMPRESA set to
            // "02", and one RMT row. A single result row is expected from USUARIOS.
            client.EjecutarSQL(new object[] { "SELECT (SELECT COUNT(*) FROM SALIDAS WHERE PROGRAMA = 'NM001'), EMPRESA, (SELECT COUNT(*) FROM RMT) FROM USUARIOS" }, out data, out error);
            Assert.Equal(new object[] { new object[] { 1L, "02", 1L } }, (object[])data);
            client.BuscarPathProgramaArreglo(new object[] { "NM002", "XX" }, "", "", "", out data);
            // The unknown code XX gets "" in its slot, so the output lines up with the input.
            Assert.Equal(new object[] { @"C:\Programas\Liquidacion.exe", "" }, (object[])data);
        }

        [Fact]
        public void Errors_ReachTheCallerAsCOMException()
        {
            KPnPagan client = new KPnPagan();
            // Before Set_Appserver there is no channel, and any call fails with COMException.
            Assert.Throws<COMException>(() => client.AS_GetProviderNames());
            client.Set_Appserver("localhost", server.Port);
            // The channel is connected but not logged in, and the server's fault text is carried
            // in the exception message.
            Assert.Contains("Sesion no iniciada", Assert.Throws<COMException>(() => client.AS_GetProviderNames()).Message);
            client = server.Login();
            object parameters = DBNull.Value;
            Assert.Contains("no such table", Assert.Throws<COMException>(() => client.AS_GetRecords("NADA", -1, out count, 0, null, ref parameters, ref owner)).Message);
        }

        [Fact]
        public void Dispose_ReleasesTheConnection()
        {
            KPnPagan client = server.Login();
            client.Dispose();
            // After Dispose, calls fail with COMException.
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }
    }

    /// <summary>
    /// This class has a server of its own because it kills the process, which would break the
    /// shared fixture.
    /// </summary>
    public class DroppedSessionTests
    {
        [Fact]
        public void DroppedSession_RetriesWhereTheMethodSaysSoElseReportsInactivity()
        {
            using (Server server = new Server())
            {
                KPnPagan first = server.Login(), second = server.Login();
                // The restart reuses the same port with a fresh database, so both logged-in
                // sessions are gone.
                server.Kill();
                server.Start();
                object parameters = DBNull.Value, owner = null;
                int count;
                // Both clients lost their session. AS_GetRecords still returns the two seeded
                // rows, while AS_GetProviderNames reports inactivity.
                Assert.Equal(2, ((object[])first.AS_GetRecords("EMPLEADOS", -1, out count, 0, null, ref parameters, ref owner)).Length);
                Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => second.AS_GetProviderNames()).Message);
            }
        }
    }
}
