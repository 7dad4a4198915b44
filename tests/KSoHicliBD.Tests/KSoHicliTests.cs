/*
 * Runs KSoHicli against the AppServer of the class fixture and compares each result with what that
 * server computes from the request, or with the lines it logged. Each test opens its own clients
 * through Connect, which logs in and records them so that Dispose closes them after the test.
 * xUnit builds a new instance of this class for each test but shares one fixture, and one test
 * restarts that server in the middle.
 */
using System.Runtime.InteropServices;

namespace KSoHicliBD.Tests;

public class KSoHicliTests : IClassFixture<AppServerFixture>, IDisposable
{
    readonly AppServerFixture server;
    /// <summary>
    /// Collects every client opened in this test for Dispose.
    /// </summary>
    readonly List<KSoHicli> clients = new();

    public KSoHicliTests(AppServerFixture server) => this.server = server;

    // After the restart test some channels lost their connection, and closing them throws.
    public void Dispose() => clients.ForEach(client => { try { client.Dispose(); } catch (System.ServiceModel.CommunicationException) { } });

    /// <summary>
    /// The user defaults to "admin". Login must return 0, give back the input unchanged, since the
    /// server copies pDataIN to pDataOUT, and give an empty error. Distinct users let a test count
    /// its own logins in the server log.
    /// </summary>
    KSoHicli Connect(object user = null)
    {
        KSoHicli client = new KSoHicli();
        clients.Add(client);
        client.Set_Appserver("localhost", server.Port);
        Assert.Equal(0, client.ProgramLogin(new object[] { user ?? "admin", "secret" }, out object output, out string error));
        Assert.Equal(new object[] { user ?? "admin", "secret" }, output);
        Assert.Equal("", error);
        return client;
    }

    bool Received(string line)
    {
        // Matches a whole logged line, e.g. "AsignaEmpresa {EMP99}", as printed by the server's
        // Log.
        lock (server.Lines) return server.Lines.Contains(line);
    }

    [Fact]
    public void ProgramLoginAcceptsAUserAndRejectsAnEmptyOne()
    {
        // The server returns 1 when the first element is empty.
        Assert.Equal(1, Connect().ProgramLogin(new object[] { "" }, out _, out string error));
        Assert.Contains("user is empty", error);
    }

    [Fact]
    public void AS_GetRecordsSendsParamsAsAnArrayAndHandsThemBackEmpty()
    {
        KSoHicli client = Connect();
        object owner = null;
        object parameters = new object[] { "01", 2026 };
        // The server returns Params and sets RecsOut to their length, 2 here. The test expects the
        // ref parameters to come back as "", a scalar 5 to arrive as { 5 } and DBNull.Value as {
        // "" }.
        Assert.Equal(new object[] { "01", 2026 }, client.AS_GetRecords("Empleados", -1, out int records, 0, "SELECT 1", ref parameters, ref owner));
        Assert.Equal(2, records);
        Assert.Equal("", parameters);
        parameters = 5;
        Assert.Equal(new object[] { 5 }, client.AS_GetRecords("Empleados", -1, out records, 0, null, ref parameters, ref owner));
        parameters = DBNull.Value;
        Assert.Equal(new object[] { "" }, client.AS_GetRecords("Empleados", -1, out records, 0, null, ref parameters, ref owner));
    }

    [Fact]
    public void AS_ApplyUpdatesSendsTheDeltaAndMapsANullResultToDBNull()
    {
        object owner = null;
        // The server returns null and sets OwnerData to the delta, so the test expects
        // DBNull.Value here and the delta in owner.
        Assert.Equal(DBNull.Value, Connect().AS_ApplyUpdates("Empleados", new object[] { "delta" }, 0, out int errors, ref owner));
        Assert.Equal(0, errors);
        Assert.Equal(new object[] { "delta" }, owner);
    }

    [Fact]
    public void AS_DataRequestSendsDBNullAsAnEmptyString()
    {
        Assert.Equal(new object[] { "" }, Connect().AS_DataRequest("Empleados", DBNull.Value));
    }

    [Fact]
    public void AS_GetProviderNamesListsTheProvidersOfTheSession()
    {
        KSoHicli client = Connect();
        object owner = null;
        client.AS_GetParams("Empleados", ref owner);
        // The server keeps its provider list per session, so this new client sees only
        // "Empleados". The login does not add to that list.
        Assert.Equal("Empleados", client.AS_GetProviderNames());
    }

    [Fact]
    public void AS_GetParamsReachesTheProvider()
    {
        object owner = "x";
        Assert.Equal(new object[] { "Empleados" }, Connect().AS_GetParams("Empleados", ref owner));
    }

    [Fact]
    public void AS_RowRequestSendsTheRow()
    {
        object owner = null;
        Assert.Equal(new object[] { 7, "Ana" }, Connect().AS_RowRequest("Empleados", new object[] { 7, "Ana" }, 1, ref owner));
    }

