using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using AppServer;
using KPePrisarelBD;
using Xunit;

// The stand-in's user and password, its console and its records are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KPePrisarelBD.Tests
{
    /// <summary>
    /// Hosts the stand-in back end on a free loopback port for one test, with a KPePrisarel that
    /// has not connected yet. Restarting the host is how a test loses the link.
    /// </summary>
    public abstract class BackEnd : IDisposable
    {
        protected readonly KPePrisarel Kp = new KPePrisarel();
        protected readonly string Puerto;
        private ServiceHost host;

        protected BackEnd()
        {
            AppServerService.Usuario = "usuario";
            AppServerService.Clave = "clave";
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            host = AppServerService.Abrir(int.Parse(Puerto));
        }

        /// <summary>Connects and logs in as the stand-in's user.</summary>
        protected void Conectar()
        {
            Kp.Set_Appserver("localhost", Puerto);
            object datos;
            string error;
            Assert.Equal(0, Kp.ProgramLogin(new object[] { "usuario", "clave" }, out datos, out error));
        }

        /// <summary>Applies the records to the provider as one UTF-8 data packet.</summary>
        protected object Aplicar(string proveedor, params string[] registros)
        {
            int errores;
            object owner = null;
            object res = Kp.AS_ApplyUpdates(proveedor, Encoding.UTF8.GetBytes(string.Join("\n", registros)), -1, out errores, ref owner);
            Assert.Equal(0, errores);
            return res;
        }

        /// <summary>Reads the provider's first records back as the data packet's text.</summary>
        protected string Leer(string proveedor, int cuantos)
        {
            int registros;
            object parametros = DBNull.Value;
            object owner = null;
            return Encoding.UTF8.GetString((byte[])Kp.AS_GetRecords(proveedor, cuantos, out registros, 0, "", ref parametros, ref owner));
        }

        protected void Reiniciar()
        {
            host.Close();
            host = AppServerService.Abrir(int.Parse(Puerto));
        }

        public void Dispose()
        {
            host.Abort();
        }
    }
}
