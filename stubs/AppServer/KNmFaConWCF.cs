// Stand-in for the application server that hosts the IKNmFaConWCF service. It is not the real
// server and has no database: each answer is computed from what the operation received and from
// the session's state, so that ComBridge's code can run against it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;

using KactusComBridge.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// One instance a session, so each channel keeps its own login and company.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmFaConWCF : IKNmFaConWCF
    {
        /// <summary>
        /// Passwords by user, from the USER:PASSWORD pairs the server was started with.
        /// </summary>
        static readonly Dictionary<string, string> Users = new Dictionary<string, string>();

        /// <summary>
        /// Program exits recorded by ActualizarSalidas, as "user program".
        /// </summary>
        public static readonly List<string> Salidas = new List<string>();

        string user;
        object company;
        readonly List<string> providers = new List<string>();

        static void Main(string[] args)
        {
            ServiceHost host = Start(int.Parse(args[0]), args.Skip(1));
            Console.WriteLine("AppServer listening at " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service at net.tcp://127.0.0.1:port/KNmFaConWCF, the address ServiceWrapper builds.
        /// </summary>
        public static ServiceHost Start(int port, IEnumerable<string> userPasswords)
        {
            foreach (string pair in userPasswords)
            {
                string[] parts = pair.Split(new[] { ':' }, 2);
                Users[parts[0]] = parts[1];
            }
            var host = new ServiceHost(typeof(KNmFaConWCF));
            host.AddServiceEndpoint(typeof(IKNmFaConWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + port + "/KNmFaConWCF");
            host.Open();
            return host;
        }

        /// <summary>
        /// The session's user. Every operation but ProgramLogin needs one.
        /// </summary>
        string LoggedUser()
        {
            if (user == null)
            {
                throw new FaultException("La sesion no ha iniciado: llame primero a ProgramLogin");
            }
            return user;
        }

        /// <summary>
        /// Checks the login and names the provider for AS_GetProviderNames.
        /// </summary>
        void Provider(string ProviderName)
        {
            LoggedUser();
            if (!providers.Contains(ProviderName))
            {
                providers.Add(ProviderName);
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Provider(ProviderName);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Provider(ProviderName);
            if (CommandText == null)
            {
                throw new FaultException("El texto del comando es nulo");
            }
            RecsOut = Params.Length;
            return ProviderName + " " + CommandText + " [" + string.Join(",", Params) + "] " + OwnerData;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Provider(ProviderName);
            return ProviderName + " [" + string.Join(",", Data) + "]";
        }

        public object AS_GetProviderNames()
        {
            LoggedUser();
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Provider(ProviderName);
            return ProviderName + " " + OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Provider(ProviderName);
            return ProviderName + " " + Row + " " + RequestType + " " + OwnerData;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Provider(ProviderName);
            if (string.IsNullOrEmpty(CommandText))
            {
                throw new FaultException("El comando esta vacio");
            }
            OwnerData = ProviderName + " " + CommandText + " " + Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string password;
            if (pDataIN != null && pDataIN.Length == 2 && pDataIN[0] is string && Users.TryGetValue((string)pDataIN[0], out password) && password.Equals(pDataIN[1]))
            {
                user = (string)pDataIN[0];
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = null;
            pStError = "Usuario o clave incorrectos";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedUser();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedUser();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            string salida = LoggedUser() + " " + pStCodProg;
            lock (Salidas)
            {
                Salidas.Add(salida);
            }
            Console.WriteLine("Salida: " + salida);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedUser();
            pDataOUT = pArrPrograma.Select(code => (object)(pStTipUsua + "/" + pStCodUsua + "/" + code + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedUser();
            return pDataIN.Count(item => item != null && !"".Equals(item));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedUser();
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string loggedUser = LoggedUser();
            string statement = pDataIN[0] as string;
            if (string.IsNullOrEmpty(statement))
            {
                pDataOUT = null;
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = new object[] { loggedUser, company, statement };
            pStError = "";
            return 0;
        }
    }
}