    [Fact]
    public void AS_ExecuteReturnsParamsAndOwnerData()
    {
        object parameters = 3, owner = null;
        Connect().AS_Execute("Empleados", "DELETE", ref parameters, ref owner);
        // The server wraps the scalar 3 as { 3 } and sets OwnerData to { CommandText }.
        Assert.Equal(new object[] { 3 }, parameters);
        Assert.Equal(new object[] { "DELETE" }, owner);
    }

    [Fact]
    public void GenericSendsAndReturnsTheData()
    {
        Assert.Equal(2, Connect().Generic(new object[] { "a", 1 }, out object output));
        Assert.Equal(new object[] { "a", 1 }, output);
    }

    [Fact]
    public void BuscarFechaServidorReturnsTheServerClock()
    {
        // Client and server run on this machine and read the same clock, so a one-minute margin is
        // enough.
        Assert.InRange(Connect().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidasReachesTheServer()
    {
        Connect().ActualizarSalidas("NOM001");
        Assert.True(Received("ActualizarSalidas NOM001"));
    }

    [Fact]
    public void BuscarPathProgramaArregloReturnsThePaths()
    {
        Connect().BuscarPathProgramaArreglo(new object[] { "NOM001" }, "p", "A", "admin", out object output);
        // The server appends the three strings to the program array.
        Assert.Equal(new object[] { "NOM001", "p", "A", "admin" }, output);
    }

    [Fact]
    public void GenerarRMTSendsTheData()
    {
        Assert.Equal(3, Connect().GenerarRMT(new object[] { 1, 2, 3 }));
    }

    [Fact]
    public void AsignaEmpresaReachesTheServer()
    {
        Connect().AsignaEmpresa(new object[] { "EMP99" });
        Assert.True(Received("AsignaEmpresa {EMP99}"));
    }

    [Fact]
    public void EjecutarSQLReturnsTheResult()
    {
        Assert.Equal(0, Connect().EjecutarSQL(new object[] { "SELECT 1" }, out object output, out string error));
        Assert.Equal(new object[] { "SELECT 1" }, output);
        Assert.Equal("", error);
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        KSoHicli client = Connect();
        client.Dispose();
        // The test expects the message to name ObjectDisposedException.
        Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out _)).Message);
    }

    [Fact]
    public void ServerFaultsReachTheCallerAsCOMException()
    {
        KSoHicli client = Connect();
        object owner = null;
        // The server throws FaultException for an empty provider name or program code. The test
        // expects the text to reach the caller inside a COMException.
        Assert.Contains("provider name is empty", Assert.Throws<COMException>(() => client.AS_GetParams("", ref owner)).Message);
        Assert.Contains("program code is empty", Assert.Throws<COMException>(() => client.ActualizarSalidas("")).Message);
    }

    [Fact]
    public void AfterARestartOnlyReadsAreRetriedAndTheOtherCallsReportInactivity()
    {
        // Distinct users let the logins of the first three clients be counted after the restart.
        KSoHicli records = Connect("retry1"), sql = Connect("retry2"), updates = Connect("retry3"), generic = Connect(), date = Connect();
        server.Stop();
        server.Start();
        object parameters = 1, owner = null;
        // A read is expected to succeed on the new server, with parameter 1 coming back as { 1 }.
        Assert.Equal(new object[] { 1 }, records.AS_GetRecords("Empleados", -1, out _, 0, "", ref parameters, ref owner));
        foreach (Action call in new Action[] { () => sql.EjecutarSQL(new object[] { "UPDATE after restart" }, out _, out _), () => updates.AS_ApplyUpdates("Empleados", new object[] { "after restart" }, 0, out _, ref owner), () => generic.Generic(new object[] { 1 }, out _), () => date.BuscarFechaServidor() })
        {
            // Each of the other calls is expected to throw a COMException whose message starts
            // with the WCF namespace and ends with the given text.
            string message = Assert.Throws<COMException>(call).Message;
            Assert.StartsWith("System.ServiceModel.", message);
            Assert.EndsWith("por favor ingrese nuevamente", message);
        }
        // The changes log in again but are not sent again: the old server may have run them.
        lock (server.Lines) Assert.Equal(6, server.Lines.Count(line => line.StartsWith("ProgramLogin {retry")));
        Assert.False(Received("EjecutarSQL {UPDATE after restart}") || Received("AS_ApplyUpdates Empleados {after restart}"));
    }

    [Fact]
    public void ProgramLoginReportsAnUnreachableServerInTheErrorText()
    {
        KSoHicli client = new KSoHicli();
        // Nothing is expected to listen on port 1. Login still returns 0, and the failure shows
        // only in the error text.
        client.Set_Appserver("localhost", "1");
        Assert.Equal(0, client.ProgramLogin(new object[] { "admin" }, out _, out string error));
        Assert.NotEmpty(error);
    }

    [Fact]
    public void CallsBeforeSet_AppserverFailAsCOMException()
    {
        // Set_Appserver is never called, so no server address is known.
        Assert.Throws<COMException>(() => new KSoHicli().Generic(new object[] { 1 }, out _));
    }
}
