/*
 * Drives the help-desk mobile app end to end through a scripted `Sesion`, with a test server and
 * the static `Settings` store, and checks what the server receives and what the screen shows. Each
 * test first seeds a registered user with `Registrado`, then calls `Iniciar` before any `Hacer`
 * step. `Hacer` and `TocarSiguiente` act on views found by image name or field title, and
 * `Pantalla` is the rendered view tree as text. The checks cover sending requests, listing a
 * user's requests, error logging on the server, and editing the profile.
 */
using System;
using System.IO;
using System.Linq;
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile;
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Helpers;
using TicketsServer;
using Xamarin.Forms;
using Xunit;

namespace Tickets.Tests
{
    public class SolicitudesTests
    {
        /// <summary>A user as Datos1 leaves one: the help-desk user and the settings.</summary>
        static Usuario Registrado(string correo)
        {
            // The id is the server's current user count plus one, so users registered one after
            // another within a test get increasing ids.
            var usuario = new Usuario(Sesion.Servidor.Usuarios.Count + 1, correo, "Leo Díaz", "Leo Díaz", correo);
            Sesion.Servidor.Usuarios.Add(usuario);
            // `Settings` is static, so a second call overwrites every value here, including
            // `CorreoUsuario`, with the later user's data.
            Settings.CorreoUsuario = correo;
            Settings.EstadoRegistro = "RegistroPasoTres";
            Settings.Nombre = "Leo Díaz";
            Settings.Pais = "5101";
            Settings.PaisTexto = "México";
            Settings.Territorio = "6201";
            Settings.TerritorioTexto = "Norte";
            Settings.Ciudad = "7302";
            Settings.CiudadTexto = "Saltillo";
            Settings.Centro = "8403";
            Settings.CentroTexto = "Obra Derramadero";
            Settings.Telefono = "8440001111";
            Settings.Celular = "8442223333";
            Settings.EmailAlternativo = "leo@casa.example";
            Settings.UsrRegistrado = true;
            Settings.TieneInfoGuardada = true;
            return usuario;
        }

        /// <summary>
        /// Each start-screen image must open exactly one modal page, named by the second argument.
        /// </summary>
        [Theory]
        [InlineData("ClickPrevia.png", "Ticket1")]
        [InlineData("solicitudes.png", "Solicitudes1")]
        [InlineData("perfil.png", "Perfil1")]
        [InlineData("home.png", "PreviaHome")]
        public void CadaImagenDelInicioAbreSuPagina(string imagen, string pagina)
        {
            using var sesion = new Sesion();
            Registrado("mia@obra.example");
            sesion.Iniciar().Hacer("tap", imagen);

            Assert.Equal(pagina, sesion.Pagina);
            Assert.Single(sesion.Telefono.App.MainPage.Navigation.ModalStack);
        }

        [Fact]
        public void UnaSolicitudCompletaLlegaConSusAdjuntosYCampos()
        {
            using var sesion = new Sesion();
            var usuario = Registrado("leo+obra@obra.example");
            sesion.Iniciar().Hacer("tap", "ClickPrevia.png");
            Assert.Contains("picker [Tipo de solicitud] Equipo de cómputo | Acceso a sistemas | Telefonía\n", sesion.Pantalla + "\n");

            // Three taps on next with the form still incomplete each raise the required-fields
            // alert: first with nothing filled, then with only the title, then with no
            // description.
            sesion.Hacer("tap", "btnsiguiente.png");
            sesion.Hacer("type", "Problema/Petición", "Sin red en obra").Hacer("tap", "btnsiguiente.png");
            sesion.Hacer("pick", "Tipo de solicitud", "Telefonía").Hacer("tap", "btnsiguiente.png");
            Assert.Equal(3, sesion.Telefono.Alerts.Count(a => a == "Alerta: Favor de introducir los campos requeridos"));

            // The first `BoxView` tap starts the audio capture and `stop.png` ends it. During
            // playback the play icon is hidden, and it comes back once the clip has finished, here
            // within six seconds.
            sesion.Hacer("tap", "BoxView").Hacer("tap", "stop.png");
            sesion.Hacer("tap", "play.png");
            Assert.DoesNotContain("play.png", sesion.Pantalla);
            sesion.Ordenar("wait 6");
            Assert.Contains("play.png", sesion.Pantalla);

            // The second `BoxView` tap adds the photo. Switching on the toggle makes the typed
            // alternate email and phone go into the description.
            sesion.Hacer("tap", "BoxView").Hacer("type", "editor", "No hay línea").Hacer("toggle", "switch")
                .Hacer("type", "Correo alterno", "leo@otro.example").Hacer("type", "Teléfono alterno", "8449998888")
                .Hacer("tap", "btnsiguiente.png");

            var ticket = Sesion.Servidor.Tickets.Single(t => t.Cliente == usuario.Id);
            Assert.Equal(("Sin red en obra", 903), (ticket.Titulo, ticket.Categoria));
            Assert.Contains("leo@otro.example", ticket.Descripcion);
            Assert.Contains("8449998888", ticket.Descripcion);
            // Attachments arrive in a fixed order: the photo file from the media plugin's temp
            // folder first, then the recording, checked only by its RIFF header.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Path.GetTempPath(), "Plugin.Media", "FotoTicket.jpg")), ticket.Adjuntos[0].Contenido);
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(ticket.Adjuntos[1].Contenido, 0, 4));
            Assert.Equal(2, ticket.Adjuntos.Count);
            // The country, territory, city and site codes from `Settings` arrive as custom fields
            // 11 to 14, in that order.
            Assert.Equal("11=5101 12=6201 13=7302 14=8403", string.Join(" ", ticket.Campos.Select(c => c.Key + "=" + c.Value)));
            Assert.Contains($"label ¡LA SOLICITUD #{ticket.Id} SE ENVIÓ CORRECTAMENTE!", sesion.Pantalla);

