/*
 * Main drives KNmProrr from the command line: it points it at HOST and PORT, logs in with USER and
 * PASSWORD, and stops if the login code is not zero. It then prints the server date, the provider
 * names and the records of the first provider, and disposes the object at the end.
 */
namespace Example
{
    using KNmProrrBD;
    using System;
    using System.Text;

    /// <summary>
    /// Does the desktop client's part: logs in, then reads the server date and the first
    /// provider's records. Usage: Example.exe HOST PORT USER PASSWORD
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmProrr server = new KNmProrr();
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int code = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            // dataOut is not always an array, so when it is not, it is printed as it came back.
            object[] user = dataOut as object[];
            Console.WriteLine("Login: " + code + " " + (user == null ? dataOut : string.Join(",", user)) + " " + error);
            if (code != 0)
            {
                return;
            }
            Console.WriteLine("Server date: " + server.BuscarFechaServidor());
            string providers = (string)server.AS_GetProviderNames();
            Console.WriteLine("Providers: " + providers);
            int recsOut;
            object parameters = new object[] { 1, "a" };
            object ownerData = "";
            // The first name in the comma-separated list is used as the provider; Count -1 and the
            // object array of parameters are passed through as given.
            object records = server.AS_GetRecords(providers.Split(',')[0], -1, out recsOut, 0, "SELECT", ref parameters, ref ownerData);
            // The cast expects the records to come back as a byte array.
            Console.WriteLine("Records (" + recsOut + "): " + Encoding.UTF8.GetString((byte[])records));
            server.Dispose();
        }
    }
}
