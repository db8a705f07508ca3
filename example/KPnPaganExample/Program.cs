// Plays the desktop client's part: connects, logs in and reads through KPnPagan.
// Arguments: host port user password.
using System;
using KPnPaganBD;

class Program
{
    static void Main(string[] args)
    {
        KPnPagan server = new KPnPagan();
        // The first two arguments, host and port, are passed on as strings.
        server.Set_Appserver(args[0], args[1]);
        object data;
        string error;
        // User and password go in one object array. A return of 0 means the login succeeded, and
        // only then is data shown instead of error.
        int code = server.ProgramLogin(new object[] { args[2], args[3] }, out data, out error);
        Console.WriteLine("ProgramLogin: " + code + " " + (code == 0 ? Show(data) : error));
        if (code == 0)
        {
            Console.WriteLine("AS_GetProviderNames: " + server.AS_GetProviderNames());
            object parameters = DBNull.Value, owner = null;
            int recsOut;
            // Both ref arguments need variables, so parameters and owner are declared above. The
            // tests send DBNull.Value the same way, read every seeded EMPLEADOS row with -1, and
            // get the row count back in recsOut.
            object records = server.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, null, ref parameters, ref owner);
            Console.WriteLine("AS_GetRecords EMPLEADOS: " + recsOut + " " + Show(records));
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor().ToString("yyyy-MM-dd HH:mm:ss"));
        }
        server.Dispose();
    }

    /// <summary>
    /// This flattens nested object arrays recursively, so a row list prints as "[[1, Ana Perez]]".
    /// Anything else goes through Convert.ToString, which prints null as an empty string.
    /// </summary>
    static string Show(object value)
    {
        object[] items = value as object[];
        return items == null ? Convert.ToString(value) : "[" + string.Join(", ", Array.ConvertAll(items, Show)) + "]";
    }
}
