using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile;
using TicketsServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tickets.Tests
{
    /// <summary>
    /// The app on the Phone stand-in, with settings of its own: a test's touches go through the
    /// Phone's commands, on the lines of its screen.
    /// </summary>
    public sealed class Sesion : IDisposable
    {
        public static readonly string Ajustes = Path.Combine(Path.GetTempPath(), $"Tickets.Tests.{Environment.ProcessId}.settings.json");
        public static string Raiz;
        static readonly Lazy<Almacen> servidor = new Lazy<Almacen>(() =>
        {
            var datos = new Almacen();
            Task.Run(() => TicketsServer.Servidor.Crear(new Uri(Raiz).Port, datos).StartAsync()).Wait();
            return datos;
        });

        /// <summary>The TicketsServer stand-in, started once for all tests, and what it holds.</summary>
        public static Almacen Servidor => servidor.Value;

        [ModuleInitializer]
        internal static void Preparar()
        {
            Environment.SetEnvironmentVariable("PLUGIN_SETTINGS_FILE", Ajustes);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => File.Delete(Ajustes);
            Raiz = RaizLibre();
            Helper.RestUrl = Raiz + "tickets/";
            Helper.UtilitiesApiUrl = Raiz + "utilities/";
            Helper.HelpDeskApiUrl = Raiz + "helpdesk/";
        }

        /// <summary>A root on a port of this machine where nothing listens.</summary>
        public static string RaizLibre()
        {
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            var raiz = $"http://127.0.0.1:{((IPEndPoint)libre.LocalEndpoint).Port}/";
            libre.Stop();
            return raiz;
        }

        public readonly StringWriter Salida = new StringWriter();
        public readonly Phone.Phone Telefono;

        public Sesion()
        {
            _ = Servidor;
            File.Delete(Ajustes);
            Telefono = new Phone.Phone(Salida);
        }

        public Sesion Iniciar()
        {
            Telefono.Start();
            return this;
        }

        public string Pagina => Telefono.Top.GetType().Name;

        public string Pantalla => Telefono.Screen();

        /// <summary>The number of the first line of the screen that holds the text.</summary>
        public int Linea(string texto)
        {
            var pantalla = Pantalla;
            var linea = pantalla.Split('\n').Skip(1).FirstOrDefault(l => l.Contains(texto));
            Assert.True(linea != null, $"'{texto}' not on the screen:\n{pantalla}");
            return int.Parse(linea.Trim().Split(' ')[0]);
        }

        public Sesion Hacer(string orden, string texto, string valor = null) => Ordenar($"{orden} {Linea(texto)} {valor}");

        /// <summary>Taps the view on the line after the one with the text (the button over an image).</summary>
        public Sesion TocarSiguiente(string texto) => Ordenar($"tap {Linea(texto) + 1}");

        public Sesion Ordenar(string orden)
        {
            Telefono.Execute(orden);
            Assert.Empty(Telefono.Crashes);
            return this;
        }

        public void Dispose()
        {
            Telefono.Dispose();
            SynchronizationContext.SetSynchronizationContext(null);
        }
    }
}
