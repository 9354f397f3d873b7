// Stand-in for the Valrevia application server, which can't be had here: it hosts the project's own
// IKNmRenovWCF contract and answers from what it keeps in memory, so that KNmRenov's code can run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using System.Threading;
using KNmRenovBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Servidor : IKNmRenovWCF
    {
        static readonly Dictionary<string, Dictionary<string, List<string>>> empresas = new Dictionary<string, Dictionary<string, List<string>>>();
        public static readonly List<string> Salidas = new List<string>();
        static int contadorRMT;
        string usuario, empresa = "";

        public static ServiceHost Abrir(int puerto)
        {
            var host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKNmRenovWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + puerto + "/");
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            var host = Abrir(int.Parse(args[0]));
            Console.WriteLine("Servidor escuchando en net.tcp://127.0.0.1:" + args[0] + "/ (Enter para terminar)");
            Console.ReadLine();
            host.Close();
        }

        Dictionary<string, List<string>> Tablas()
        {
            if (usuario == null) throw new FaultException("Sesión no iniciada");
            lock (empresas)
            {
                if (!empresas.TryGetValue(empresa, out var tablas)) empresas[empresa] = tablas = new Dictionary<string, List<string>>();
                return tablas;
            }
        }

        List<string> Tabla(string proveedor)
        {
            if (!Tablas().TryGetValue(proveedor, out var filas)) throw new FaultException("Proveedor desconocido: " + proveedor);
            return filas;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usu = Convert.ToString(pDataIN.ElementAtOrDefault(0)), clave = Convert.ToString(pDataIN.ElementAtOrDefault(1));
            pDataOUT = new object[] { usu };
            pStError = "";
            if (usu == "" || clave == "")
            {
                pStError = "Usuario o contraseña vacíos";
                return 1;
            }
            usuario = usu;
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Tablas();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var tablas = Tablas();
            if (!tablas.ContainsKey(ProviderName)) tablas[ProviderName] = new List<string>();
            tablas[ProviderName].AddRange(Encoding.UTF8.GetString((byte[])Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var filas = Tabla(ProviderName).Where(f => f.Contains(CommandText)).Take(Count == -1 ? int.MaxValue : Count).ToList();
            RecsOut = filas.Count;
            return Encoding.UTF8.GetBytes(string.Join("\n", filas));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Tabla(ProviderName).Count(f => f.Contains(Convert.ToString(Data[0])));
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Tablas().Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Tabla(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Tabla(ProviderName).FirstOrDefault(f => f.StartsWith(Convert.ToString(Row)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Tabla(ProviderName).RemoveAll(f => f.Contains(CommandText));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sql = Convert.ToString(pDataIN.ElementAtOrDefault(0)).Trim();
            pDataOUT = new object[0];
            pStError = "";
            if (!sql.StartsWith("select * from ", StringComparison.OrdinalIgnoreCase))
            {
                pStError = "Sentencia no admitida: '" + sql + "'";
                return 1;
            }
            pDataOUT = Tabla(sql.Substring(14).Trim()).ToArray<object>();
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Tablas();
            lock (Salidas) Salidas.Add(usuario + ": " + pStCodProg);
            Console.WriteLine("Salida de " + pStCodProg + " por " + usuario);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Tablas();
            return Interlocked.Increment(ref contadorRMT);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Tablas();
            pDataOUT = pArrPrograma.Select(c => (object)("/" + pStTipUsua + "/" + pStCodUsua + "/" + c + "?" + pStParams)).ToArray();
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Tablas();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return 0;
        }
    }
}
