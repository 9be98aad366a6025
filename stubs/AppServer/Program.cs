// Plain stand-in for the application server behind IProrrateoService: the real one is a whole
// server with its database and is not rebuilt. It answers each call from what the call sent.
namespace AppServer
{
    using KNmProrrBD.ServiceReference;
    using System;
    using System.Collections;
    using System.Linq;
    using System.ServiceModel;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// One instance per session; the session's user is set by a successful ProgramLogin.
    /// Mono sends a fault's reason to the client only with IncludeExceptionDetailInFaults.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Program : IProrrateoService
    {
        /// <summary>
        /// The provider names given on the command line.
        /// </summary>
        private static string[] providers;
        private string user;

        /// <summary>
        /// Usage: AppServer.exe PORT PROVIDER... Runs until it is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            Open(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("Listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Hosts the service at net.tcp://localhost:PORT/IProrrateoService.
        /// </summary>
        public static ServiceHost Open(int port, string[] providerNames)
        {
            providers = providerNames;
            ServiceHost host = new ServiceHost(typeof(Program));
            host.AddServiceEndpoint(typeof(IProrrateoService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IProrrateoService");
            host.Open();
            return host;
        }

        /// <summary>
        /// Joins items as text, nested arrays in braces.
        /// </summary>
        private static string Text(IEnumerable items)
        {
            return string.Join(",", items.Cast<object>().Select(i => i is IEnumerable && !(i is string) ? "{" + Text((IEnumerable)i) + "}" : Convert.ToString(i)));
        }

        /// <summary>
        /// Prints the call's line: the operation, the session's user and the arguments.
        /// </summary>
        private void Print(string operation, IEnumerable args)
        {
            Console.WriteLine(operation + " [" + this.user + "] " + Text(args));
        }

        /// <summary>
        /// Prints the call's line, then refuses it in a session with no successful login.
        /// </summary>
        private void Enter(string operation, params object[] args)
        {
            this.Print(operation, args);
            if (this.user == null)
            {
                throw new FaultException(operation + ": no user has logged in");
            }
        }

        /// <summary>
        /// Prints the call's line and refuses a provider not given on the command line.
        /// </summary>
        private void EnterProvider(string operation, string providerName, params object[] args)
        {
            this.Enter(operation, new object[] { providerName }.Concat(args).ToArray());
            if (!providers.Contains(providerName))
            {
                throw new FaultException("Unknown provider " + providerName);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            this.Print("ProgramLogin", pDataIN ?? new object[0]);
            pDataOUT = new object[0];
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "User and password are required";
                return 1;
            }
            this.user = (string)pDataIN[0];
            pDataOUT = new object[] { this.user };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            this.Enter("BuscarFechaServidor");
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            this.Enter("Generic", pDataIN);
            pDataOUT = new object[] { Text(pDataIN) };
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            this.Enter("EjecutarSQL", pDataIN);
            pDataOUT = new object[] { Text(pDataIN) };
            pStError = "";
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.Enter("AsignaEmpresa", pDataIN);
            if (string.Concat(pDataIN) == "")
            {
                throw new FaultException("AsignaEmpresa: the company is empty");
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            this.Enter("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(pStCodUsua + "/" + pStTipUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            this.Enter("ActualizarSalidas", pStCodProg);
            if (string.IsNullOrEmpty(pStCodProg))
            {
                throw new FaultException("ActualizarSalidas: the program code is empty");
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            this.Enter("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public object AS_GetProviderNames()
        {
            this.Enter("AS_GetProviderNames");
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            this.EnterProvider("AS_GetParams", ProviderName, OwnerData);
            return ProviderName + ":" + OwnerData;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            this.EnterProvider("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            return Encoding.UTF8.GetBytes(CommandText + "(" + Text(Params) + ")");
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            this.EnterProvider("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row + ":" + RequestType;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            this.EnterProvider("AS_DataRequest", ProviderName, Data);
            return Text(Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            this.EnterProvider("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            OwnerData = CommandText + "(" + Params + ")";
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            this.EnterProvider("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            OwnerData = Text(new[] { Delta });
            return null;
        }
    }
}
