// Stand-in for the back-end application server that KPePrisarel reaches over IKPePrisarelWCF. It is
// not that server: it checks one user and password, keeps records per provider in memory for all
// sessions of the process, and computes every other answer from the call itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KPePrisarelBD.ServiceReference;

namespace AppServer
{
    // Mono passes a FaultException's own text to the client only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKPePrisarelWCF
    {
        public static string Usuario;
        public static string Clave;

        private static readonly Dictionary<string, List<string>> Proveedores = new Dictionary<string, List<string>>();

        private bool sesion;
        private object empresa;

        public static void Main(string[] args)
        {
            Usuario = args[1];
            Clave = args[2];
            ServiceHost host = Abrir(int.Parse(args[0]));
            Console.WriteLine("AppServer listening at " + host.Description.Endpoints[0].Address);
            Console.In.ReadToEnd();
            host.Close();
        }

        public static ServiceHost Abrir(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService), new Uri("net.tcp://localhost:" + port));
            host.AddServiceEndpoint(typeof(IKPePrisarelWCF), new NetTcpBinding(SecurityMode.None), "IKPePrisarelWCF");
            host.Open();
            return host;
        }

        private void Sesion()
        {
            if (!sesion)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        private static string[] Registros(string ProviderName)
        {
            lock (Proveedores)
            {
                List<string> registros;
                if (!Proveedores.TryGetValue(ProviderName, out registros))
                {
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                }
                return registros.ToArray();
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length >= 2 && Equals(pDataIN[0], Usuario) && Equals(pDataIN[1], Clave))
            {
                sesion = true;
                pDataOUT = new object[] { pDataIN[0] };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[] { empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Console.WriteLine("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0] };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            string[] lineas = Encoding.UTF8.GetString((byte[])Delta).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            lock (Proveedores)
            {
                if (!Proveedores.ContainsKey(ProviderName))
                {
                    Proveedores[ProviderName] = new List<string>();
                }
                Proveedores[ProviderName].AddRange(lineas);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            string[] registros = Registros(ProviderName);
            string[] leidos = registros.Take(Count == -1 ? registros.Length : Count).ToArray();
            RecsOut = leidos.Length;
            return Encoding.UTF8.GetBytes(string.Join("\n", leidos));
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            lock (Proveedores)
            {
                return string.Join(",", Proveedores.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return Registros(ProviderName).Length;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            Registros(ProviderName);
            return string.Join(",", Data);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            Registros(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Registros(ProviderName);
            Console.WriteLine("AS_Execute " + ProviderName + " " + CommandText);
        }
    }
}
