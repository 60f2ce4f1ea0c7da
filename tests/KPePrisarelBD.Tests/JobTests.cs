using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KPePrisarelBD.Tests
{
    public class JobTests : BackEnd
    {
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
    }
}
