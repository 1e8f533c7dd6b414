namespace KactusBridge.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs the stand-in server with mono on a free port of 127.0.0.1, keeps what it prints, and
    /// ends it on Dispose.
    /// </summary>
    public sealed class Servidor : IDisposable
    {
        readonly StringBuilder salida = new StringBuilder();
        Process proceso;

        public Servidor()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Iniciar();
        }

        public int Puerto { get; }

        /// <summary>
        /// Starts the server and returns once it listens.
        /// </summary>
        public void Iniciar()
        {
            string exe = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/AppServer/bin/AppServer.exe");
            proceso = Process.Start(new ProcessStartInfo("mono", exe + " " + Puerto) { RedirectStandardOutput = true });
            StreamReader lector = proceso.StandardOutput;
            lector.ReadLine();
            Task.Run(() =>
            {
                string linea;
                while ((linea = lector.ReadLine()) != null)
                    lock (salida)
                        salida.AppendLine(linea);
            });
        }

        public void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        /// <summary>
        /// Waits up to five seconds for the server to print texto.
        /// </summary>
        public bool Imprimio(string texto)
        {
            return SpinWait.SpinUntil(() => { lock (salida) return salida.ToString().Contains(texto); }, 5000);
        }

        /// <summary>
        /// A proxy connected as the COM client does it, logged in as usuario.
        /// </summary>
        public AppServerProxy Conectar(string usuario)
        {
            AppServerProxy proxy = new AppServerProxy();
            proxy.Set_Appserver("127.0.0.1:" + Puerto, "KBpMzrceWCF");
            object datos;
            string error;
            proxy.ProgramLogin(new object[] { usuario }, out datos, out error);
            return proxy;
        }

        public void Dispose()
        {
            Detener();
        }
    }
}
