/*
 * Runs one test per job of KPePrisarel against the AppServerService host that BackEnd opens,
 * logging in through Conectar first except where the login itself is tested. Records stay in a
 * static dictionary for the whole process, so each test writes to its own provider name. Jobs
 * whose only trace is a line the back end prints are checked through Consola, which works because
 * the host runs in this process and tests run one at a time.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace KPePrisarelBD.Tests
{
    /// <summary>One test a job, each through KPePrisarel as the COM caller uses it.</summary>
    public class JobTests : BackEnd
    {
        /// <summary>
        /// Only Set_Appserver is called, so the wrong password is the first call. The refusal gives
        /// 1 and the error text, and the same object can then log in and get the user back.
        /// </summary>
        [Fact]
        public void ProgramLogin_accepts_the_user_and_refuses_a_wrong_password()
        {
            Kp.Set_Appserver("localhost", Puerto);
            object datos;
            string error;
            Assert.Equal(1, Kp.ProgramLogin(new object[] { "usuario", "mala" }, out datos, out error));
            Assert.Equal("Usuario o clave no válidos", error);
            Assert.Equal(0, Kp.ProgramLogin(new object[] { "usuario", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "usuario" }, datos);
            Assert.Equal("", error);
        }

        /// <summary>
        /// The back end returns null from AS_ApplyUpdates, but the test expects the caller to
        /// receive DBNull.Value.
        /// </summary>
        [Fact]
        public void AS_ApplyUpdates_adds_the_records_and_returns_DBNull()
        {
            Conectar();
            Assert.Equal(DBNull.Value, Aplicar("aplicar", "1;Ana", "2;Luis"));
            Assert.Equal("1;Ana\n2;Luis", Leer("aplicar", -1));
        }

        /// <summary>
        /// A Count of 1 over two records yields only the first record and RecsOut 1, and a null
        /// CommandText is accepted.
        /// </summary>
        [Fact]
        public void AS_GetRecords_returns_the_first_records_and_empties_Params()
        {
            Conectar();
            Aplicar("leer", "1;Ana", "2;Luis");
            int registros;
            object parametros = DBNull.Value;
            object owner = null;
            object paquete = Kp.AS_GetRecords("leer", 1, out registros, 0, null, ref parametros, ref owner);
            Assert.Equal("1;Ana", Encoding.UTF8.GetString((byte[])paquete));
            Assert.Equal(1, registros);
            Assert.Equal("", parametros);
        }

        /// <summary>
        /// Contains is used rather than Equal, since providers written by other tests are still
        /// listed. AS_GetParams gives the record count, 2 here.
        /// </summary>
        [Fact]
        public void AS_GetProviderNames_and_AS_GetParams_describe_the_providers()
        {
            Conectar();
            Aplicar("nombres", "1;Ana", "2;Luis");
            object owner = null;
            Assert.Contains("nombres", ((string)Kp.AS_GetProviderNames()).Split(','));
            Assert.Equal(2, Kp.AS_GetParams("nombres", ref owner));
        }

        /// <summary>
        /// A DBNull Data is expected to come back as an empty string, the same text that an array
        /// holding one empty string joins to.
        /// </summary>
        [Fact]
        public void AS_DataRequest_and_AS_RowRequest_reach_the_provider()
        {
            Conectar();
            Aplicar("pedidos", "1;Ana");
            object owner = null;
            Assert.Equal("uno,dos", Kp.AS_DataRequest("pedidos", new object[] { "uno", "dos" }));
            Assert.Equal("", Kp.AS_DataRequest("pedidos", DBNull.Value));
            Assert.Equal("1;Ana", Kp.AS_RowRequest("pedidos", "1;Ana", 0, ref owner));
        }

        [Fact]
        public void AS_Execute_runs_the_command_on_the_provider()
        {
            Conectar();
            Aplicar("ejecutar", "1;Ana");
            object parametros = null;
            object owner = null;
            Assert.Equal("AS_Execute ejecutar REFRESH", Consola(() => Kp.AS_Execute("ejecutar", "REFRESH", ref parametros, ref owner)));
        }

        [Fact]
        public void Generic_sends_the_data_to_the_session_of_the_company()
        {
            Conectar();
            Kp.AsignaEmpresa(new object[] { "EMP01" });
            object datos;
            Assert.Equal(2, Kp.Generic(new object[] { "a", "b" }, out datos));
            Assert.Equal(new object[] { "EMP01", "a", "b" }, datos);
        }

        /// <summary>
        /// DBNull as input counts as one item, so Generic returns 1 and prepends only the latest
        /// company, giving {EMP02, ""}.
        /// </summary>
        [Fact]
        public void AsignaEmpresa_replaces_the_company_of_the_session()
        {
            Conectar();
            Kp.AsignaEmpresa(new object[] { "EMP01" });
            Kp.AsignaEmpresa(new object[] { "EMP02" });
            object datos;
            Assert.Equal(1, Kp.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "EMP02", "" }, datos);
        }

        /// <summary>
        /// Both ends read the same machine clock, so a minute either way is enough slack.
        /// </summary>
        [Fact]
        public void BuscarFechaServidor_returns_the_server_clock()
        {
            Conectar();
            Assert.InRange(Kp.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_reaches_the_server()
        {
            Conectar();
            Assert.Equal("ActualizarSalidas PRG001", Consola(() => Kp.ActualizarSalidas("PRG001")));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_returns_a_path_for_each_program()
        {
            Conectar();
            object rutas;
            Kp.BuscarPathProgramaArreglo(new object[] { "PRG001", "PRG002" }, "/auto", "A", "usuario", out rutas);
            Assert.Equal(new object[] { "PRG001.exe /auto", "PRG002.exe /auto" }, rutas);
        }

        /// <summary>
        /// The back end returns how many items it got, three here.
        /// </summary>
        [Fact]
        public void GenerarRMT_returns_the_server_result()
        {
            Conectar();
            Assert.Equal(3, Kp.GenerarRMT(new object[] { "RMT", "EMP01", "2026" }));
        }

        /// <summary>
        /// An empty statement is reported through return code 1, an empty array and the error text,
        /// not as an exception.
        /// </summary>
        [Fact]
        public void EjecutarSQL_returns_code_data_and_error_text_without_a_fault()
        {
            Conectar();
            object datos;
            string error;
            Assert.Equal(0, Kp.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 1" }, datos);
            Assert.Equal("", error);
            Assert.Equal(1, Kp.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Empty((object[])datos);
            Assert.Equal("Sentencia vacía", error);
        }

        /// <summary>
        /// After Dispose, the next call is expected to throw COMException.
        /// </summary>
        [Fact]
        public void Dispose_closes_the_channel()
        {
            Conectar();
            Kp.Dispose();
            Assert.Throws<COMException>(() => Kp.BuscarFechaServidor());
        }

        /// <summary>
        /// Swaps Console.Out for the call and restores it in finally, even when the call throws.
        /// Trim drops the newline that WriteLine adds.
        /// </summary>
        private static string Consola(Action llamada)
        {
            TextWriter antes = Console.Out;
            StringWriter escrito = new StringWriter();
            Console.SetOut(escrito);
            try
            {
                llamada();
            }
            finally
            {
                Console.SetOut(antes);
            }
            return escrito.ToString().Trim();
        }
    }
}
