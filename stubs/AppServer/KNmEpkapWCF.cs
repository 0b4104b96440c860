// Stand-in for the remote application server, which these machines lack; it is not the real
// server. It hosts the project's contract IKNmEpkapWCF over net.tcp on 127.0.0.1, keeps its data
// in memory and answers from what each call sent. Run: mono AppServer.exe [port]
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmEpkapBD.ServiceReference;

namespace AppServer
{
    // Mono sends a fault's own message only when exception details are included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmEpkapWCF : IKNmEpkapWCF
    {
        /// <summary>
        /// Data packets stored by AS_ApplyUpdates, by provider name, shared by all sessions.
        /// </summary>
        private static readonly Dictionary<string, List<byte[]>> Providers = new Dictionary<string, List<byte[]>>();

        /// <summary>
        /// Program codes whose exits were updated by ActualizarSalidas.
        /// </summary>
        public static readonly List<string> Salidas = new List<string>();

        private string usuario;
        private string empresa = "";

        static void Main(string[] args)
        {
            ServiceHost host = Host(args.Length > 0 ? int.Parse(args[0]) : 8090);
            Console.WriteLine("Stand-in application server at " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Host(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KNmEpkapWCF));
            host.AddServiceEndpoint(typeof(IKNmEpkapWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + port + "/IKNmEpkapWCF");
            host.Open();
            return host;
        }

        private static string Show(object value)
        {
            if (value == null)
                return "null";
            if (value is string)
                return "\"" + value + "\"";
            if (value is byte[])
                return "byte[" + ((byte[])value).Length + "]";
            if (value is object[])
                return "[" + string.Join(", ", ((object[])value).Select(Show)) + "]";
            return value.ToString();
        }

        private void Log(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Show)) + ")");
        }

        private void RequireLogin()
        {
            if (usuario == null)
            {
                throw new FaultException("The session has not logged in: call ProgramLogin first");
            }
        }

        private static List<byte[]> Records(string ProviderName)
        {
            List<byte[]> records;
            if (!Providers.TryGetValue(ProviderName, out records))
            {
                records = new List<byte[]>();
                Providers[ProviderName] = records;
            }
            return records;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            RequireLogin();
            lock (Providers)
            {
                Records(ProviderName).Add((byte[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RequireLogin();
            lock (Providers)
            {
                List<byte[]> records = Records(ProviderName);
                List<byte[]> sent = Count < 0 ? records : records.Take(Count).ToList();
                RecsOut = sent.Count;
                return sent.SelectMany(r => r).ToArray();
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            RequireLogin();
            return ProviderName + " received " + Show(Data);
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            RequireLogin();
            lock (Providers)
            {
                return string.Join(",", Providers.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName, OwnerData);
            RequireLogin();
            lock (Providers)
            {
                return Records(ProviderName).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            RequireLogin();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            RequireLogin();
            OwnerData = ProviderName + " ran " + CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", (object)pDataIN);
            string user = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            string password = pDataIN.Length > 1 ? pDataIN[1] as string : null;
            pDataOUT = new object[0];
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                pStError = string.IsNullOrEmpty(user) ? "The user is missing" : "The password is missing";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { usuario, empresa };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", (object)pDataIN);
            RequireLogin();
            pDataOUT = new object[] { empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
            RequireLogin();
            lock (Salidas)
            {
                Salidas.Add(pStCodProg);
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            RequireLogin();
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", (object)pDataIN);
            RequireLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", (object)pDataIN);
            RequireLogin();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", (object)pDataIN);
            RequireLogin();
            string sql = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(sql))
            {
                pDataOUT = new object[0];
                pStError = "No SQL was sent";
                return 1;
            }
            pDataOUT = new object[] { empresa, sql };
            pStError = "";
            return 0;
        }
    }
}
