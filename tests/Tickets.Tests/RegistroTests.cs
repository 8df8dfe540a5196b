using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile;
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Helpers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Tickets.Tests
{
    public class RegistroTests
    {
        /// <summary>
        /// Finds the last mail the server recorded for this address and parses the first standalone
        /// four-digit number in its body. For a body reading "tu código es 4821" it returns 4821.
        /// It throws if there is no such mail or no such number.
        /// </summary>
        static int UltimoCodigo(string correo) => int.Parse(Regex.Match(Sesion.Servidor.Enviados.Last(m => m.AddressesTO == correo).Body, @"\b\d{4}\b").Value);

        [Fact]
        public void ElTutorialLlevaAlRegistro()
        {
            // Iniciar returns the session itself, so the session can be declared and started in
            // one statement.
            using var sesion = new Sesion().Iniciar();

            sesion.Hacer("tap", "logo.png");
            Assert.Equal("Bienvenida1", sesion.Pagina);

            sesion.Hacer("tap", "BtnRegistrate.png");
            Assert.Equal("Registra1", sesion.Pagina);
            // Tapping the register button saves RegistroPasoUno, so a restart reopens the email
            // step, as InicioTests checks.
            Assert.Equal("RegistroPasoUno", Settings.EstadoRegistro);
        }

        [Fact]
        public void UnCorreoDelDominioRecibeSuCodigo()
        {
            using var sesion = new Sesion();
            Settings.EstadoRegistro = "RegistroPasoUno";
            sesion.Iniciar();

            // Next with the email still empty shows the prompt and does not leave the step.
            sesion.TocarSiguiente("BtnSig.png");
            Assert.Contains("label Ingresa tu correo electrónico.", sesion.Pantalla);

            // An address whose domain is not among the seed domains is refused, and the saved step
            // stays RegistroPasoUno.
            sesion.Hacer("type", "Ingresa tu correo", "rosa@otra.example").TocarSiguiente("BtnSig.png");
            Assert.Contains("label Correo o Dominio no válido.", sesion.Pantalla);
            Assert.Equal("RegistroPasoUno", Settings.EstadoRegistro);

            // Renaming the first seed template's key makes the template route answer 404, which
            // the page shows as a connection problem. The finally block restores Helper.ModuleKey
            // because the seed data is shared with all other tests.
            var plantilla = Sesion.Servidor.Semilla["templates"][0];
            plantilla["key"] = "ninguna";
            try
            {
                sesion.Hacer("type", "Ingresa tu correo", "rosa@obra.example").TocarSiguiente("BtnSig.png");
            }
            finally
            {
                plantilla["key"] = Helper.ModuleKey;
            }
            Assert.Contains("label Hubo un problema de conexión", sesion.Pantalla);
            Assert.Equal("RegistroPasoUno", Settings.EstadoRegistro);

            // With the template restored, the same address now passes. The code in the mail must
            // equal the one the server stored, and both the step and the address are saved.
            sesion.TocarSiguiente("BtnSig.png");
            var codigo = UltimoCodigo("rosa@obra.example");
            Assert.Equal(Sesion.Servidor.Codigos["rosa@obra.example"], codigo);
            Assert.Equal("RegistroPasoDos", Settings.EstadoRegistro);
            Assert.Equal("rosa@obra.example", Settings.CorreoUsuario);

            sesion.TocarSiguiente("validamos.png");
            Assert.Contains("entry [Ingresa tu código]", sesion.Pantalla);

            // Resending must send exactly one more mail, and its code must be the one the server
            // now holds.
            var enviados = Sesion.Servidor.Enviados.Count;
            sesion.TocarSiguiente("reenviar tu código");
            Assert.Equal(enviados + 1, Sesion.Servidor.Enviados.Count);
            Assert.Equal(Sesion.Servidor.Codigos["rosa@obra.example"], UltimoCodigo("rosa@obra.example"));

            // Going back shows the email entry filled with the address and removes the code entry.
            // The appended newline makes the match end right after the address.
            sesion.TocarSiguiente("atras.png");
            Assert.Contains("entry [Ingresa tu correo] rosa@obra.example\n", sesion.Pantalla + "\n");
            Assert.DoesNotContain("Ingresa tu código", sesion.Pantalla);
        }

        [Fact]
        public void SoloElCodigoEnviadoAbreLosDatos()
        {
            using var sesion = new Sesion();
            Settings.EstadoRegistro = "RegistroPasoDos";
            Settings.CorreoUsuario = "teo@obra.example";
            // The expected code is put on the server directly, so this test skips the mail step.
            Sesion.Servidor.Codigos["teo@obra.example"] = 4321;
            sesion.Iniciar();

            // A code containing a letter is refused on the page itself.
            sesion.Hacer("type", "Ingresa tu código", "43a1").TocarSiguiente("BtnSig.png");
            Assert.Contains("label Código inválido", sesion.Pantalla);
            // A well-formed but wrong code keeps the app on Registra1.
            sesion.Hacer("type", "Ingresa tu código", "1234").TocarSiguiente("BtnSig.png");
            Assert.Equal("Registra1", sesion.Pagina);

            // Only the stored 4321 moves on to Datos1 and saves step three.
            sesion.Hacer("type", "Ingresa tu código", "4321").TocarSiguiente("BtnSig.png");
            Assert.Equal("Datos1", sesion.Pagina);
            Assert.Equal("RegistroPasoTres", Settings.EstadoRegistro);
        }

        /// <summary>
        /// Runs once for a new user and once for an address the help desk already has, whose
        /// address contains a plus sign. Both cases must end with exactly one user record for that
        /// address.
        /// </summary>
        [Theory]
        [InlineData("ines@obra.example", false)]
        [InlineData("iker+obra@obra.example", true)]
        public void LosDatosCompletosRegistranAlUsuario(string correo, bool yaExiste)
        {
            using var sesion = new Sesion();
            Settings.EstadoRegistro = "RegistroPasoTres";
            Settings.CorreoUsuario = correo;
            if (yaExiste)
                Sesion.Servidor.Usuarios.Add(new TicketsServer.Usuario(Sesion.Servidor.Usuarios.Count + 1, correo, "Inés Ruiz", "Inés Ruiz", correo));
            sesion.Iniciar();

            // Each pick reloads the child picker from the server. Switching from Colombia to
            // México must therefore replace the territory list, not add to it.
            Assert.Contains("picker [País*] México | Colombia", sesion.Pantalla);
            sesion.Hacer("pick", "País*", "Colombia");
            Assert.Contains("picker [Territorio*] Andina\n", sesion.Pantalla + "\n");
            sesion.Hacer("pick", "País*", "México");
            Assert.Contains("picker [Territorio*] Norte | Sur\n", sesion.Pantalla + "\n");
            sesion.Hacer("pick", "Territorio*", "Sur");
            Assert.Contains("picker [Ciudad*] Mérida\n", sesion.Pantalla + "\n");
            sesion.Hacer("pick", "Ciudad*", "Mérida").Hacer("pick", "Centro de Obra*", "Obra Progreso");

            // Next with required fields empty raises exactly one alert, and the page stays open
            // for them to be filled.
            sesion.Hacer("tap", "BtnSig.png");
            Assert.Equal("Alerta: Favor de introducir los campos requeridos", sesion.Telefono.Alerts.Single());

            // Celular carries no asterisk and is the only optional field filled here.
            sesion.Hacer("type", "Nombre*", "Inés Ruiz").Hacer("type", "Teléfono*", "8110001111")
                .Hacer("type", "Celular", "8112223333").Hacer("type", "E-mail alternativo*", "ines@casa.example")
                .Hacer("tap", "BtnSig.png");

            Assert.Equal("PreviaHome", sesion.Pagina);
            Assert.Single(Sesion.Servidor.Usuarios, u => u.Email == correo && u.Name == "Inés Ruiz");
            // Each catalogue pick is saved twice, once as the code the server returned and once as
            // its display text.
            Assert.Equal(new[] { "Inés Ruiz", "5101", "México", "6202", "Sur", "7303", "Mérida", "8404", "Obra Progreso", "8110001111", "8112223333", "ines@casa.example" },
                new[] { Settings.Nombre, Settings.Pais, Settings.PaisTexto, Settings.Territorio, Settings.TerritorioTexto, Settings.Ciudad, Settings.CiudadTexto,
                    Settings.Centro, Settings.CentroTexto, Settings.Telefono, Settings.Celular, Settings.EmailAlternativo });
            Assert.True(Settings.UsrRegistrado && Settings.TieneInfoGuardada);
        }

        [Fact]
        public void UnFalloDeLaMesaDeAyudaNoRegistraNiDaDeAltaAlUsuario()
        {
            var altas = 0;
            // Sets up a help desk that answers 401 with a JSON error to every request and counts
            // POSTs. It runs at an address from Sesion.RaizLibre, which ServiciosTests also uses
            // as one where no server listens.
            var raiz = Sesion.RaizLibre();
            var constructor = WebApplication.CreateBuilder();
            constructor.Logging.ClearProviders();
            var mesa = constructor.Build();
            mesa.Urls.Add(raiz);
            mesa.Run(c =>
            {
                altas += c.Request.Method == "POST" ? 1 : 0;
                c.Response.StatusCode = 401;
                return c.Response.WriteAsync("{\"error\":\"Unauthorized\"}");
            });
            // Waits for StartAsync so the failing help desk is listening before the session
            // starts.
            Task.Run(() => mesa.StartAsync()).Wait();

            using var sesion = new Sesion();
            Settings.EstadoRegistro = "RegistroPasoTres";
            Settings.CorreoUsuario = "olga@obra.example";
            // The URL is put back right after Iniciar, yet the test expects the failing help desk
            // to be called on Next. It therefore relies on the page taking the help-desk address
            // while the app starts.
            Helper.HelpDeskApiUrl = raiz;
            try
            {
                sesion.Iniciar();
            }
            finally
            {
                Helper.HelpDeskApiUrl = Sesion.Raiz + "helpdesk/";
            }
            sesion.Hacer("pick", "País*", "México").Hacer("pick", "Territorio*", "Sur").Hacer("pick", "Ciudad*", "Mérida")
                .Hacer("pick", "Centro de Obra*", "Obra Progreso").Hacer("type", "Nombre*", "Olga Paz").Hacer("type", "Teléfono*", "8110001111")
                .Hacer("type", "E-mail alternativo*", "olga@casa.example").Hacer("tap", "BtnSig.png");

            Assert.Equal("Error: Hubo un problema de conexión", sesion.Telefono.Alerts.Single());
            // No POST may reach the help desk, the page stays Datos1 and Nombre stays empty. A
            // failed user lookup must stop registration before anything is created.
            Assert.Equal(("Datos1", 0, ""), (sesion.Pagina, altas, Settings.Nombre));
            Task.Run(() => mesa.StopAsync()).Wait();
        }
    }
}
