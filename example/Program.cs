/*
 * Runs one session against the application server whose host and port are the first two arguments.
 * It logs in as the third argument with an empty second item and prints the result code and error.
 * Only on a zero result does it print the server date, the provider names and the empleados packet
 * decoded as UTF-8, and it disposes the client after either branch.
 */
namespace Example
{
    using System;
    using System.Text;
    using KNmPrecrBD;

    /// <summary>
    /// Does a COM caller's part: Example.exe host port user.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmPrecr knm = new KNmPrecr();
            knm.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            int result = knm.ProgramLogin(new object[] { args[2], "" }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + error);
            if (result == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + knm.BuscarFechaServidor());
                Console.WriteLine("AS_GetProviderNames: " + knm.AS_GetProviderNames());
                object parametros = DBNull.Value;
                object owner = null;
                int registros;
                // The cast needs the packet to arrive as a byte array; any other object throws
                // InvalidCastException here.
                byte[] paquete = (byte[]) knm.AS_GetRecords("empleados", -1, out registros, 0, "", ref parametros, ref owner);
                Console.WriteLine("AS_GetRecords empleados (" + registros + "):");
                Console.WriteLine(Encoding.UTF8.GetString(paquete));
            }
            knm.Dispose();
        }
    }
}
