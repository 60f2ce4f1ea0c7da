/*
 * Checks the rules the jobs rest on: how inputs are wrapped or refused by shape, how back-end
 * faults reach the caller as COMException text, and what happens after Reiniciar restarts the host
 * on the same port. Each restart drops the session, while providers and their records survive
 * because they are static in AppServerService.
 */
using System;
using System.Runtime.InteropServices;
using AppServer;
using Xunit;

namespace KPePrisarelBD.Tests
{
    /// <summary>The rules the jobs rest on: input shapes, errors and reconnecting.</summary>
    public class RuleTests : BackEnd
    {
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// A Params of any shape, number or array, is expected back as an empty string. A plain
        /// string where an array belongs throws InvalidCastException from AS_DataRequest and
        /// Generic. From GenerarRMT it arrives inside a COMException whose text starts with the
        /// type name and two spaces.
        /// </summary>
        [Fact]
        public void Inputs_are_wrapped_or_refused_by_their_shape()
        {
            Conectar();
            Aplicar("formas", "1;Ana");
            int registros;
            object owner = null;
            object datos;
            object parametros = 5;
            Kp.AS_GetRecords("formas", -1, out registros, 0, "", ref parametros, ref owner);
            Assert.Equal("", parametros);
            parametros = new object[] { "a", 1 };
            Kp.AS_GetRecords("formas", -1, out registros, 0, "", ref parametros, ref owner);
            Assert.Equal("", parametros);
            Assert.Throws<InvalidCastException>(() => Kp.AS_DataRequest("formas", "uno"));
            Assert.Throws<InvalidCastException>(() => Kp.Generic("uno", out datos));
            Assert.StartsWith("System.InvalidCastException  ", Assert.Throws<COMException>(() => Kp.GenerarRMT("uno")).Message);
        }

        /// <summary>
        /// There is no login here, so the back end faults, and only the fault's text is expected as
        /// the message.
        /// </summary>
        [Fact]
        public void A_fault_reaches_the_caller_as_its_text_alone()
        {
            Kp.Set_Appserver("localhost", Puerto);
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => Leer("fallo", -1)).Message);
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => Kp.BuscarFechaServidor()).Message);
        }

        /// <summary>
        /// Rather than throwing, a login over the lost link returns 1, with datos 0 and a non-empty
        /// error.
        /// </summary>
        [Fact]
        public void ProgramLogin_returns_1_and_the_error_text_when_the_link_is_gone()
        {
            Conectar();
            Reiniciar();
            object datos;
            string error;
            Assert.Equal(1, Kp.ProgramLogin(new object[] { "usuario", "clave" }, out datos, out error));
            Assert.Equal(0, datos);
            Assert.NotEmpty(error);
        }

        /// <summary>
        /// Each call after a restart is expected to log in again and succeed, and both records are
        /// there at the end.
        /// </summary>
        [Fact]
        public void Reconnecting_calls_log_in_again_and_retry_after_a_lost_link()
        {
            Conectar();
            Aplicar("reconectar", "1;Ana");
            Reiniciar();
            Assert.Equal("1;Ana", Leer("reconectar", -1));
            Reiniciar();
            Assert.Equal(DBNull.Value, Aplicar("reconectar", "2;Luis"));
            Reiniciar();
            object datos;
            string error;
            Assert.Equal(0, Kp.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal("1;Ana\n2;Luis", Leer("reconectar", -1));
        }

        /// <summary>
        /// The TimeoutException name and the Inactividad text are expected joined with nothing
        /// between them.
        /// </summary>
        [Fact]
        public void Calls_that_do_not_reconnect_report_the_lost_link()
        {
            Conectar();
            Aplicar("perdido", "1;Ana");
            Reiniciar();
            Assert.Equal("System.TimeoutException" + Inactividad, Assert.Throws<COMException>(() => Kp.AS_DataRequest("perdido", DBNull.Value)).Message);
            Assert.StartsWith("System.IO.IOException  ", Assert.Throws<COMException>(() => Kp.BuscarFechaServidor()).Message);
            Conectar();
            Reiniciar();
            object parametros = null;
            object owner = null;
            Assert.Throws<COMException>(() => Kp.AS_Execute("perdido", "REFRESH", ref parametros, ref owner));
        }

        [Fact]
        public void A_refused_replayed_login_throws_its_error_text()
        {
            Conectar();
            Aplicar("rechazo", "1;Ana");
            // A new password set before the restart makes the replayed login fail, and its error
            // text becomes the message.
            AppServerService.Clave = "otra";
            Reiniciar();
            Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => Leer("rechazo", -1)).Message);
        }
    }
}
