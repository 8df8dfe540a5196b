/*
 * Starts the app at each saved registration step, then checks which page opens and one thing its
 * screen shows.
 */
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Helpers;
using Xunit;

namespace Tickets.Tests
{
    public class InicioTests
    {
        [Theory]
        [InlineData("", "", "Tutorial1", "logo.png")]
        [InlineData("RegistroPasoUno", "", "Registra1", "entry [Ingresa tu correo] \n")]
        [InlineData("RegistroPasoDos", "", "Registra1", "entry [Ingresa tu código]")]
        [InlineData("RegistroPasoTres", "", "Datos1", "picker [País*]")]
        [InlineData("RegistroPasoTres", "Ana", "PreviaHome", "ClickPrevia.png")]
        public void AbreLaPaginaDelPasoGuardado(string estado, string nombre, string pagina, string muestra)
        {
            using var sesion = new Sesion();
            Settings.EstadoRegistro = estado;
            Settings.Nombre = nombre;
            Settings.CorreoUsuario = "ana@obra.example";

            sesion.Iniciar();

            Assert.Equal(pagina, sesion.Pagina);
            // The newline appended to Pantalla lets a sample that ends in a newline match the last
            // screen line too, such as an entry with no text.
            Assert.Contains(muestra, sesion.Pantalla + "\n");
            if (estado == "RegistroPasoDos")
                Assert.Contains("entry [Ingresa tu correo] ana@obra.example (disabled)", sesion.Pantalla);
        }
    }
}
