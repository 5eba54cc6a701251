using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KSoVulneBD;
using KSoVulneServer;
using Xunit;

namespace KSoVulneBD.Tests
{
    public class KSoVulneTests : IDisposable
    {
        private int puerto;
        private Servidor host;
        /// <summary>
        /// xUnit builds a new instance per test, so each test has its own host, port and client.
        /// </summary>
        private KSoVulne servidor = new KSoVulne();

        public KSoVulneTests()
        {
            // Port 0 lets the system pick a free loopback port; the listener is stopped so the
            // host can bind it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = Servidor.Abrir(puerto, new[] { "ana:secreto" });
            servidor.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            // Abort drops any open sessions without waiting for them to close.
            host.Abort();
        }

        private void Entrar()
        {
            object dataOut;
            string error;
            Assert.Equal(0, servidor.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
        }

        private void Reabrir(params string[] usuarios)
        {
            // Closing the host cuts the client's session, as a server restart would; usuarios are
            // the logins the new host accepts.
            host.Close();
            host = Servidor.Abrir(puerto, usuarios);
        }

        [Fact]
        public void ProgramLogin_AceptaOMuestraElRechazoDelServidor()
        {
            object dataOut;
            string error;
            Assert.Equal(1, servidor.ProgramLogin(new object[] { "ana", "mala" }, out dataOut, out error));
            Assert.Equal("El usuario o la contraseña no son válidos", error);

            Assert.Equal(0, servidor.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void LecturaDeProveedores_LlegaAlServidor()
        {
            Entrar();
            int recsOut;
            object parametros = DBNull.Value;
            object owner = "o";
            // A null CommandText and DBNull Params reach the server as empty, giving "Clientes||";
            // Params comes back as "" and RecsOut echoes Count.
            Assert.Equal("Clientes||", servidor.AS_GetRecords("Clientes", 7, out recsOut, 0, null, ref parametros, ref owner));
            Assert.Equal(7, recsOut);
            Assert.Equal("", parametros);

            parametros = new object[] { "a", 1 };
            Assert.Equal("Clientes|sql|a|1", servidor.AS_GetRecords("Clientes", 1, out recsOut, 0, "sql", ref parametros, ref owner));
            Assert.Equal("", parametros);
            Assert.Equal("Pedidos", servidor.AS_GetParams("Pedidos", ref owner));
            Assert.Equal("Clientes,Pedidos", servidor.AS_GetProviderNames());
            Assert.Equal("Clientes|", servidor.AS_DataRequest("Clientes", DBNull.Value));
            Assert.Equal("Clientes|x|2", servidor.AS_DataRequest("Clientes", new object[] { "x", 2 }));
            Assert.Equal(new byte[] { 4, 5 }, servidor.AS_RowRequest("Pedidos", new byte[] { 4, 5 }, 1, ref owner));
        }

        [Fact]
        public void EscrituraDeProveedores_LlegaAlServidor()
        {
            Entrar();
            int errores;
            object owner = null;
            // The stub returns null, which arrives as DBNull.Value; OwnerData comes back holding
            // Delta.
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("Clientes", new byte[] { 1, 2 }, -1, out errores, ref owner));
            Assert.Equal(0, errores);
            Assert.Equal(new byte[] { 1, 2 }, owner);

            object parametros = "p";
            servidor.AS_Execute("Pedidos", "delete", ref parametros, ref owner);
            Assert.Equal("Pedidos|delete", owner);
        }

        [Fact]
        public void LlamadasKactus_LleganAlServidor()
        {
            Entrar();
            object dataOut;
            string error;
            // A DBNull pDataIN reaches the server as an array with one empty string.
            Assert.Equal(0, servidor.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            Assert.Equal(0, servidor.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, (object[])dataOut);
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            servidor.BuscarPathProgramaArreglo(new object[] { "NOMINA" }, "p", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "NOMINA", "p|A|ana" }, (object[])dataOut);
            Assert.Equal(3, servidor.GenerarRMT(new object[] { "a", "b", "c" }));

            // The stub host runs in this process and writes these calls to the console; finally
            // restores it even if a call throws.
            TextWriter consola = Console.Out;
            StringWriter salida = new StringWriter();
            Console.SetOut(salida);
            try
            {
                servidor.ActualizarSalidas("NOMINA");
                servidor.AsignaEmpresa(new object[] { "EMP01" });
            }
            finally
            {
                Console.SetOut(consola);
            }
            Assert.Contains("ActualizarSalidas: NOMINA", salida.ToString());
            Assert.Contains("AsignaEmpresa: EMP01", salida.ToString());
        }

        [Fact]
        public void ConexionCaida_EntraDeNuevoYRepite()
        {
            Entrar();
            Reabrir("ana:secreto");
            int recsOut;
            object parametros = "p";
            object owner = null;
            // The new host has no session for this client and the stub refuses calls without a
            // login, so this passing means the client signed in again and repeated the read.
            Assert.Equal("Clientes||p", servidor.AS_GetRecords("Clientes", 1, out recsOut, 0, "", ref parametros, ref owner));

            Reabrir("luis:clave");
            // With ana no longer accepted, the repeated login fails and its message surfaces as a
            // COMException.
            COMException ex = Assert.Throws<COMException>(() => servidor.AS_GetRecords("Clientes", 1, out recsOut, 0, "", ref parametros, ref owner));
            Assert.Contains("El usuario o la contraseña no son válidos", ex.Message);

            // Mono reports this dropped connection as a time-out, after which the server may already
            // have run a statement or applied an update: those are not sent again.
            Reabrir("ana:secreto");
            object dataOut;
            string error;
            ex = Assert.Throws<COMException>(() => servidor.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);

            servidor.Set_Appserver("localhost", puerto.ToString());
            Entrar();
            Reabrir("ana:secreto");
            int errores;
            ex = Assert.Throws<COMException>(() => servidor.AS_ApplyUpdates("Clientes", new byte[] { 1 }, -1, out errores, ref owner));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            // No login here: the server's fault reaches the caller as a COMException carrying its
            // message.
            COMException ex = Assert.Throws<COMException>(() => servidor.GenerarRMT(new object[] { "a" }));
            Assert.Contains("No ha iniciado sesión en el servidor", ex.Message);
        }

        [Fact]
        public void Dispose_CierraLaSesion()
        {
            Entrar();
            servidor.Dispose();
            // After Dispose no call goes through, despite the login made before.
            Assert.Throws<COMException>(() => servidor.BuscarFechaServidor());
        }
    }
}
