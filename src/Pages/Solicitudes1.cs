/*
 * Shows the signed-in user's help-desk requests as a four-column list, with a header menu, a hint
 * label and a "new request" image. The constructor builds the whole layout, wires taps to modal
 * page pushes and starts GetSolicitudes. GetSolicitudes covers the page with a translucent shade
 * and spinner. It then gets the user's numeric id, either from settings or through GetIdInvgate,
 * which looks the user up by email and caches the id in settings. Finally it loads incidents from
 * the incident service and binds them as Solicitud rows, and any exception there ends in one
 * connection alert.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net;
using Newtonsoft.Json;

using System.Net.Http;

using System.Text;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Pages
{
    public class Solicitudes1 : ContentPage
    {
        /// <summary>
        /// Resolved once through Xamarin.Forms DependencyService in the constructor. GetSolicitudes
        /// calls it, so a platform implementation has to be registered.
        /// </summary>
        private readonly IIncidentService incidentService;

        public Solicitudes1()
        {
            // Must be assigned before GetSolicitudes runs at the end of the constructor, because
            // that method uses it.
            incidentService = DependencyService.Get<IIncidentService>();

            listado = new List<Solicitud>();

            // Transparent button placed at cell (1,1) over the logo row; its Clicked handler below
            // pops the current modal page.
            inicio = new Button()
            {
                BackgroundColor = Color.Transparent,
            };

            address = string.Empty;
            // GetIdInvgate appends "user.by?email=..." straight onto this value, so any separator
            // the API path needs has to be part of the base.
            raizSwAppTickets = Helper.HelpDeskApiUrl;

            correoUsuario = string.Empty;
            idInvgate = string.Empty;

            tabla = new ListView();

            // A 70% opaque white cover. It is added after the content and spans every column and
            // row, so it draws on top and hides the list while data loads.
            shade = new BoxView
            {
                BackgroundColor = Color.FromRgba(255, 255, 255, 0.7)
            };
            // Added to the grid after the shade, so the spinner is drawn above the cover.
            indicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = true,
                Color = Color.Green
            };

            client = new HttpClient();
            // Buffered responses larger than 256,000 bytes fail. For clientInvgate that failure
            // surfaces inside GetSolicitudes' try and ends in the connection alert.
            client.MaxResponseContentBufferSize = 256000;

            clientInvgate = new HttpClient();
            clientInvgate.MaxResponseContentBufferSize = 256000;

            // Builds a Basic credential from "user:password" as UTF-8 and then Base64. For
            // example, "a:b" gives bytes 61 3A 62, which encode to "YTpi".
            var authStr = string.Format("{0}:{1}", Helpers.Settings.UserWsInvgate, Helpers.Settings.PwdWsInvgate);
            var bytes = Encoding.UTF8.GetBytes(authStr);
            var base64Auth = Convert.ToBase64String(bytes);
            
            // Set once as a default header, so every GetAsync on clientInvgate carries the
            // credential without adding it per request.
            clientInvgate.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64Auth);
            
            // Replaces the empty value set above. GetIdInvgate sends this email in its lookup
            // query.
            correoUsuario = Helpers.Settings.CorreoUsuario;

            Image imatras = new Image
            {
                Source = "atras.png",
                Scale = 0.5,
                HorizontalOptions = LayoutOptions.Start
            };

            Image ilogo = new Image
            {
                Source = "logoazul.png",
            };

            Image ipanel = new Image
            {
                Source = "MisSolicitudesblanco.png"
            };

            Label ltextosinsolicitudes = new Label
            {
                Text = "Da un click sobre el asunto para ver más información."
            };

            Button botonnuevasolicitud = new Button()
            {
                BackgroundColor = Color.Transparent,
            };

            Image iimagennuevo = new Image
            {
                Source = "nueva.png"
            };

            // The 2:3:2:2 star columns match the per-row grid in GetSolicitudes' template, so the
            // headers line up with the cell values below them.
            Grid gridlabels = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(2,GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(3,GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2,GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2,GridUnitType.Star) }
                    },
                RowDefinitions =
                    {
                        new RowDefinition()
                    }
            };

            Label id = new Label
            {
                Text = "ID",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 12
            };

            Label titulo = new Label
            {
                Text = "PROBLEMA/PETICIÓN",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 12
            };

            Label estado = new Label
            {
                Text = "ESTADO",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 12
            };

            Label fecha = new Label
            {
                Text = "DD/MM",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 12
            };

            gridlabels.Children.Add(id, 0, 0);
            gridlabels.Children.Add(titulo, 1, 0);
            gridlabels.Children.Add(estado, 2, 0);
            gridlabels.Children.Add(fecha, 3, 0);
            gridlabels.BackgroundColor = Color.FromHex("#7fc41b");

            // Ten fixed-height rows and five star columns in a 1:4:6:4:1 ratio. Content goes in
            // columns 1 to 3 through ColumnSpan 3, and the outer columns act as side margins. For
            // example, the list sits in row 6 with a height of 210.
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(210) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(260) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            grid.Children.Add(inicio, 1, 1);
            grid.Children.Add(ilogo, 2, 1);
            grid.Children.Add(ltextosinsolicitudes, 1, 4);
            grid.Children.Add(gridlabels, 1, 5);
            grid.Children.Add(tabla, 1, 6);
            grid.Children.Add(botonnuevasolicitud, 1, 8);
            // The image shares cell (1,8) with the transparent button and is added after it, so
            // the image lies on top and takes the tap through its recognizer.
            grid.Children.Add(iimagennuevo, 1, 8);

            ltextosinsolicitudes.IsVisible = false;

            grid.Children.Add(shade, 0, 0);
            Grid.SetColumnSpan(shade, 5);
            Grid.SetRowSpan(shade, 11);

            grid.Children.Add(indicator, 2, 6);

            Grid.SetColumnSpan(ltextosinsolicitudes, 3);
            Grid.SetColumnSpan(gridlabels, 3);
            Grid.SetColumnSpan(tabla, 3);
            Grid.SetColumnSpan(iimagennuevo, 3);
            Grid.SetColumnSpan(botonnuevasolicitud, 3);

            Image ihome = new Image
            {
                Source = "home.png",
                HorizontalOptions = LayoutOptions.Start
            };

            Image ipedidos = new Image
            {
                Source = "solicitudesVerde.png",
                HorizontalOptions = LayoutOptions.Start
            };

            Image iperfil = new Image
            {
                Source = "perfil.png",
                HorizontalOptions = LayoutOptions.End
            };

            // Two fixed 30-unit edge columns frame three star columns. Home, requests and profile
            // icons go in columns 1, 2 and 3.
            Grid gmenu = new Grid
            {
                BackgroundColor = Color.FromHex("#343434"),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(75, GridUnitType.Absolute) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) },
                },
            };

            gmenu.Children.Add(ipedidos, 2, 0);
            gmenu.Children.Add(iperfil, 3, 0);
            gmenu.Children.Add(ihome, 1, 0);

            StackLayout layout = new StackLayout();
            layout.Children.Add(gmenu);
            layout.Children.Add(grid);
            this.Content = layout;

            TapGestureRecognizer tgrpedido = new TapGestureRecognizer();
            // Pushes a new Solicitudes1 whose constructor reloads the list. Each tap stacks
            // another modal page rather than refreshing this one.
            tgrpedido.Tapped += (s, e) => {

                Navigation.PushModalAsync(new Solicitudes1());
            };
            ipedidos.GestureRecognizers.Add(tgrpedido);

            TapGestureRecognizer tgrperfil = new TapGestureRecognizer();
            tgrperfil.Tapped += (s, e) => {

                Navigation.PushModalAsync(new Perfil1());
            };
            iperfil.GestureRecognizers.Add(tgrperfil);


            TapGestureRecognizer tgrinicio = new TapGestureRecognizer();
            tgrinicio.Tapped += (s, e) => {

                Navigation.PushModalAsync(new PreviaHome());
            };
            ihome.GestureRecognizers.Add(tgrinicio);


            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) => {

                Navigation.PushModalAsync(new Ticket1());
            };
            iimagennuevo.GestureRecognizers.Add(tgr);

            // Pops only the top modal page, returning to whatever page pushed this one.
            inicio.Clicked += (sender, e) => Navigation.PopModalAsync();

            // Not awaited, because a constructor cannot await. The async void method runs until
            // its first await, then the constructor returns and the page appears with the shade
            // showing.
            GetSolicitudes();
        }

        private void OnSolicitudesTapped(object s, EventArgs e)
        {
            Navigation.PushModalAsync(new Solicitudes1());
        }

        private void OnPerfilTapped(object s, EventArgs e)
        {
            Navigation.PushModalAsync(new Perfil1());
        }

        private void OnInicioTapped(object s, EventArgs e)
        {
            Navigation.PushModalAsync(new PreviaHome());
        }

        private void OnNuevaSolicitudTapped(object s, EventArgs e)
        {
            Navigation.PushModalAsync(new Ticket1());
        }

        /// <summary>
        /// Immutable row model for the list. The template binds "ID", "ASUNTO", "STATUS" and
        /// "FECHA" by string name, so renaming these properties breaks the bindings without a
        /// compile error. TIPO receives the category but no label binds it.
        /// </summary>
        class Solicitud
        {
            public Solicitud(string sid, string stipo, string sasunto, string sstatus, string sfecha)
            { 
                ID = sid;
                TIPO = stipo;
                ASUNTO = sasunto;
                STATUS = sstatus;
                FECHA = sfecha;
            }

            public string ID { private set; get; }
            public string TIPO { private set; get; }
            public string ASUNTO { private set; get; }
            public string STATUS { private set; get; }
            public string FECHA { private set; get; }
        }

        List<Solicitud> listado;
        Button inicio;

        HttpClient client;
        /// <summary>
        /// Shared with GetIdInvgate, which overwrites it on each lookup.
        /// </summary>
        HttpResponseMessage response;

        string address;
        string json;

        string raizSwAppTickets;

        string correoUsuario;

        HttpClient clientInvgate;

        /// <summary>
        /// Holds the user id as text. GetSolicitudes turns it into a number with int.Parse, so a
        /// non-numeric value throws FormatException and lands in the catch.
        /// </summary>
        string idInvgate;

        ListView tabla;
        BoxView shade;
        ActivityIndicator indicator;

        public async void GetSolicitudes()
        {
            try
            {

                // Shown before the first await, so the cover stays up through both the id lookup
                // and the incident load.
                shade.IsVisible = true;
                indicator.IsRunning = true;

                // GetIdInvgate fills both this field and the setting, so after one successful
                // lookup later loads take the else branch and skip the network call.
                if (Helpers.Settings.IdInvgate == string.Empty)
                {
                    await GetIdInvgate();
                }
                else 
                {
                    idInvgate = Helpers.Settings.IdInvgate;
                }

                var incidents = await incidentService.SelectIncidents(int.Parse(idInvgate));

                // A fresh local list is built on every call and becomes the ItemsSource, replacing
                // any previous rows.
                List<Solicitud> listado = new List<Solicitud>();

                foreach (var incidente in incidents)
                {
                    // Incident fields are mapped in constructor order: id as text, category,
                    // title, status and preformatted date.
                    listado.Add(new Solicitud(incidente.Id.ToString(), incidente.Category, incidente.Title, incidente.Status, incidente.DateStr));
                }

                tabla.ItemsSource = listado;

                // The factory runs once per displayed cell. It builds four labels bound by
                // property name inside a grid with the same 2:3:2:2 columns as the header row.
                DataTemplate ddt = new DataTemplate(() =>
                {

                    Label lid = new Label();
                    lid.SetBinding(Label.TextProperty, "ID");
                    lid.HorizontalOptions = LayoutOptions.Center;
                    lid.FontSize = 12;
                    Label lasunto = new Label();
                    lasunto.SetBinding(Label.TextProperty, "ASUNTO");
                    lasunto.FontSize = 12;
                    Label lestado = new Label();
                    lestado.SetBinding(Label.TextProperty, "STATUS");
                    lestado.HorizontalOptions = LayoutOptions.Center;
                    lestado.FontSize = 12;
                    Label lfecha = new Label();
                    lfecha.SetBinding(Label.TextProperty, "FECHA");
                    lfecha.HorizontalOptions = LayoutOptions.Center;
                    lfecha.FontSize = 12;

                    Grid glabels = new Grid
                    {
                        ColumnDefinitions =
                        {
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                           },
                        RowDefinitions =
                    {
                        new RowDefinition()
                    }
                    };

                    glabels.Children.Add(lid, 0, 0);
                    glabels.Children.Add(lasunto, 1, 0);
                    glabels.Children.Add(lestado, 2, 0);
                    glabels.Children.Add(lfecha, 3, 0);

                    ViewCell vcSolicitud = new ViewCell
                    {
                        View = new StackLayout
                        {
                            Children =
                {
                    glabels
                }
                        }
                    };

                    return vcSolicitud;

                });
                tabla.ItemTemplate = ddt;

                // The cover is hidden on this success path and again in the catch, so it does not
                // stay on screen after a failure.
                shade.IsVisible = false;
                indicator.IsRunning = false;
            }
            catch (Exception)
            {

                shade.IsVisible = false;
                indicator.IsRunning = false;

                // Every exception in the try ends here with the same message: network errors,
                // oversized responses, parse failures and null results.
                await DisplayAlert("Error", "Hubo un problema de conexión", "OK");
            }
        }

        /// <summary>
        /// Sends a GET with the user's email, parses the body into UserInvgate, and stores its id
        /// both in the field and in persistent settings. The status code is not checked, so any
        /// body is parsed. A body that yields null makes the id access throw, and the exception
        /// reaches GetSolicitudes' catch.
        /// </summary>
        private async System.Threading.Tasks.Task GetIdInvgate()
        {
            // The email is escaped, so characters such as '+' or '&' in it keep their meaning.
            address = raizSwAppTickets + "user.by?email=" + Uri.EscapeDataString(correoUsuario);

            response = await clientInvgate.GetAsync(address);

            json = response.Content.ReadAsStringAsync().Result;

            UserInvgate _userInvgate = JsonConvert.DeserializeObject<UserInvgate>(json);

            idInvgate = _userInvgate.id;

            // Persisting the id lets later visits to this page skip the lookup, because
            // GetSolicitudes checks this setting first.
            Helpers.Settings.IdInvgate = _userInvgate.id;
        }

        private void OnAtrasClicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    }
}
