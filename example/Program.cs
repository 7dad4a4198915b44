// Plays the desktop client that uses KSoHicliBD.KSoHicli through COM.
// Usage: dotnet run --project example -- HOST PORT
using System;
using KSoHicliBD;

class Program
{
    /// <summary>
    /// Formats a value for the console: an object[] becomes "{ a, b }" with each element formatted
    /// by Show again, so nested arrays give nested braces, and any other value goes through
    /// Convert.ToString. Example: new object[] { "01", 2026 } prints as "{ 01, 2026 }".
    /// </summary>
    static string Show(object value)
    {
        object[] array = value as object[];
        return array == null ? Convert.ToString(value) : "{ " + string.Join(", ", Array.ConvertAll(array, Show)) + " }";
    }

    static void Main(string[] args)
    {
        KSoHicli server = new KSoHicli();
        // Needs host and port as args[0] and args[1]; with fewer arguments this throws
        // IndexOutOfRangeException before anything connects.
        server.Set_Appserver(args[0], args[1]);

        object output;
        string error;
        int login = server.ProgramLogin(new object[] { "admin", "secret", "01" }, out output, out error);
        Console.WriteLine("ProgramLogin: " + login + " " + Show(output) + " " + error);

        int records;
        // Both are passed by ref, so they are declared as object and the call may replace them.
        object parameters = new object[] { "01", 2026 };
        object ownerData = "";
        object data = server.AS_GetRecords("Empleados", -1, out records, 0, "SELECT * FROM EMPLEADOS", ref parameters, ref ownerData);
        Console.WriteLine("AS_GetRecords: " + records + " records " + Show(data));

        int result = server.EjecutarSQL(new object[] { "UPDATE EMPLEADOS SET ACTIVO = 1" }, out output, out error);
        Console.WriteLine("EjecutarSQL: " + result + " " + Show(output) + " " + error);

        Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
        server.Dispose();
    }
}
