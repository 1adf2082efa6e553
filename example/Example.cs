// The COM client's part: Example.exe [host] [port] [user] [password]
using System;
using KNmPsegvBD;

class Example
{
    static int Main(string[] args)
    {
        // What CreateObject("KNmPsegvBD.KNmPsegv") gives a COM client.
        using (var servidor = new KNmPsegv())
        {
            servidor.Set_Appserver(args.Length > 0 ? args[0] : "localhost", args.Length > 1 ? args[1] : "8090");
            object datos;
            string error;
            // The third and fourth arguments are the user and password. Any result other than 0
            // ends the program with exit code 1 before any other server call.
            int resultado = servidor.ProgramLogin(new object[] { args.Length > 2 ? args[2] : "usuario", args.Length > 3 ? args[3] : "clave" }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + resultado + " " + error);
            if (resultado != 0) return 1;
            Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());
            servidor.ActualizarSalidas("Example");
            // KNmPsegv also implements Midas.IAppServer, so the provider calls go through that
            // interface on the same connection.
            Midas.IAppServer midas = servidor;
            Console.WriteLine("Proveedores: " + midas.AS_GetProviderNames());
            int filas;
            object parametros = DBNull.Value, propietario = null;
            // Count -1 sets no row limit. A null CommandText reads the whole bitacora table, and
            // the result prints as an XML data packet.
            Console.WriteLine(midas.AS_GetRecords("bitacora", -1, out filas, 0, null, ref parametros, ref propietario));
            return 0;
        }
    }
}
