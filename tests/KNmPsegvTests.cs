/*
 * Runs the KNmPsegv client end to end against a Servidor host started in the same process. xUnit
 * builds a new instance for each test, so each test gets its own host on a new loopback port, and
 * Dispose aborts it. Conectar points a client at that port and by default logs in as ana. Out and
 * ref arguments go into shared fields, and Sql wraps EjecutarSQL to create tables and read rows
 * back as XML. Server faults reach the tests as COMException, and SesionCaida checks the -1 return
 * codes that follow a host restart.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmPsegvBD;
using Xunit;

/// <summary>
/// Each test calls KNmPsegv as a COM client does, against the stand-in server opened in-process on
/// a free loopback port. The server's database lives for the whole run, so each test uses its own tables.
/// </summary>
public class KNmPsegvTests : IDisposable
{
    /// <summary>
    /// Kept so that SesionCaida can start a new host on the same address the clients already use.
    /// </summary>
    readonly int puerto;
    /// <summary>
    /// Not readonly because SesionCaida replaces the host. Dispose aborts whichever host is
    /// current.
    /// </summary>
    ServiceHost host;
    /// <summary>
    /// Shared targets for out and ref arguments. Each holds whatever the last call left in it.
    /// </summary>
    object salida, propietario;
    string error;
    int filas;

    public KNmPsegvTests()
    {
        // Binding to port 0 lets the OS choose a free port. The listener is stopped again so
        // Servidor.Iniciar can bind that port.
        var libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
        libre.Stop();
        host = Servidor.Iniciar(puerto);
    }

    public void Dispose()
    {
        // Abort tears the host down without waiting for open sessions to close.
        host.Abort();
    }

    /// <summary>
    /// With login true, a failed ProgramLogin fails the test here. Passing false leaves the session
    /// unopened, for tests of calls made before login.
    /// </summary>
    KNmPsegv Conectar(bool login = true)
    {
        var cliente = new KNmPsegv();
        cliente.Set_Appserver("localhost", puerto.ToString());
        if (login) Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
        return cliente;
    }

    /// <summary>
    /// entrada[0] is the statement, and the remaining items fill its ? marks in order. The single
    /// result element is an XML string for a query or a row count otherwise.
    /// </summary>
    object[] Sql(KNmPsegv cliente, params object[] entrada)
    {
        Assert.Equal(0, cliente.EjecutarSQL(entrada, out salida, out error));
        return (object[])salida;
    }

    [Fact]
    public void ConectaEIniciaSesion()
    {
        using (var cliente = Conectar(false))
        {
            // An empty password is rejected with return code 1.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "" }, out salida, out error));
            Assert.Equal("Usuario o clave invalidos", error);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Assert.Equal("ana", ((object[])salida)[0]);
            Assert.Contains("bitacora", (string)((Midas.IAppServer)cliente).AS_GetProviderNames());
        }
    }

    [Fact]
    public void DisposeCierraElCanal()
    {
        // After Dispose, the next call on the same client must throw.
        var cliente = Conectar();
        cliente.Dispose();
        Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
    }

    [Fact]
    public void LeeDatosDelProveedor()
    {
        using (var cliente = Conectar())
        {
            Sql(cliente, "create table lectura(a, b)");
            Sql(cliente, "insert into lectura values (1, 'uno'), (2, 'dos')");
            Midas.IAppServer midas = cliente;
            Assert.Contains("lectura", ((string)midas.AS_GetProviderNames()).Split(','));
            // AS_GetParams gives the provider's column names joined with commas.
            Assert.Equal("a,b", midas.AS_GetParams("lectura", ref propietario));
            object parametros = 2;
            // The value 2 binds to the one ? mark, so only the row with a = 2 comes back and filas
            // is 1.
            var paquete = (string)midas.AS_GetRecords("lectura", -1, out filas, 0, "select b from lectura where a = ?", ref parametros, ref propietario);
            Assert.Equal(1, filas);
            Assert.Contains("<b>dos</b>", paquete);
            // The ref Params is expected back as an empty string after the call.
            Assert.Equal("", parametros);
        }
    }

    [Fact]
    public void EscribeDatosDelProveedor()
    {
        using (var cliente = Conectar())
        {
            Sql(cliente, "create table escritura(a, b)");
            // The delta uses the same XML with schema that the server's ReadXml loads. Each row
            // becomes one insert into escritura.
            var delta = new DataTable("fila");
            delta.Columns.Add("a");
            delta.Columns.Add("b");
            delta.Rows.Add("1", "uno");
            delta.Rows.Add("2", "dos");
            var texto = new StringWriter();
            delta.WriteXml(texto, XmlWriteMode.WriteSchema);
            Midas.IAppServer midas = cliente;
            // When no row fails, the result is DBNull.Value and the error count is 0.
            Assert.Equal(DBNull.Value, midas.AS_ApplyUpdates("escritura", texto.ToString(), 0, out filas, ref propietario));
            Assert.Equal(0, filas);
            object parametro = "1";
            // Removes the row with a = "1", so the full read below finds only the "dos" row.
            midas.AS_Execute("escritura", "delete from escritura where a = ?", ref parametro, ref propietario);
            // A null CommandText and a DBNull Params read the whole provider.
            object parametros = DBNull.Value;
            var paquete = (string)midas.AS_GetRecords("escritura", -1, out filas, 0, null, ref parametros, ref propietario);
            Assert.Equal(1, filas);
            Assert.Contains("<b>dos</b>", paquete);
        }
    }

    [Fact]
    public void PideFilaYDatos()
    {
        using (var cliente = Conectar())
        {
            Sql(cliente, "create table filas(a)");
            Sql(cliente, "insert into filas values ('primera'), ('segunda')");
            Midas.IAppServer midas = cliente;
            // Rowid 2 is the second row inserted, so only "segunda" is returned.
            var paquete = (string)midas.AS_RowRequest("filas", 2, 0, ref propietario);
            Assert.Contains("<a>segunda</a>", paquete);
            Assert.DoesNotContain("primera", paquete);
            Assert.Equal("filas:x,y", midas.AS_DataRequest("filas", new object[] { "x", "y" }));
            // A DBNull Data leaves nothing after the colon.
            Assert.Equal("filas:", midas.AS_DataRequest("filas", DBNull.Value));
        }
    }

    [Fact]
    public void LlamadasDelServidor()
    {
        using (var cliente = Conectar())
        {
            // The server runs on the same machine, so its clock should be within a minute of local
            // time.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            cliente.AsignaEmpresa(new object[] { "E1" });
            Assert.Equal(0, cliente.Generic(new object[] { "x" }, out salida));
            // Generic's output starts with the user and the company set just before, followed by
            // the input items.
            Assert.Equal(new object[] { "ana", "E1", "x" }, (object[])salida);
            cliente.ActualizarSalidas("PRUEBA");
            Assert.Contains("<operacion>ActualizarSalidas</operacion>", (string)Sql(cliente, "select operacion from bitacora where datos = ?", "PRUEBA")[0]);
            // GenerarRMT returns the rowid of the bitacora row it inserted, and that row stores
            // the items joined with commas.
            int rmt = cliente.GenerarRMT(new object[] { "a", "b" });
            Assert.Contains("<datos>a,b</datos>", (string)Sql(cliente, "select datos from bitacora where rowid = ?", rmt)[0]);
            Sql(cliente, "insert into programas values ('P1', '/ruta/p1')");
            cliente.BuscarPathProgramaArreglo(new object[] { "P1", "NADA" }, "", "", "", out salida);
            // A code with no row in programas gives an empty string in its slot.
            Assert.Equal(new object[] { "/ruta/p1", "" }, (object[])salida);
        }
    }

    [Fact]
    public void EjecutaSql()
    {
        using (var cliente = Conectar())
        {
            Sql(cliente, "create table sentencias(a)");
            // Both ? marks are bound, so the insert reports 2 rows affected.
            Assert.Equal(new object[] { 2 }, Sql(cliente, "insert into sentencias values (?), (?)", 1, 2));
            Assert.Contains("<a>2</a>", (string)Sql(cliente, "select a from sentencias where a > ?", 1)[0]);
            // A missing table makes EjecutarSQL return 1 with the SQLite message instead of
            // throwing.
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "select * from nada" }, out salida, out error));
            Assert.Contains("no such table", error);
        }
    }

    [Fact]
    public void ProcesaYReportaProgreso()
    {
        using (var cliente = Conectar())
        {
            Sql(cliente, "create table proceso(a)");
            // Procesar returns at once with the process number in salida[0], while the statement
            // runs in the background.
            Assert.Equal(0, cliente.Procesar(new object[] { "insert into proceso values (?)", 5 }, out salida, out error));
            object numero = ((object[])salida)[0];
            object[] progreso = { 0 };
            // Polls up to 100 times at 20 ms, about two seconds, until progress reads 100.
            for (int i = 0; i < 100 && (int)progreso[0] != 100; i++)
            {
                System.Threading.Thread.Sleep(20);
                Assert.Equal(0, cliente.Progreso(new[] { numero }, out salida, out error));
                progreso = (object[])salida;
            }
            // The 1 is the number of rows affected by the background insert.
            Assert.Equal(new object[] { 100, 1 }, progreso);
        }
    }

    [Fact]
    public void ErroresDelServidorYDeEntrada()
    {
        using (var cliente = Conectar(false))
        {
            // Without login, the server's "Sesion no iniciada" fault reaches the client as a
            // COMException carrying that text.
            Assert.Contains("Sesion no iniciada", Assert.Throws<COMException>(() => ((Midas.IAppServer)cliente).AS_GetProviderNames()).Message);
            Assert.Contains("Sesion no iniciada", Assert.Throws<COMException>(() => cliente.Generic(new object[0], out salida)).Message);
            // A string where an object array is expected also ends in COMException.
            Assert.Throws<COMException>(() => cliente.ProgramLogin("ana", out salida, out error));
        }
    }

    [Fact]
    public void SesionCaida()
    {
        var clientes = new[] { Conectar(), Conectar(), Conectar() };
        // Restarting the host drops all three sessions, while the clients keep their channels to
        // the same port.
        host.Abort();
        host = Servidor.Iniciar(puerto);
        // The first client's call throws, with a message that includes this text.
        Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => clientes[0].Generic(new object[0], out salida)).Message);
        // The other two calls return -1, set salida to 0 and give a non-empty error instead of
        // throwing.
        Assert.Equal(-1, clientes[1].ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
        Assert.Equal(0, salida);
        Assert.NotEmpty(error);
        Assert.Equal(-1, clientes[2].Procesar(new object[] { "select 1" }, out salida, out error));
        Assert.Equal(0, salida);
        Assert.NotEmpty(error);
    }
}
