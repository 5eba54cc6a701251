// Does the Delphi host's part: creates KSoVulne, logs in and calls each member once.
// Arguments: host, port, user, password.
using System;
using KSoVulneBD;

namespace Example
{
    public class Program
    {
        /// <summary>
        /// Renders a result for the console: object arrays recursively as "{ a, b }", byte arrays
        /// as dash-separated hex pairs, null as "null", anything else by ToString; new object[] {
        /// "p1", 2 } gives "{ p1, 2 }".
        /// </summary>
        private static string Texto(object valor)
        {
            if (valor is object[])
            {
                return "{ " + string.Join(", ", Array.ConvertAll((object[])valor, Texto)) + " }";
            }
            if (valor is byte[])
            {
                return BitConverter.ToString((byte[])valor);
            }
            return valor == null ? "null" : valor.ToString();
        }

        public static void Main(string[] args)
        {
            KSoVulne servidor = new KSoVulne();
            servidor.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            // args[2] and args[3] are read here as user and password, so fewer than four arguments
            // throw IndexOutOfRangeException; a nonzero result ends Main before any other member
            // is called.
            int ret = servidor.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + ret + " " + Texto(dataOut) + " '" + error + "'");
            if (ret != 0)
            {
                return;
            }

            int cuenta;
            // owner and param are passed by ref to several calls below, so each call receives
            // whatever the previous one left in them.
            object owner = "dueño";
            object param = new object[] { "p1", 2 };
            // The concatenation is evaluated left to right, so cuenta is read only after
            // AS_GetRecords has set it; the same holds for cuenta and owner on the next line.
            Console.WriteLine("AS_GetRecords: " + Texto(servidor.AS_GetRecords("Clientes", 10, out cuenta, 0, "select * from clientes", ref param, ref owner)) + " RecsOut " + cuenta);
            Console.WriteLine("AS_ApplyUpdates: " + Texto(servidor.AS_ApplyUpdates("Clientes", new byte[] { 1, 2, 3 }, 0, out cuenta, ref owner)) + " ErrorCount " + cuenta + " OwnerData " + Texto(owner));
            Console.WriteLine("AS_DataRequest: " + Texto(servidor.AS_DataRequest("Clientes", new object[] { "dato" })));
            Console.WriteLine("AS_GetParams: " + Texto(servidor.AS_GetParams("Pedidos", ref owner)));
            Console.WriteLine("AS_RowRequest: " + Texto(servidor.AS_RowRequest("Pedidos", new byte[] { 4, 5 }, 1, ref owner)));
            servidor.AS_Execute("Pedidos", "delete from pedidos", ref param, ref owner);
            Console.WriteLine("AS_Execute: OwnerData " + Texto(owner));
            Console.WriteLine("AS_GetProviderNames: " + Texto(servidor.AS_GetProviderNames()));

            // dataOut still holds the login result until Generic's out argument overwrites it,
            // which happens before Texto reads it because of the same left-to-right order.
            Console.WriteLine("Generic: " + servidor.Generic(new object[] { "G", 1 }, out dataOut) + " " + Texto(dataOut));
            Console.WriteLine("EjecutarSQL: " + servidor.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error) + " " + Texto(dataOut) + " '" + error + "'");
            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            // The user name from args[2] is passed again as the fourth argument.
            servidor.BuscarPathProgramaArreglo(new object[] { "NOMINA" }, "params", "A", args[2], out dataOut);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(dataOut));
            Console.WriteLine("GenerarRMT: " + servidor.GenerarRMT(new object[] { "rmt", 1, 2 }));
            servidor.ActualizarSalidas("NOMINA");
            Console.WriteLine("ActualizarSalidas: hecho");
            servidor.AsignaEmpresa(new object[] { "EMP01" });
            Console.WriteLine("AsignaEmpresa: hecho");
            servidor.Dispose();
        }
    }
}