            // After a successful send, continuing leads to the request list.
            sesion.TocarSiguiente("continuar.png");
            Assert.Equal("Solicitudes1", sesion.Pagina);
        }

        [Fact]
        public void LoBorradoNoSeEnviaYUnRechazoQuedaEnLaBitacora()
        {
            using var sesion = new Sesion();
            var usuario = Registrado("noe@obra.example");
            sesion.Iniciar().Hacer("tap", "ClickPrevia.png");
            sesion.Hacer("pick", "Tipo de solicitud", "Telefonía").Hacer("type", "editor", "Sin tono");
            // Deleting the recorded audio and then the picture must leave nothing to attach.
            sesion.Hacer("tap", "BoxView").Hacer("tap", "stop.png").Hacer("tap", "borraraudio.png");
            sesion.TocarSiguiente("BoxView").Hacer("tap", "borrarimagen.png");

            // The empty title gets no required-fields alert. The server rejects it, the app shows
            // a retry alert, and the server logs the failure under `SendIncident` with the user id
            // before the separator.
            sesion.Hacer("type", "Problema/Petición", "").Hacer("tap", "btnsiguiente.png");
            Assert.Equal("Error: Favor de enviar la solicitud de nuevo.", sesion.Telefono.Alerts.Last());
            Assert.Contains(Sesion.Servidor.Errores, e => e.MethodName == "SendIncident" && e.Message.Contains("empty title") && e.LoggedUser.StartsWith(usuario.Id + " - "));

            sesion.Hacer("type", "Problema/Petición", "Sin tono").Hacer("tap", "btnsiguiente.png");
            var ticket = Sesion.Servidor.Tickets.Single(t => t.Cliente == usuario.Id);
            // Neither deleted attachment is sent. With the toggle off, the description carries the
            // email and phone stored in `Settings`.
            Assert.Empty(ticket.Adjuntos);
            Assert.Contains("<b>Correo:</b>noe@obra.example<br /><b>Telefono:</b>8440001111", ticket.Descripcion);
        }

        [Fact]
        public void SinMesaDeAyudaLaSolicitudQuedaEnLaBitacora()
        {
            using var sesion = new Sesion();
            Registrado("ian@obra.example");
            // The help-desk address is replaced only while the first page opens, so the user
            // lookup made there fails. The `finally` restores it so the send and any later test
            // use the normal server.
            Helper.HelpDeskApiUrl = Sesion.RaizLibre();
            try
            {
                sesion.Iniciar().Hacer("tap", "ClickPrevia.png");
            }
            finally
            {
                Helper.HelpDeskApiUrl = Sesion.Raiz + "helpdesk/";
            }
            sesion.Hacer("type", "Problema/Petición", "Sin red").Hacer("pick", "Tipo de solicitud", "Telefonía").Hacer("type", "editor", "Sin tono")
                .Hacer("tap", "btnsiguiente.png");

            Assert.Equal("Error: Favor de enviar la solicitud de nuevo.", sesion.Telefono.Alerts.Single());
            // No help-desk user was found, so the logged user has an empty id before the
            // separator, followed by the name from `Settings`.
            Assert.Contains(Sesion.Servidor.Errores, e => e.MethodName == "SendIncident" && e.LoggedUser == " - Leo Díaz");
        }

