// Plays the desktop COM caller that loads KPePrisarelBD, since there is no COM here: it creates
// KPePrisarel, uses it only through IKPePrisarel and IAppServer, and prints what each call gives back.
// Usage: mono Caller.exe HOST PORT USER PASSWORD COMPANY PROVIDER RECORD...
using System;
using System.Linq;
using System.Text;
using KPePrisarelBD;
using Midas;

namespace Caller
{
    /// <summary>
    /// Arguments by position are 0 host, 1 port, 2 user, 3 password, 4 company, 5 provider, and 6
    /// onward records. AS_RowRequest reads args[6], so at least one record must be given or Main
    /// throws IndexOutOfRangeException.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // One object serves both interfaces, so the login and company set through kp also hold
            // for the AS_ calls made through app.
            KPePrisarel objeto = new KPePrisarel();
            IKPePrisarel kp = objeto;
            IAppServer app = objeto;
            string usuario = args[2];
            string proveedor = args[5];
            object datos;
            string error;
            object owner = null;
            // This goes in as DBNull.Value and is printed after AS_GetRecords; the tests expect it
            // to come back as an empty string.
            object parametros = DBNull.Value;
            int errores;
            int registros;

            kp.Set_Appserver(args[0], args[1]);
            int rep = kp.ProgramLogin(new object[] { usuario, args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + rep + " " + Texto(datos) + " " + error);
            // 1 is a refused login, and stopping here keeps later calls from failing with the back
            // end's "Sesión no iniciada".
            if (rep == 1)
            {
                objeto.Dispose();
                return 1;
            }
            kp.AsignaEmpresa(new object[] { args[4] });
            Console.WriteLine("AsignaEmpresa: " + args[4]);
            Console.WriteLine("BuscarFechaServidor: " + kp.BuscarFechaServidor());
            kp.ActualizarSalidas("PRG001");
            Console.WriteLine("ActualizarSalidas: PRG001");
            kp.BuscarPathProgramaArreglo(new object[] { "PRG001", "PRG002" }, "/auto", "A", usuario, out datos);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(datos));
            Console.WriteLine("GenerarRMT: " + kp.GenerarRMT(new object[] { "RMT", args[4] }));
            // With company C, datos comes back as {C, consulta} and rep as 1, the count of items
            // sent.
            rep = kp.Generic(new object[] { "consulta" }, out datos);
            Console.WriteLine("Generic: " + rep + " " + Texto(datos));
            rep = kp.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error);
            Console.WriteLine("EjecutarSQL: " + rep + " " + Texto(datos) + " " + error);

            // Each record argument becomes one line, and the back end splits on CR and LF and
            // drops empty lines. So the arguments 1;Ana and 2;Luis store two records.
            byte[] delta = Encoding.UTF8.GetBytes(string.Join("\n", args.Skip(6)));
            object res = app.AS_ApplyUpdates(proveedor, delta, -1, out errores, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + Texto(res) + " ErrorCount " + errores);
            Console.WriteLine("AS_GetProviderNames: " + Texto(app.AS_GetProviderNames()));
            // Count -1 asks for every record of the provider.
            res = app.AS_GetRecords(proveedor, -1, out registros, 0, "", ref parametros, ref owner);
            Console.WriteLine("AS_GetRecords: " + registros + " records, Params '" + parametros + "'\n" + Texto(res));
            Console.WriteLine("AS_GetParams: " + Texto(app.AS_GetParams(proveedor, ref owner)));
            Console.WriteLine("AS_DataRequest: " + Texto(app.AS_DataRequest(proveedor, new object[] { "uno", "dos" })));
            Console.WriteLine("AS_RowRequest: " + Texto(app.AS_RowRequest(proveedor, args[6], 0, ref owner)));
            parametros = null;
            app.AS_Execute(proveedor, "REFRESH", ref parametros, ref owner);
            Console.WriteLine("AS_Execute: " + proveedor + " REFRESH");
            objeto.Dispose();
            return 0;
        }

        // A data packet is shown as its text, an array as its items.
        private static string Texto(object valor)
        {
            // Convert.ToString gives an empty string for null and DBNull, so a null or DBNull
            // result prints as nothing.
            if (valor is byte[])
            {
                return Encoding.UTF8.GetString((byte[])valor);
            }
            if (valor is object[])
            {
                return "{" + string.Join(", ", (object[])valor) + "}";
            }
            return Convert.ToString(valor);
        }
    }
}
