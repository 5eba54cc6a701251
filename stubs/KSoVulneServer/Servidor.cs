// Stand-in for the Kactus application server, a sign-in and business server that can't be had here:
// hosts IKSoVulneWCF on net.tcp on this machine. Arguments: the port, then the accepted users as user:password.
using System;
using System.ServiceModel;
using System.Threading;

namespace KSoVulneServer
{
    public class Servidor : ServiceHost
    {
        public string[] Usuarios;

        private Servidor(string[] usuarios) : base(typeof(Servicio))
        {
            Usuarios = usuarios;
        }

        public static Servidor Abrir(int puerto, string[] usuarios)
        {
            Servidor host = new Servidor(usuarios);
            host.AddServiceEndpoint(typeof(KSoVulneBD.ServiceReference.IKSoVulneWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/IKSoVulneWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            string[] usuarios = new string[args.Length - 1];
            Array.Copy(args, 1, usuarios, 0, usuarios.Length);
            Abrir(int.Parse(args[0]), usuarios);
            Console.WriteLine("KSoVulneServer escuchando en el puerto " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