        [Fact]
        public void MisSolicitudesListaLasDelUsuario()
        {
            using var sesion = new Sesion();
            var usuario = Registrado("ada@obra.example");
            var otro = Registrado("ivo@obra.example");
            // The second `Registrado` call left the other user's email in `Settings`, so it is set
            // back to the first user.
            Settings.CorreoUsuario = usuario.Email;
            Sesion.Servidor.Tickets.Add(new Ticket { Id = 901, Titulo = "Impresora", Categoria = 901, Cliente = usuario.Id, Creado = new DateTime(2026, 3, 7) });
            Sesion.Servidor.Tickets.Add(new Ticket { Id = 902, Titulo = "Correo", Categoria = 902, Cliente = otro.Id, Creado = new DateTime(2026, 4, 9), Estado = "Resuelto" });
            sesion.Iniciar().Hacer("tap", "solicitudes.png");

            // Only the user's own ticket is listed. The state shows as Nuevo when none is set, and
            // the date as day/month, so 7 March becomes 07/03.
            Assert.Contains("list\n      901 | Impresora | Nuevo | 07/03\n", sesion.Pantalla + "\n");
            // Opening the list stores the help-desk id found for the email.
            Assert.Equal(usuario.Id.ToString(), Settings.IdInvgate);

            // On refresh the list is driven by the stored id and not by the email, so changing
            // `IdInvgate` shows the other user's ticket.
            Settings.IdInvgate = otro.Id.ToString();
            sesion.Hacer("tap", "solicitudesVerde.png");
            Assert.Contains("list\n      902 | Correo | Resuelto | 09/04\n", sesion.Pantalla + "\n");
        }

        [Fact]
        public void SinUsuarioEnLaMesaDeAyudaMisSolicitudesAvisa()
        {
            using var sesion = new Sesion();
            Registrado("eli@obra.example");
            Settings.CorreoUsuario = "nadie@obra.example";
            sesion.Iniciar().Hacer("tap", "solicitudes.png");

            // An email with no matching help-desk user gives only a connection alert.
            Assert.Equal("Error: Hubo un problema de conexión", sesion.Telefono.Alerts.Single());
        }

        [Fact]
        public void ElPerfilMuestraYGuardaLosDatos()
        {
            using var sesion = new Sesion();
            Registrado("gil@obra.example");
            sesion.Iniciar().Hacer("tap", "perfil.png");
            foreach (var dato in new[] { "[Nombre*] Leo Díaz (disabled)", "[Teléfono*] 8440001111", "[Celular] 8442223333", "leo@casa.example",
                "= México", "= Norte", "= Saltillo", "= Obra Derramadero" })
                Assert.Contains(dato, sesion.Pantalla);

            sesion.Hacer("tap", "btnEditar.png");
            var pais = sesion.Telefono.Views().OfType<Picker>().First(p => p.Title == "País*");
            // Moving the country away and back, on the app's UI loop, reloads the dependent
            // pickers. Running the loop until idle lets that reload finish before the check.
            sesion.Telefono.Loop.Post(_ => { pais.SelectedIndex = 1; pais.SelectedIndex = 0; }, null);
            sesion.Telefono.Loop.RunUntilIdle(TimeSpan.FromSeconds(5));
            // After the reload, the territory picker again shows the stored selection.
            Assert.Contains("picker [Territorio*] Norte | Sur = Norte\n", sesion.Pantalla + "\n");

            sesion.Hacer("type", "Teléfono*", "8440009999").Hacer("pick", "Ciudad*", "Monterrey")
                .Hacer("pick", "Centro de Obra*", "Obra Valle").Hacer("tap", "btnGuardar.png");
            Assert.Equal("PreviaHome", sesion.Pagina);
            // Saving stores both the code and the text of each chosen picker, then returns to the
            // home page.
            Assert.Equal(("8440009999", "7301", "Monterrey", "8402", "Obra Valle"),
                (Settings.Telefono, Settings.Ciudad, Settings.CiudadTexto, Settings.Centro, Settings.CentroTexto));

            // An empty required name blocks the save with a single alert, and `Settings` keeps the
            // old name.
            sesion.Hacer("tap", "perfil.png").Hacer("tap", "btnEditar.png").Hacer("type", "Nombre*", "").Hacer("tap", "btnGuardar.png");
            Assert.Equal("Alerta: Favor de introducir los campos requeridos", sesion.Telefono.Alerts.Single());
            Assert.Equal("Leo Díaz", Settings.Nombre);
        }
    }
}
