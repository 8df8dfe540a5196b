/*
 * Builds a profile form filled from Helpers.Settings whose four pickers cascade: a chosen country
 * loads its territories, a territory its cities, a city its work centers, each list from an
 * injected service. Dictionaries map each item's hash, as text, to its name; pickers show names
 * with a leading space, so handlers trim the chosen text and search by value to get the key back.
 * Saved keys preselect an item at each level, which fires the next handler and restores the stored
 * chain. Edit and save taps toggle the form between read-only and editable, and save validates
 * before writing back to settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Xamarin.Forms;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Pages
{
	/// <summary>
	/// A page whose whole layout is built in code in the constructor; the loader methods and picker
	/// handlers share the fields below instead of passing results back, so their order of calls
	/// matters.
	/// </summary>
	public class Perfil1 : ContentPage
	{
        //Servicios
        ICountryService countryService;
        ITerritoryService territoryService;
        ICityService cityService;
        ICenterService centerService;

        //Llamadas a URL
        HttpClient client;

        //Serializar Respuesta Consulta
        string json;

        //Variables 
        string selectedPais, paisValue;
        /// <summary>
        /// Like the country pair above, each line pairs the trimmed text of the current pick with
        /// the name found for the saved key; TryGetValue sets the name to null when the saved key
        /// is missing from the loaded list.
        /// </summary>
        string selectedTerritorio, territorioValue;
        string selectedCiudad, ciudadValue;
        string selectedCentro, centroValue;

        //Hashes Consulta
        string paisHash, territorioHash, centroHash,ciudadHash;

        /// <summary>
        /// Scratch values shared by all three picker handlers and GuardarDatos, each of which
        /// overwrites them before reading, so neither carries meaning between calls.
        /// </summary>
        int selectedIndex;
        Picker picker;

        //Variables de memoria
        string savedPais, savedTerritorio, savedCiudad, savedCentro;
        /// <summary>
        /// While true, GetTerritorios and GetCiudades neither show nor hide the shade and
        /// indicator; GetCentros hides them either way.
        /// </summary>
        bool loadInicial;

        HttpResponseMessage response;
        string address;
        string respuesta;

        string correoUsuario;
        string codigoVerificador;
        string raizSw;

        //Diccionarios Consulta
        Dictionary<string, string> catPaises;
        /// <summary>
        /// Keys are item hashes turned to text, values are display names; Add throws on a repeated
        /// hash, which lands in the loader's catch and shows the connection alert.
        /// </summary>
        Dictionary<string, string> catTerritorios;
        Dictionary<string, string> catCiudades;
        Dictionary<string, string> catCentros;

        //UI

        Entry nombre;
        Entry telefono, celular, email;
        Picker territorio, pais, ciudad, centro;
        BoxView shade;
        ActivityIndicator indicator;


        public Perfil1 ()
		{

            // Each service is resolved once here, and every later load goes through these
            // instances.
            countryService = DependencyService.Get<ICountryService>();
            territoryService = DependencyService.Get<ITerritoryService>();
            cityService = DependencyService.Get<ICityService>();
            centerService = DependencyService.Get<ICenterService>();

            loadInicial = true;

            address = string.Empty;
            respuesta = string.Empty;
            correoUsuario = string.Empty;
            codigoVerificador = string.Empty;
            // Set here but not read anywhere in this class.
            raizSw = "https://tickets.example/invgate_up/";

            catPaises = new Dictionary<string, string>();
            catTerritorios = new Dictionary<string, string>();
            catCiudades = new Dictionary<string, string>();
            catCentros = new Dictionary<string, string>();

            nombre = new Entry()
            {
                Placeholder = "Nombre*",
                PlaceholderColor = Color.FromHex("#727272"),
                TextColor = Color.FromHex("#727272"),
                FontSize = 16,
                VerticalOptions = LayoutOptions.End
            };

            telefono = new Entry()
            {
                Placeholder = "Teléfono*",
                PlaceholderColor = Color.FromHex("#727272"),
                TextColor = Color.FromHex("#727272"),
                FontSize = 16,
                VerticalOptions = LayoutOptions.End,
                Keyboard = Keyboard.Telephone
            };

            celular = new Entry()
            {
                Placeholder = "Celular",
                PlaceholderColor = Color.FromHex("#727272"),
                TextColor = Color.FromHex("#727272"),
                FontSize = 16,
                VerticalOptions = LayoutOptions.End,
                Keyboard = Keyboard.Telephone
            };

            email = new Entry()
            {
                Placeholder = "E-mail alternativo*",
                PlaceholderColor = Color.FromHex("#727272"),
                TextColor = Color.FromHex("#727272"),
                FontSize = 16,
                VerticalOptions = LayoutOptions.End,
                Keyboard = Keyboard.Email
            };

            territorio = new Picker()
            {
                Title = "Territorio*",
                Scale = 0.8
            };

            pais = new Picker()
            {
                Title = "País*",
                Scale = 0.8
            };

            ciudad = new Picker()
            {
                Title = "Ciudad*",
                Scale = 0.8
            };

            centro = new Picker()
            {
                Title = "Centro de Obra*",
                Scale = 0.8
            };

            // Laid over the whole grid (all 6 columns and 17 rows, see below) and shown while a
            // list loads or a save completes.
            shade = new BoxView()
            {
                BackgroundColor = Color.FromRgba(255.0f, 255.0f, 255.0f, 0.7f)
            };

            indicator = new ActivityIndicator()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = true,
                Color = Color.Green
            };

            client = new HttpClient();
            // Caps how many bytes of a response this client will buffer.
            client.MaxResponseContentBufferSize = 256000;

            // Basic authentication sends "user:password" as UTF-8 and then Base64, so a user "a"
            // with password "b" becomes "YTpi".
            string authenticationString = $"{Helpers.Settings.UserWs}:{Helpers.Settings.PwdWs}";
            string base64String = Convert.ToBase64String(Encoding.UTF8.GetBytes(authenticationString));
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64String);

            correoUsuario = Helpers.Settings.CorreoUsuario;

            nombre.Text = Helpers.Settings.Nombre;

            // These hold keys (hashes), not names; the loaders look them up in the fetched lists
            // to choose which item to preselect.
            savedPais = Helpers.Settings.Pais;
            savedTerritorio = Helpers.Settings.Territorio;
            savedCiudad = Helpers.Settings.Ciudad;
            savedCentro = Helpers.Settings.Centro;

            telefono.Text = Helpers.Settings.Telefono;
            celular.Text = Helpers.Settings.Celular;
            email.Text = Helpers.Settings.EmailAlternativo;

            //Eventos Picker 
            pais.SelectedIndexChanged += OnPaisIndexChanged;
            territorio.SelectedIndexChanged += OnTerritorioIndexChanged;
            ciudad.SelectedIndexChanged += OnCiudadIndexChanged;

            //Estilo Inicial
            shade.IsVisible = !shade.IsVisible;
            // Entries and pickers start enabled and the shade starts visible, so these toggles
            // hide the shade and disable every field, opening the page read-only. The edit and
            // save handlers toggle this same set of eight fields, so any field added to one list
            // must be added to all three or it falls out of step.
            nombre.IsEnabled = !nombre.IsEnabled;
            territorio.IsEnabled = !territorio.IsEnabled;
            pais.IsEnabled = !pais.IsEnabled;
            ciudad.IsEnabled = !ciudad.IsEnabled;
            centro.IsEnabled = !centro.IsEnabled;
            telefono.IsEnabled = !telefono.IsEnabled;
            celular.IsEnabled = !celular.IsEnabled;
            email.IsEnabled = !email.IsEnabled;

            // After the handlers, so a country list that arrives at once still cascades, and after
            // the initial style, so the shade it shows covers the load.
            GetPaises();

            //Navigation Bar
            Image inicio = new Image
            {
                Source = ImageSource.FromFile("home.png"),
                HorizontalOptions = LayoutOptions.Start
            };

            Image solicitudes = new Image
            {
                Source = ImageSource.FromFile("solicitudes.png"),
                HorizontalOptions = LayoutOptions.Start
            };

            Image perfil = new Image
            {
                Source = ImageSource.FromFile("perfilverde.png"),
                HorizontalOptions = LayoutOptions.End
            };

            // Five columns: 30-unit margins at both ends and three star columns in 1:3:3
            // proportion for home, requests and profile.
            Grid navigationBar = new Grid
            {
                BackgroundColor = Color.FromHex("#343434"),
                RowDefinitions =
                {
                    new RowDefinition{ Height = 75 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = 30 },
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition{ Width = 30 }
                }
            };

            navigationBar.Children.Add(solicitudes, 2, 0);
            navigationBar.Children.Add(perfil, 3, 0);
            navigationBar.Children.Add(inicio, 1, 0);

            var tapGestureRecognizerHome = new TapGestureRecognizer();
            tapGestureRecognizerHome.Tapped += (s, e) => {
                // The push is not awaited, so the tap handler returns at once; each tap builds a
                // new page instance.
                Navigation.PushModalAsync(new PreviaHome());
            };
            inicio.GestureRecognizers.Add(tapGestureRecognizerHome);

            var tapGestureRecognizerSol = new TapGestureRecognizer();
            tapGestureRecognizerSol.Tapped += (s, e) => {
                Navigation.PushModalAsync(new Solicitudes1());
            };
            solicitudes.GestureRecognizers.Add(tapGestureRecognizerSol);

            var tapGestureRecognizerPerf = new TapGestureRecognizer();
            tapGestureRecognizerPerf.Tapped += (s, e) => {
                // Tapping the profile icon pushes a fresh copy of this page, which reloads all
                // lists from the services.
                Navigation.PushModalAsync(new Perfil1());
            };
            perfil.GestureRecognizers.Add(tapGestureRecognizerPerf);


            //Imagenes Boton


            Image editarinactivo = new Image
            {
                Source = ImageSource.FromFile("btnEditarNA.png"),
                IsVisible = !IsVisible
            };

            // Shares cell (1,14) with guardar; only one of the pair is visible at a time, and this
            // one is visible first, so save cannot be tapped until edit is.
            Image guardarinactivo = new Image
            {
                Source = ImageSource.FromFile("btnGuardarNA.png")
            };

            Label campo = new Label
            {
                Text = "*Campos obligatorios",
                FontSize = 11,
                HorizontalOptions = LayoutOptions.End
            };

            Image info = new Image
            {
                Source = ImageSource.FromFile("logoazul.png")
            };

            Image editar = new Image
            {
                Source = ImageSource.FromFile("btnEditar.png")
            };
            // Inside an object initializer the right-hand IsVisible is the page's own property,
            // true during construction, so !IsVisible makes this image, editarinactivo and ok
            // start hidden.
            Image guardar = new Image
            {
                Source = ImageSource.FromFile("btnGuardar.png"),
                IsVisible = !IsVisible
            };

           

            // Starts hidden at zero opacity; the save handler shows it and fades it in as a
            // confirmation.
            Image ok = new Image
            {
                Source = ImageSource.FromFile("ok.png"),
                Opacity = 0,
                IsVisible = !IsVisible
            };

            // Swaps each active button image with its inactive twin and flips every field's
            // enabled state; since editar hides itself, the next possible tap is save, which flips
            // everything back.
            var tapGestureRecognizerEditar = new TapGestureRecognizer();
            tapGestureRecognizerEditar.Tapped += (s, e) => {
                guardarinactivo.IsVisible = !guardarinactivo.IsVisible;
                editarinactivo.IsVisible = !editarinactivo.IsVisible;
                guardar.IsVisible = !guardar.IsVisible;
                editar.IsVisible = !editar.IsVisible;
                nombre.IsEnabled = !nombre.IsEnabled;
                territorio.IsEnabled = !territorio.IsEnabled;
                pais.IsEnabled = !pais.IsEnabled;
                ciudad.IsEnabled = !ciudad.IsEnabled;
                centro.IsEnabled = !centro.IsEnabled;
                telefono.IsEnabled = !telefono.IsEnabled;
                celular.IsEnabled = !celular.IsEnabled;
                email.IsEnabled = !email.IsEnabled;
            };
            editar.GestureRecognizers.Add(tapGestureRecognizerEditar);

            var tapGestureRecognizerGuardar = new TapGestureRecognizer();
            tapGestureRecognizerGuardar.Tapped += async (s, e) =>
            {
                // Validation runs before anything is shown, so an incomplete form only gets the
                // alert and nothing is written to settings.
                bool guardadovalido = formValido();
                if (guardadovalido)
                {
                    ok.IsVisible = !ok.IsVisible;
                    shade.IsVisible = !shade.IsVisible;

                    // Runs synchronously and before the animation, so settings are written before
                    // the user sees the check mark or leaves the page.
                    GuardarDatos();
                    // The awaits hold the check mark on screen before it is reset and hidden
                    // again.
                    await ok.FadeTo(1, 250);
                    await ok.FadeTo(1, 250);

                    ok.Opacity = 0;
                    ok.IsVisible = !ok.IsVisible;
                    shade.IsVisible = !shade.IsVisible;
                    // Reached only on a valid save; the toggles below still run after this await,
                    // returning the buttons and fields to read-only.
                    await Navigation.PushModalAsync(new PreviaHome());
                } else if (!guardadovalido)
                {
                    await DisplayAlert("Alerta", "Favor de introducir los campos requeridos", "OK");
                }
                // Runs after both branches, so even a rejected save returns the form to read-only
                // and the user must tap edit again.
                guardarinactivo.IsVisible = !guardarinactivo.IsVisible;
                editarinactivo.IsVisible = !editarinactivo.IsVisible;
                guardar.IsVisible = !guardar.IsVisible;
                editar.IsVisible = !editar.IsVisible;
                nombre.IsEnabled = !nombre.IsEnabled;
                territorio.IsEnabled = !territorio.IsEnabled;
                pais.IsEnabled = !pais.IsEnabled;
                ciudad.IsEnabled = !ciudad.IsEnabled;
                centro.IsEnabled = !centro.IsEnabled;
                telefono.IsEnabled = !telefono.IsEnabled;
                celular.IsEnabled = !celular.IsEnabled;
                email.IsEnabled = !email.IsEnabled;
            };
            guardar.GestureRecognizers.Add(tapGestureRecognizerGuardar);


            // Seventeen rows total 610 units (10+40+10+20+10, nine rows of 40, then 60+40+60),
            // taller than many screens, hence the ScrollView below. Column stars are 1:2:2:2:2:1,
            // so entries spanning four columns from column 1 keep a margin on each side, while
            // pickers span all six.
            Grid grid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition{ Height = 10 },
                    new RowDefinition{ Height = 40 },
                    new RowDefinition{ Height = 10 },
                    new RowDefinition{ Height = 20 },
                    new RowDefinition{ Height = 10 },
                    new RowDefinition{ Height = 40 },
                    new RowDefinition{ Height = 40 },
                    new RowDefinition{ Height = 40 },
                    new RowDefinition{ Height = 40 },
                    new RowDefinition{ Height = 40 },
                    new RowDefinition{ Height = 40 },
                    new RowDefinition{ Height = 40 },
                    new RowDefinition{ Height = 40 },
                    new RowDefinition{ Height = 40 },
                    new RowDefinition{ Height = 60 },
                    new RowDefinition{ Height = 40 },
                    new RowDefinition{ Height = 60 },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Row 5 holds the name, rows 6 to 9 the four pickers, rows 10 to 12 phone, mobile and
            // email, and row 14 the buttons.
            grid.Children.Add(info, 2, 1);
            grid.Children.Add(campo, 3, 3);
            grid.Children.Add(nombre, 1, 5);
            grid.Children.Add(pais, 0, 6);
            grid.Children.Add(territorio, 0, 7);
            grid.Children.Add(ciudad, 0, 8);
            grid.Children.Add(centro, 0, 9);
            grid.Children.Add(telefono, 1, 10);
            grid.Children.Add(celular, 1, 11);
            grid.Children.Add(email, 1, 12);
            grid.Children.Add(guardar, 1, 14);
            grid.Children.Add(editar, 3, 14);
            grid.Children.Add(guardarinactivo, 1, 14);
            grid.Children.Add(editarinactivo, 3, 14);
            Grid.SetColumnSpan(campo, 2);
            Grid.SetColumnSpan(info, 2);
            Grid.SetColumnSpan(nombre, 4);
            Grid.SetColumnSpan(pais, 6);
            Grid.SetColumnSpan(territorio, 6);
            Grid.SetColumnSpan(ciudad, 6);
            Grid.SetColumnSpan(centro, 6);
            Grid.SetColumnSpan(telefono, 4);
            Grid.SetColumnSpan(celular, 4);
            Grid.SetColumnSpan(email, 4);
            Grid.SetColumnSpan(guardar, 2);
            Grid.SetColumnSpan(editar, 2);
            Grid.SetColumnSpan(guardarinactivo, 2);
            Grid.SetColumnSpan(editarinactivo, 2);

            // Added after the fields, so it is drawn above them; the indicator and check mark are
            // added after it, so they stay visible on top of the shade.
            grid.Children.Add(shade, 0, 0);
            Grid.SetColumnSpan(shade, 6);
            Grid.SetRowSpan(shade, 17);

            // Shares row 6 with the country picker and spans its two middle columns, so the
            // spinner sits over the picker during loads.
            grid.Children.Add(indicator, 2, 6);
            Grid.SetColumnSpan(indicator, 2);

            grid.Children.Add(ok, 2, 9);
            Grid.SetColumnSpan(ok, 2);

            ScrollView scroll = new ScrollView
            {
                Content = grid
            };

            Content = new StackLayout() {
                Children = {
                    navigationBar,
                    scroll
                }
            };

        }

        

        /// <summary>
        /// Clears the territory level before anything else, so even a deselection (index -1) leaves
        /// territories empty and stops the cascade there.
        /// </summary>
        void OnPaisIndexChanged(object sender, EventArgs args)
        {
            catTerritorios.Clear();
            territorio.Items.Clear();

            picker = (Picker)sender;
            selectedIndex = picker.SelectedIndex;

            if (selectedIndex == -1)
            {
            }
            else
            {
                // Items carry the leading space added by the loader, so the text must be trimmed
                // before comparing it with dictionary names.
                selectedPais = picker.Items[selectedIndex];
                selectedPais = selectedPais.Trim();
                // Reverse lookup by name: with two countries of the same name the first key wins,
                // and with no match Key is null, which makes int.Parse in GetTerritorios throw
                // into its catch. Setting paisHash here is also what the loader's stale-reply
                // check compares against.
                paisHash = catPaises.FirstOrDefault(x => x.Value == selectedPais).Key;
                GetTerritorios(paisHash);
            }
        }

        /// <summary>
        /// Same pattern one level down: clears cities, finds the territory key, and loads cities
        /// using the country key already stored in paisHash.
        /// </summary>
        void OnTerritorioIndexChanged(object sender, EventArgs args)
        {
            catCiudades.Clear();
            ciudad.Items.Clear();

            picker = (Picker)sender;
            selectedIndex = picker.SelectedIndex;

            if (selectedIndex == -1)
            {
            }
            else
            {
                selectedTerritorio = picker.Items[selectedIndex];
                selectedTerritorio = selectedTerritorio.Trim();
                territorioHash = catTerritorios.FirstOrDefault(x => x.Value == selectedTerritorio).Key;
                GetCiudades(paisHash, territorioHash);
            }
        }

        /// <summary>
        /// Clears centers and loads them for the stored country and territory keys plus the chosen
        /// city; the center picker has no handler, so the cascade ends there.
        /// </summary>
        void OnCiudadIndexChanged(object sender, EventArgs args)
        {
            catCentros.Clear();
            centro.Items.Clear();

            picker = (Picker)sender;
            selectedIndex = picker.SelectedIndex;

            if (selectedIndex == -1)
            {
            }
            else
            {
                selectedCiudad = picker.Items[selectedIndex];
                selectedCiudad = selectedCiudad.Trim();
                ciudadHash = catCiudades.FirstOrDefault(x => x.Value == selectedCiudad).Key;
                GetCentros(paisHash,territorioHash,ciudadHash);
            }
        }

        //Funciones
        void GuardarDatos()
        {
            // Stores each picker twice, as its trimmed name (…Texto) and as the key found by
            // reverse lookup. The writes run in order inside one try, so an exception part way
            // (for example Items[-1] when nothing is chosen) keeps the earlier settings, silently
            // skips the rest, and leaves TieneInfoGuardada unset; the save tap calls this only
            // after formValido has rejected unselected pickers.
            try
            {
                Helpers.Settings.Nombre = nombre.Text;

                selectedIndex = pais.SelectedIndex;
                selectedPais = pais.Items[selectedIndex];
                selectedPais = selectedPais.Trim();
                Helpers.Settings.PaisTexto = pais.Items[selectedIndex].Trim();
                paisHash = catPaises.FirstOrDefault(x => x.Value == selectedPais).Key;
                Helpers.Settings.Pais = paisHash;

                selectedIndex = territorio.SelectedIndex;
                selectedTerritorio = territorio.Items[selectedIndex];
                selectedTerritorio = selectedTerritorio.Trim();
                Helpers.Settings.TerritorioTexto = territorio.Items[selectedIndex].Trim();
                territorioHash = catTerritorios.FirstOrDefault(x => x.Value == selectedTerritorio).Key;
                Helpers.Settings.Territorio = territorioHash;

                selectedIndex = ciudad.SelectedIndex;
                selectedCiudad = ciudad.Items[selectedIndex];
                selectedCiudad = selectedCiudad.Trim();
                Helpers.Settings.CiudadTexto = ciudad.Items[selectedIndex].Trim();
                ciudadHash = catCiudades.FirstOrDefault(x => x.Value == selectedCiudad).Key;
                Helpers.Settings.Ciudad = ciudadHash;

                selectedIndex = centro.SelectedIndex;
                selectedCentro = centro.Items[selectedIndex];
                selectedCentro = selectedCentro.Trim();
                Helpers.Settings.CentroTexto = centro.Items[selectedIndex].Trim();
                centroHash = catCentros.FirstOrDefault(x => x.Value == selectedCentro).Key;
                Helpers.Settings.Centro = centroHash;

                Helpers.Settings.Telefono = telefono.Text;

                Helpers.Settings.Celular = celular.Text;

                Helpers.Settings.EmailAlternativo = email.Text;

                // Written last, so it becomes true only when every earlier write went through.
                Helpers.Settings.TieneInfoGuardada = true;

            } catch (Exception)
            {

            }
        }

        /// <summary>
        /// Declared async void and called without await from the constructor, so any exception must
        /// be caught here or it would escape the page; the catch also takes duplicate-key and
        /// lookup errors, not only network ones.
        /// </summary>
        public async void GetPaises()
        {
            try
            {
                shade.IsVisible = true;
                indicator.IsRunning = true;

                var paises = await countryService.SelectCountries(1);

                foreach (Country item in paises)
                {
                    catPaises.Add(item.Hash.ToString(), item.Name);
                }

                if (savedPais != null)
                {
                    // Turns the saved key into its name, which is then matched while the picker is
                    // filled.
                    catPaises.TryGetValue(savedPais, out paisValue);
                    
                }

                // Picker items are added in the order of catPaises.Values, and j counts in that
                // same order, so indexpais is the picker position of the saved name; with names A,
                // B, C and a saved key for B, indexpais ends at 1.
                int j = 0, indexpais = 0;

                //If para primera carga de UI de country
                foreach (string value in catPaises.Values)
                {
                    string country = " " + value;

                    pais.Items.Add(country);

                    if(paisValue == value)
                    {
                        indexpais = j;
                    }

                    j++;
                }

                if (savedPais != null)
                {
                    // Assigning SelectedIndex fires OnPaisIndexChanged, which starts the territory
                    // load; if a key was saved but not found, indexpais stays 0 and the first
                    // country is chosen. With no saved key nothing is chosen and the cascade waits
                    // for the user.
                    pais.SelectedIndex = indexpais;
                }

                // Hidden after the selection, by which point the territory load has started and,
                // during the initial load, leaves the shade alone.
                shade.IsVisible = false;
                indicator.IsRunning = false;
            }
            catch
            {
                shade.IsVisible = false;
                indicator.IsRunning = false;
                await DisplayAlert("Error", "Hubo un problema de conexión", "OK");
            }
        }

        /// <summary>
        /// Called with the country key; int.Parse requires the key to be integer text, so a null or
        /// non-numeric key goes straight to the catch and its alert.
        /// </summary>
        public async void GetTerritorios(string idPais)
        {
            try
            {
                if (!loadInicial)
                {
                    shade.IsVisible = true;
                    indicator.IsRunning = true;
                }

                // Zero by default, so with a saved key that is not in the list the first territory
                // is selected.
                int i = 0;
                int indextoSelect = 0; 

                var territorios = await territoryService.SelectTerritories(int.Parse(idPais), 1);

                // A reply for a country no longer chosen is dropped, so quick changes do not mix
                // two countries' territories.
                if (idPais != paisHash)
                {
                    return;
                }

                foreach (Territory item in territorios)
                {
                    catTerritorios.Add(item.Hash.ToString(), item.Name);
                }

                // Reuses the country pattern: fill the dictionary, find the saved name, fill the
                // picker with space-prefixed names, and record the saved name's position.
                if(savedTerritorio != null)
                {
                    catTerritorios.TryGetValue(savedTerritorio, out territorioValue);
                }

                foreach (string value in catTerritorios.Values)
                {
                    string territory = " " + value;

                    territorio.Items.Add(territory);

                    if(territorioValue == value)
                    {
                        indextoSelect = i;
                    }

                    i++;
                }

                if(savedTerritorio != null)
                {
                    // Fires OnTerritorioIndexChanged, which starts the city load.
                    territorio.SelectedIndex = indextoSelect;
                }
                if (!loadInicial)
                {
                    shade.IsVisible = false;
                    indicator.IsRunning = false;
                }
            }
            catch (Exception)
            {
                shade.IsVisible = false;
                indicator.IsRunning = false;
                await DisplayAlert("Error", "Hubo un problema de conexión", "OK");
            }
        }

        /// <summary>
        /// Needs both the country and territory keys as integer text; a change of either while the
        /// call is pending makes the reply stale and it is dropped below.
        /// </summary>
        public async void GetCiudades(string idPais, string idTerritorio)
        {
            try
            {
                if (!loadInicial)
                {
                    shade.IsVisible = true;
                    indicator.IsRunning = true;
                }

                int i = 0;
                int indextoSelect = 0;

                var ciudades = await cityService.SelectCities(int.Parse(idPais), int.Parse(idTerritorio), 1);

                // As with territories, a reply for an earlier choice is dropped.
                if (idPais != paisHash || idTerritorio != territorioHash)
                {
                    return;
                }

                foreach (City item in ciudades)
                {
                    catCiudades.Add(item.Hash.ToString(), item.Name);
                }

                if(savedCiudad != null)
                {
                    catCiudades.TryGetValue(savedCiudad, out ciudadValue);
                }

                foreach (string value in catCiudades.Values)
                {
                    string city = " " + value;

                    ciudad.Items.Add(city);

                    if(ciudadValue == value)
                    {
                        indextoSelect = i;
                    }

                    i++;
                }

                if(savedCiudad != null)
                {
                    // Fires OnCiudadIndexChanged, which starts the center load with the three
                    // current keys.
                    ciudad.SelectedIndex = indextoSelect;
                }
                if (!loadInicial)
                {
                    shade.IsVisible = false;
                    indicator.IsRunning = false;
                }

            } catch(Exception)
            {
                shade.IsVisible = false;
                indicator.IsRunning = false;
                await DisplayAlert("Error", "Hubo un problema de conexión", "OK");
            }
        }

        /// <summary>
        /// Checks fields in a fixed order and stops at the first missing one; the mobile field is
        /// the only one left unchecked, matching the only placeholder without an asterisk. Text
        /// made only of spaces passes, since IsNullOrEmpty treats it as filled.
        /// </summary>
        public bool formValido()
        {
            bool response = true;

            if (string.IsNullOrEmpty(nombre.Text))
            {
                response = false;
            }
            else if (pais.SelectedIndex == -1)
            {
                response = false;
            }
            else if (territorio.SelectedIndex == -1)
            {
                response = false;
            }
            else if (ciudad.SelectedIndex == -1)
            {
                response = false;
            }
            else if (centro.SelectedIndex == -1)
            {
                response = false;
            }
            else if (string.IsNullOrEmpty(telefono.Text))
            {
                response = false;
            }
            else if (string.IsNullOrEmpty(email.Text))
            {
                response = false;
            }

            return response;
        }

        /// <summary>
        /// Last level of the cascade: all three keys must parse as integers, and the reply is kept
        /// only if none of them has changed while it was pending.
        /// </summary>
        public async void GetCentros(string idPais, string idTerritorio, string idCiudad)
        {

            try
            {
                if (!loadInicial)
                {
                    shade.IsVisible = true;
                    indicator.IsRunning = true;
                }

                int i = 0;
                int indextoSelect = 0;

                // The third argument is the city key, unlike the two earlier loaders, which pass a
                // constant as their final argument.
                var centros = await centerService.SelectCenters(int.Parse(idPais), int.Parse(idTerritorio), int.Parse(idCiudad));

                if (idPais != paisHash || idTerritorio != territorioHash || idCiudad != ciudadHash)
                {
                    return;
                }

                foreach (Center item in centros)
                {
                    catCentros.Add(item.Hash.ToString(), item.Name);
                }

                if (savedCentro != null)
                {
                    catCentros.TryGetValue(savedCentro, out centroValue);
                }

                foreach (string value in catCentros.Values)
                {
                    string center = " " + value;

                    centro.Items.Add(center);

                    if (centroValue == value)
                    {
                        indextoSelect = i;
                    }

                    i++;
                }

                if (savedCentro != null)
                {
                    // The center picker has no change handler, so this selection only sets the
                    // displayed value that GuardarDatos later reads.
                    centro.SelectedIndex = indextoSelect;
                }

                // Both branches hide the shade and stop the indicator, so a completed center load
                // always ends with the form uncovered, whatever loadInicial holds.
                if (!loadInicial)
                {
                    shade.IsVisible = false;
                    indicator.IsRunning = false;
                } else if (loadInicial)
                {
                    shade.IsVisible = false;
                    indicator.IsRunning = false;
                }
            }
            catch (Exception)
            {
                // Any exception ends here, whether from the service, int.Parse or a repeated hash,
                // and the user sees the same connection message.
                shade.IsVisible = false;
                indicator.IsRunning = false;
                await DisplayAlert("Error", "Hubo un problema de conexión", "OK");
            }
        }

    }
}
