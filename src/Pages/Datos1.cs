/*
 * Collects a user's registration details on one page: name, a chained choice of country,
 * territory, city and work center, phone, mobile and alternate e-mail. The constructor sets up two
 * authenticated HTTP clients, builds the layout, starts loading countries and wires the picker
 * handlers. Each picker change clears the next level's catalog and items, then loads that level
 * through an injected service, using the key found by searching the catalog for the chosen name.
 * Tapping the next-step image validates the form, then looks up the help-desk user by the
 * registration e-mail and creates that user if the lookup returns no id. Only after both steps
 * succeed does the page copy the choices into Settings and open PreviaHome. One shade and one
 * activity indicator are shared by every loader and by the check.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Text;
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Helpers;
using System.Linq;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Pages
{
    public partial class Datos1 : ContentPage
    {
        /// <summary>
        /// Resolved through DependencyService in the constructor; each select call returns items
        /// with a Hash and a Name that fill the cascading pickers.
        /// </summary>
        ICountryService countryService;
        ITerritoryService territoryService;
        ICityService cityService;
        ICenterService centerService;
        /// <summary>
        /// Carries Basic credentials built from Settings.UserWs and Settings.PwdWs.
        /// </summary>
        HttpClient client;
        /// <summary>
        /// Used by existeUsuarioInvgate for both the lookup by e-mail and the user creation, with
        /// its own Basic credentials.
        /// </summary>
        HttpClient clientInvgate;
        /// <summary>
        /// Scratch fields shared with address and response and overwritten by each help-desk
        /// request.
        /// </summary>
        string json;
        /// <summary>
        /// Written by the tap handler from formValido and set to false by the check when it fails,
        /// so the handler reads it again after awaiting the check.
        /// </summary>
        bool validForm = false;
        string selectedPais;
        string selectedTerritorio;
        string selectedCiudad;
        string selectedCentro;
        /// <summary>
        /// Key of the chosen catalog entry, not its display name. GetCiudades and GetCentros reuse
        /// paisHash and territorioHash left by earlier handlers, so the pickers are meant to be
        /// chosen from the top down.
        /// </summary>
        string paisHash;
        string territorioHash;
        string centroHash;
        string ciudadHash;
        /// <summary>
        /// Scratch values overwritten by every picker handler and by GuardarDatos; they carry no
        /// state between calls.
        /// </summary>
        int selectedIndex;
        Picker picker;
        HttpResponseMessage response;
        string address = string.Empty;
        string respuesta = string.Empty;
        /// <summary>
        /// Loaded from Settings.CorreoUsuario and sent as both username and email to the help-desk
        /// service.
        /// </summary>
        string correoRegistro = string.Empty;
        string correoUsuario = string.Empty;
        string codigoVerificador = string.Empty;
        /// <summary>
        /// Request paths such as "user.by?email=" are appended directly, so this base must end with
        /// its own separator.
        /// </summary>
        string raizSwAppTickets = Helper.HelpDeskApiUrl;
        /// <summary>
        /// Map the Hash, as a string, to the display name. Pickers show only names, so the key is
        /// recovered by searching the values. A repeated Hash makes Add throw, which the loader's
        /// catch turns into the connection alert.
        /// </summary>
        Dictionary<string, string> catPaises = new Dictionary<string, string>();
        Dictionary<string, string> catTerritorios = new Dictionary<string, string>();
        Dictionary<string, string> catCiudades = new Dictionary<string, string>();
        Dictionary<string, string> catCentros = new Dictionary<string, string>();

        // Controles UI
        Entry nombre = new Entry { FontSize = 15, Placeholder = "Nombre*", PlaceholderColor = Color.Black, TextColor = Color.Black, VerticalOptions = LayoutOptions.End };
        Entry telefono = new Entry { FontSize = 15, Placeholder = "Teléfono*", PlaceholderColor = Color.Black, TextColor = Color.Black, VerticalOptions = LayoutOptions.End, Keyboard = Keyboard.Telephone };
        Entry celular = new Entry { FontSize = 15, Placeholder = "Celular", PlaceholderColor = Color.Black, TextColor = Color.Black, VerticalOptions = LayoutOptions.End,Keyboard = Keyboard.Telephone };
        Entry email = new Entry { FontSize = 15, Placeholder = "E-mail alternativo*", PlaceholderColor = Color.Black, TextColor = Color.Black, VerticalOptions = LayoutOptions.End,Keyboard = Keyboard.Email };
        Button btn = new Button { BackgroundColor = Color.Transparent };
        /// <summary>
        /// Pickers hold only names; their keys live in the matching cat dictionary at the same
        /// level.
        /// </summary>
        Picker territorio = new Picker { Title = "Territorio*", TitleColor = Color.Black, TextColor = Color.Black, FontSize = 15 };
        Picker pais = new Picker { Title = "País*", TitleColor = Color.Black, TextColor = Color.Black, FontSize = 15 };
        Picker ciudad = new Picker { Title = "Ciudad*", TitleColor = Color.Black, TextColor = Color.Black, FontSize = 15 };
        Picker centro = new Picker { Title = "Centro de Obra*", TitleColor = Color.Black, TextColor = Color.Black, FontSize = 15 };

        Image dot1 = new Image { Source = "dot1.png", Opacity = 0, Scale = 0.4 };
        Image dot2 = new Image { Source = "dot2.png", Opacity = 0, Scale = 0.4 };
        Image dot3 = new Image { Source = "dot3.png", Opacity = 0, Scale = 0.4 };

        /// <summary>
        /// Semi-transparent white overlay spanning the whole grid. While visible it sits above the
        /// form and takes its touches.
        /// </summary>
        BoxView shade = new BoxView { BackgroundColor = Color.FromRgba(255, 255, 255, 0.7) };
        ActivityIndicator indicator = new ActivityIndicator
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            IsVisible = true,
            Color = Color.Green
        };
        /// <summary>
        /// The order here matters: the services and clients must exist before GetPaises runs, and
        /// the handlers are attached only after the country load has started.
        /// </summary>
        public Datos1()
        {
            // buscar servicios de paises, territorios y ciudades en android y w10 el inyectado
            countryService = DependencyService.Get<ICountryService>();
            territoryService = DependencyService.Get<ITerritoryService>();
            cityService = DependencyService.Get<ICityService>();
            centerService = DependencyService.Get<ICenterService>();

            // Crear client servicios NetcoreWS
            var settingsUserWs = Settings.UserWs;
            var settingsPwdWs = Settings.PwdWs;
            correoRegistro = Settings.CorreoUsuario;
            // Records the registration stage as soon as the page is built, before any data is
            // saved.
            Settings.EstadoRegistro = "RegistroPasoTres";
            client = new HttpClient();
            // A response body larger than 256000 bytes makes the request throw instead of being
            // read.
            client.MaxResponseContentBufferSize = 256000;
            var authValue = string.Format("{0}:{1}", settingsUserWs, settingsPwdWs);
            // The header value is "user:password" in UTF-8, Base64-encoded; for example "a:b"
            // becomes "YTpi".
            var encodedValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(authValue));
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", encodedValue);
            // Crear client servicios Invgate
            clientInvgate = new HttpClient();
            clientInvgate.MaxResponseContentBufferSize = 256000;
            var authValueInvgate = string.Format("{0}:{1}", Settings.UserWsInvgate, Settings.PwdWsInvgate); // usuario y passw para gestion de usuarios vía api de Invgate
            var encodedValueInvgate = Convert.ToBase64String(Encoding.UTF8.GetBytes(authValueInvgate));
            clientInvgate.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", encodedValueInvgate);

            // A BoxView starts visible, so this toggle hides the shade until a loader shows it.
            shade.IsVisible = !shade.IsVisible;

            Image lapiz = new Image
            {
                Source = "lapiznegro.png",
                Scale = 0.6
            };
            Image imgbtn = new Image
            {
                Source = "BtnSig.png"
            };
            Label asteriscos = new Label
            {
                Text = "*Campos obligatorios",
                TextColor = Color.FromHex("#727272"),
                VerticalOptions = LayoutOptions.End,
                FontSize = 10
            };
            Label titulo = new Label
            {
                Text = "POR FAVOR COMPLETA TUS DATOS",
                TextColor = Color.FromHex("#727272"),
                VerticalOptions = LayoutOptions.End
            };

            // The page is visible when this runs, so the check mark starts hidden; the tap handler
            // toggles it.
            Image ok = new Image
            {
                Source = "ok.png",
                Opacity = 0,
                IsVisible = !this.IsVisible
            };

            // Has 14 rows, indices 0 to 13, and six star columns in the ratio 1:1:1:3:2:1. Each
            // form field sits at column 1 and spans four columns.
            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(10) }, //logo y header
                    new RowDefinition { Height = new GridLength(30) },
                    new RowDefinition { Height = new GridLength(20) },
                    new RowDefinition { Height = new GridLength(40) }, //nombre
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = new GridLength(20) },
                    new RowDefinition { Height = new GridLength(30) },
                    new RowDefinition { Height = new GridLength(20) }, //boton
                },
                ColumnDefinitions = 
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Children.Add takes the column first and then the row, so the pencil sits at column
            // 1, row 1.
            grid.Children.Add(lapiz, 1, 1);
            grid.Children.Add(titulo, 2, 1);
            Grid.SetColumnSpan(titulo, 3);
            grid.Children.Add(asteriscos, 1, 2);
            Grid.SetColumnSpan(asteriscos, 4);
            grid.Children.Add(nombre, 1, 3); Grid.SetColumnSpan(nombre, 4);
            grid.Children.Add(pais, 1, 4); Grid.SetColumnSpan(pais, 4);
            grid.Children.Add(territorio, 1, 5); Grid.SetColumnSpan(territorio, 4);
            grid.Children.Add(ciudad, 1, 6); Grid.SetColumnSpan(ciudad, 4);
            grid.Children.Add(centro, 1, 7); Grid.SetColumnSpan(centro, 4);
            grid.Children.Add(telefono, 1, 8); Grid.SetColumnSpan(telefono, 4);
            grid.Children.Add(celular, 1, 9); Grid.SetColumnSpan(celular, 4);
            grid.Children.Add(email, 1, 10); Grid.SetColumnSpan(email, 4);
            // The button and the image share a cell; the tap recognizer is on the image, which is
            // added later and so is drawn on top.
            grid.Children.Add(btn, 3, 13);
            grid.Children.Add(imgbtn, 3, 13);
            // The shade is added after the fields so it draws over them. The indicator and the
            // check mark are added after it, so they stay visible above it at column 3, row 7.
            grid.Children.Add(shade, 0, 0); Grid.SetColumnSpan(shade, 6); Grid.SetRowSpan(shade, 15);
            grid.Children.Add(indicator, 3, 7);
            grid.Children.Add(ok, 3, 7);

            ScrollView sv = new ScrollView
            {
                Content = grid
            };

            Image logo = new Image
            {
                Source = "logoazul.png",
                HorizontalOptions = LayoutOptions.End
            };

            // Three 15-unit rows with fixed 30-unit side margins; the logo goes in the middle row,
            // right-aligned in the second star column.
            Grid header = new Grid
            {
                BackgroundColor = Color.FromHex("#343434"),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(15) },
                    new RowDefinition { Height = new GridLength(15) },
                    new RowDefinition { Height = new GridLength(15) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(30) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(30) }
                }
            };
            header.Children.Add(logo, 2, 1);

            // Stacks the fixed header above the scrolling form.
            StackLayout sl = new StackLayout
            {
                BackgroundColor = Color.FromHex("#ffffff"),
                Children =
                {
                    header, sv
                }
            };
            Content = sl;

            TapGestureRecognizer tapSiguiente = new TapGestureRecognizer();
            // The help-desk check must succeed before anything is saved. A failed check leaves
            // Settings untouched and keeps the user on this page.
            tapSiguiente.Tapped += async (s, e) =>
            {
                validForm = formValido();

                if (validForm)
                {
                    // Awaited so that validForm already holds the outcome of the lookup or
                    // creation when it is read next.
                    await verificaUsuarioInvgate();

                    // validForm is read again because verificaUsuarioInvgate sets it to false when
                    // the check fails or the account cannot be created.
                    if (validForm)
                    {
                        // The check left the shade hidden, so this toggle shows it again, together
                        // with the check mark, while the data is saved.
                        ok.IsVisible = !ok.IsVisible; shade.IsVisible = !shade.IsVisible;
                        // Runs synchronously, so the settings are written before the fade starts
                        // and before the next page opens.
                        GuardarDatos();
                        // Each fade is awaited; the page is pushed only after both finish, then
                        // the mark and the shade are reset to hidden.
                        await ok.FadeTo(1, 250);
                        await ok.FadeTo(1, 250);
                        ok.Opacity = 0; 
                        ok.IsVisible = !ok.IsVisible; 
                        shade.IsVisible = !shade.IsVisible;
                        // Opens PreviaHome as a modal page on top of this one.
                        await Navigation.PushModalAsync(new PreviaHome());
                    }
                }
                else
                {
                    if (!validForm)
                    {
                        await DisplayAlert("Alerta", "Favor de introducir los campos requeridos", "OK");
                    }
                }
            };
            // The recognizer is attached to the image rather than to the button, because the image
            // covers the button.
            imgbtn.GestureRecognizers.Add(tapSiguiente);


            // Traer catálogo de paises
            GetPaises();

            // Escuchar los cambios en picker y buscar sus correspondientes con el WS
            pais.SelectedIndexChanged += OnPaisIndexChanged;
            territorio.SelectedIndexChanged += OnTerritorioIndexChanged;
            ciudad.SelectedIndexChanged += OnCiudadIndexChanged;
            
        }

        /// <summary>
        /// The shade and indicator stay on while the help-desk lookup runs, so the form cannot be
        /// changed during the check. A failed check shows the connection message and keeps the
        /// form on this page.
        /// </summary>
        public async Task verificaUsuarioInvgate()
        {
            shade.IsVisible = true; // Activar opacidad y logo al validar registro en invgate
            indicator.IsRunning = true;
            try
            {
                await existeUsuarioInvgate();
            }
            catch (Exception)
            {
                // Any exception from the lookup, the status check, the creation or the JSON
                // parsing ends here, and clearing validForm blocks navigation.
                validForm = false;
                await DisplayAlert("Error", "Hubo un problema de conexión", "OK");
            }
            shade.IsVisible = false;// Desactivar opacidad y logo al validar registro en invgate
            indicator.IsRunning = false;
        }

        /// <summary>
        /// An id of null in the lookup reply means the user does not exist, and a multipart POST
        /// creates that user. Both name and lastname are sent as nombre.Text.
        /// </summary>
        async Task existeUsuarioInvgate()
        {
            address = raizSwAppTickets + "user.by?email=" + Uri.EscapeDataString(correoRegistro);
            response = await clientInvgate.GetAsync(address);
            // An error status is a failed check, not a missing user.
            response.EnsureSuccessStatusCode();
            // GetAsync has already buffered the body by this point, so reading Result returns
            // without waiting on the network.
            json = response.Content.ReadAsStringAsync().Result;
            var userInvgateVerificacion = JsonConvert.DeserializeObject<UserInvgate>(json);
            // If the reply is the JSON literal null, the object itself is null, and reading id
            // throws into the caller's catch.
            if (userInvgateVerificacion.id == null)
            {
                var form = new MultipartFormDataContent();
                var stringContentuserActivo = new StringContent(correoRegistro);
                var stringContentName = new StringContent(nombre.Text);
                var stringContentLastName = new StringContent(nombre.Text);
                var stringContentEmail = new StringContent(correoRegistro);
                form.Add(stringContentuserActivo, "username");
                form.Add(stringContentName, "name");
                form.Add(stringContentLastName, "lastname");
                form.Add(stringContentEmail, "email");

                address = raizSwAppTickets + "user";
                // The outcome is judged only by whether the returned id is set; the status code of
                // this POST is not checked.
                response = await clientInvgate.PostAsync(address, form);
                json = response.Content.ReadAsStringAsync().Result;
                var userInvgateCreado = JsonConvert.DeserializeObject<UserInvgate>(json);
                if (userInvgateCreado.id == null)
                {
                    // Clearing validForm after the alert stops the tap handler from saving and
                    // navigating.
                    await DisplayAlert("Alerta", "Favor de intentar de nuevo", "OK");
                    validForm = false;
                }
            }
        }

        /// <summary>
        /// Clears the territory catalog and items before loading, so territories from an earlier
        /// country are never mixed in.
        /// </summary>
        void OnPaisIndexChanged(object sender, EventArgs args)
        {
            catTerritorios.Clear();
            territorio.Items.Clear();
            picker = (Picker)sender;
            selectedIndex = picker.SelectedIndex;
            // An index of -1 means nothing is selected, for example after the items were cleared;
            // the next level then stays empty.
            if (selectedIndex == -1)
            {
                return;
            }
            else
            {
                selectedPais = picker.Items[selectedIndex];
                // Reverse search by name: with catPaises {"7":"Chile"}, choosing "Chile" gives
                // paisHash "7". An unmatched name gives a null key.
                paisHash = catPaises.FirstOrDefault(x => x.Value == selectedPais).Key;
                // Async void; the handler returns before the territories arrive.
                GetTerritorios(paisHash);
            }
        }

        void OnTerritorioIndexChanged(object sender, EventArgs args)
        {
            catCiudades.Clear();
            ciudad.Items.Clear();
            picker = (Picker)sender;
            selectedIndex = picker.SelectedIndex;
            if (selectedIndex == -1)
            {
                return;
            }
            else
            {
                selectedTerritorio = picker.Items[selectedIndex];
                territorioHash = catTerritorios.FirstOrDefault(x => x.Value == selectedTerritorio).Key;
                // Uses the paisHash left by the last country choice together with the new
                // territory key.
                GetCiudades(paisHash, territorioHash);
            }
        }

        void OnCiudadIndexChanged(object sender, EventArgs args)
        {
            catCentros.Clear();
            centro.Items.Clear();
            picker = (Picker)sender;
            selectedIndex = picker.SelectedIndex;
            if (selectedIndex == -1)
            {
                return;
            }
            else
            {
                selectedCiudad = picker.Items[selectedIndex];
                ciudadHash = catCiudades.FirstOrDefault(x => x.Value == selectedCiudad).Key;
                // Passes all three keys, so each must still match the pickers chosen above.
                GetCentros(paisHash, territorioHash,ciudadHash);


            }
        }

        /// <summary>
        /// Copies each field and each picker's name and key into Settings. An exception stops the
        /// copy at that step: earlier values stay written, later ones and both flags are not set,
        /// and the caller carries on.
        /// </summary>
        void GuardarDatos()
        {

            try
            {
                Settings.Nombre = nombre.Text;

                // formValido has already confirmed that every index is not -1, so each Items
                // lookup is in range.
                selectedIndex = pais.SelectedIndex;
                selectedPais = pais.Items[selectedIndex];
                Settings.PaisTexto = pais.Items[selectedIndex];
                paisHash = catPaises.FirstOrDefault(x => x.Value == selectedPais).Key;
                Settings.Pais = paisHash;

                selectedIndex = territorio.SelectedIndex;
                selectedTerritorio = territorio.Items[selectedIndex];
                Settings.TerritorioTexto = territorio.Items[selectedIndex];
                territorioHash = catTerritorios.FirstOrDefault(x => x.Value == selectedTerritorio).Key;
                Settings.Territorio = territorioHash;

                selectedIndex = ciudad.SelectedIndex;
                selectedCiudad = ciudad.Items[selectedIndex];
                Settings.CiudadTexto = ciudad.Items[selectedIndex];
                ciudadHash = catCiudades.FirstOrDefault(x => x.Value == selectedCiudad).Key;
                Settings.Ciudad = ciudadHash;

                selectedIndex = centro.SelectedIndex;
                selectedCentro = centro.Items[selectedIndex];
                Settings.CentroTexto = centro.Items[selectedIndex];
                centroHash = catCentros.FirstOrDefault(x => x.Value == selectedCentro).Key;
                Settings.Centro = centroHash;

                Settings.Telefono = telefono.Text;
                Settings.Celular = celular.Text;
                Settings.EmailAlternativo = email.Text;

                // Set last, so both flags become true only when every earlier step succeeded.
                Settings.UsrRegistrado = true;
                Settings.TieneInfoGuardada = true;

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A null or empty value counts as missing. Celular is optional, so it is not checked.
        /// </summary>
        public bool formValido()
        {
            // The first missing field decides the result. Whitespace-only text counts as filled,
            // because only null or empty is rejected.
            var retorno = true;

            if (string.IsNullOrEmpty(nombre.Text))
            {
                retorno = false;
            }
            else if (pais.SelectedIndex == -1)
            {
                retorno = false;
            }
            else if (territorio.SelectedIndex == -1)
            {
                retorno = false;
            }
            else if (ciudad.SelectedIndex == -1)
            {
                retorno = false;
            }
            else if (centro.SelectedIndex == -1)
            {
                retorno = false;
            }
            else if (string.IsNullOrEmpty(telefono.Text))
            {
                retorno = false;
            }
            else if (string.IsNullOrEmpty(email.Text))
            {
                retorno = false;
            }

            return retorno;
        }

        /// <summary>
        /// Fills catPaises first, then copies its names into the picker. All errors are handled
        /// inside, because async void callers cannot observe them.
        /// </summary>
        async public void GetPaises()
        {
            try
            {
                shade.IsVisible = true; // Activar opacidad y logo al validar usuario
                indicator.IsRunning = true;
                // The shade and indicator stay on for the whole load and are turned off on both
                // the success path and the error path.
                var paises = await countryService.SelectCountries(1);
                foreach (var item in paises)
                {
                    catPaises.Add(item.Hash.ToString(), item.Name);
                }
                foreach (var item in catPaises.Values)
                {
                    pais.Items.Add(item);
                }
                shade.IsVisible = false; // Desactivar opacidad y logo al validar usuario
                indicator.IsRunning = false;
            }
            catch (Exception)
            {
                shade.IsVisible = false; // Desactivar opacidad y logo al validar usuario
                indicator.IsRunning = false;
                await DisplayAlert("Error", "Hubo un problema de conexión", "OK");
            }
        }

        async public void GetTerritorios(string idPais)
        {
            try
            {
                shade.IsVisible = true; // Activar opacidad y logo al validar usuario
                indicator.IsRunning = true;
                // int.Parse on the key: a null key, from a name not found in the catalog, throws
                // and ends in the connection alert.
                var territorios = await territoryService.SelectTerritories(int.Parse(idPais), 1);
                foreach (var item in territorios)
                {
                    catTerritorios.Add(item.Hash.ToString(), item.Name);
                }
                foreach (var item in catTerritorios.Values)
                {
                    territorio.Items.Add(item);
                }
                shade.IsVisible = false; // Desactivar opacidad y logo al validar usuario
                indicator.IsRunning = false;
            }
            catch (Exception)
            {
                shade.IsVisible = false; // Desactivar opacidad y logo al validar usuario
                indicator.IsRunning = false;
                await DisplayAlert("Error", "Hubo un problema de conexión", "OK");
            }
        }

        async public void GetCiudades(string idPais, string idTerritorio)
        {
            try
            {
                shade.IsVisible = true; // Activar opacidad y logo al validar usuario
                indicator.IsRunning = true;
                // Both keys come from the earlier handlers; a non-numeric or null key throws
                // before the service is called.
                var ciudades = await cityService.SelectCities(int.Parse(idPais), int.Parse(idTerritorio), 1);
                foreach (var item in ciudades)
                {
                    catCiudades.Add(item.Hash.ToString(), item.Name);
                }
                foreach (var item in catCiudades.Values)
                {
                    ciudad.Items.Add(item);
                }
                shade.IsVisible = false; // Desactivar opacidad y logo al validar usuario
                indicator.IsRunning = false;
            }
            catch (Exception)
            {
                shade.IsVisible = false; // Desactivar opacidad y logo al validar usuario
                indicator.IsRunning = false;
                await DisplayAlert("Error", "Hubo un problema de conexión", "OK");
            }
        }

        async public void GetCentros(string idPais, string idTerritorio, string idCiudad)
        {
            try
            {
                shade.IsVisible = true; // Activar opacidad y logo al validar usuario
                indicator.IsRunning = true;
                // Unlike the other loaders, this passes idCiudad as the third argument instead of
                // a fixed 1.
                var centros = await centerService.SelectCenters(int.Parse(idPais), int.Parse(idTerritorio), int.Parse(idCiudad));
                foreach (var item in centros)
                {
                    catCentros.Add(item.Hash.ToString(), item.Name);
                }
                foreach (var item in catCentros.Values)
                {
                    centro.Items.Add(item);
                }
                shade.IsVisible = false; // Desactivar opacidad y logo al validar usuario
                indicator.IsRunning = false;
            }
            catch (Exception)
            {
                shade.IsVisible = false; // Desactivar opacidad y logo al validar usuario
                indicator.IsRunning = false;
                await DisplayAlert("Error", "Hubo un problema de conexión", "OK");
            }
        }
    }
}
