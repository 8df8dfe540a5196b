using Xamarin.Forms;
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Helpers;
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Pages;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class App : Application
    {
        public App()
        {
            // Startup routing: a stored Nombre means registration is finished, so the app opens
            // PreviaHome; otherwise the saved step picks the page.
            if (Settings.Nombre != string.Empty)
            {
               
                MainPage = new PreviaHome();
            }

            if (Settings.Nombre == string.Empty)
            {
                // Steps one and two both resume at Registra1; step three resumes at Datos1; any
                // other value starts the tutorial.
                if (Settings.EstadoRegistro == "RegistroPasoUno" || Settings.EstadoRegistro == "RegistroPasoDos")
                {
                    MainPage = new Registra1();
                }
                else if (Settings.EstadoRegistro == "RegistroPasoTres")
                {
                    MainPage = new Datos1();
                }
                else
                {
                    MainPage = new Tutorial1();
                }
            }
            
        }

        protected override void OnStart()
        {
            // Handle when your app starts

        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }

    public static class Helper
    {
        /// <summary>
        /// The service classes pass this through string.Format with no placeholder, so it is used
        /// unchanged and must end with a slash.
        /// </summary>
        public static string RestUrl = "https://tickets.example/Administration/TicketsApi/";
        public static string UtilitiesApiUrl = "https://utilities.example/Utilities/api/";
        /// <summary>
        /// The help-desk API's root, read by the pages that call it; it also ends with a slash.
        /// </summary>
        public static string HelpDeskApiUrl = "https://invgate.example/api/v1/";
        public static string ModuleKey = "MELRAVEX.WELLEVIO.Administration.Tickets.Mobile";
    }
}
