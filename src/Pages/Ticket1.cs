/*
 * Builds a help-desk request form: a subject, a request type, an optional voice note and photo,
 * comments, and optional alternate contact details. The constructor creates the whole layout,
 * wires every tap handler and then starts GetTiposSolicitud to fill the type picker. Several
 * fields connect the handlers. Detener fills upbytesSonido, TomaFoto sets rutaFotoTomada and
 * OnTipoIndexChanged sets tipoHash. ValidacionFormulario and SendIncident both read them. On the
 * send tap, ValidacionFormulario must pass before SendIncident posts a multipart request and then
 * calls subirCustoms four times with the returned request id. A success shows the overlay popup,
 * and SContinuar dismisses it and navigates to the request list.
 */
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Helpers;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using Xamarin.Forms;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.IO;
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Models;
using System.Collections.Generic;
using System.Linq;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Pages
{
    public class Ticket1 : ContentPage
    {
        /// <summary>
        /// These services are resolved once, when the page is created. miGrabacion handles
        /// recording, stopping, playback and reading the recorded bytes. errorService stores the
        /// logs written by TomaFoto and SendIncident.
        /// </summary>
        IUserCategoryService userCategoryService = DependencyService.Get<IUserCategoryService>();
        IGrabadora miGrabacion = DependencyService.Get<IGrabadora>();
        IErrorService errorService = DependencyService.Get<IErrorService>();
        /// <summary>
        /// grabacionDetenida is the stop flag shared between the recording animation in grabar and
        /// the stop tap. The value 1 ends the animation.
        /// </summary>
        int grabacionDetenida;
        /// <summary>
        /// client is created lazily by SendIncident and then reused by subirCustoms. subirCustoms
        /// therefore depends on SendIncident having run first in this page instance, so that client
        /// is not null.
        /// </summary>
        HttpClient client;
        HttpClient clientSolicitudes;
        /// <summary>
        /// rutaFotoTomada holds the file path of the last photo taken, and null means there is no
        /// photo. TomaFoto sets it, the delete-photo tap clears it, and ValidacionFormulario and
        /// SendIncident read it.
        /// </summary>
        string rutaFotoTomada;
        IBytes miBytes = DependencyService.Get<IBytes>();
        /// <summary>
        /// upbytesSonido holds the recording bytes read by Detener, and null means there is no
        /// voice note. The delete-audio tap sets it back to null, which removes the note from both
        /// validation and upload.
        /// </summary>
        byte[] upbytesSonido;

        Dictionary<string, string> catPaises = new Dictionary<string, string>();
        Dictionary<string, string> catTerritorios = new Dictionary<string, string>();
        Dictionary<string, string> catCiudades = new Dictionary<string, string>();
        Dictionary<string, string> catCentros = new Dictionary<string, string>();
        Dictionary<string, string> customsArray = new Dictionary<string, string>();

        /// <summary>
        /// authData is the "user:password" pair that becomes a Basic authorization header. It is
        /// UTF-8 encoded and then base64 encoded. For example, a user "a" with password "b" gives
        /// "a:b", which encodes to "YTpi".
        /// </summary>
        string authData = string.Format("{0}:{1}", Settings.UserWsInvgate, Settings.PwdWsInvgate);
        /// <summary>
        /// The base URL is joined directly to endpoint names such as "incident" and
        /// "user.by?email=". Any path separator must therefore already be part of
        /// Helper.HelpDeskApiUrl.
        /// </summary>
        string rootUrl = Helper.HelpDeskApiUrl;
        string selectedSolicitudItem;
        string correoUsuario = string.Empty;
        string nombreUsuario = string.Empty;

        string savedPaisTexto = string.Empty;
        string savedPaisHash = string.Empty;
        string savedTerritorioTexto = string.Empty;
        string savedTerritorioHash = string.Empty;
        string savedCiudadTexto = string.Empty;
        string savedCiudadHash = string.Empty;
        string savedCentroTexto = string.Empty;
        string savedCentroHash = string.Empty;
        string savedTelefono = string.Empty;
        string celular = string.Empty;
        string email = string.Empty;
        string address = string.Empty;
        /// <summary>
        /// idInvgate stays empty until GetIdInvgate fills it. SendIncident runs the lookup only
        /// while the value is empty, so after one successful lookup later submissions from this
        /// page reuse the cached id.
        /// </summary>
        string idInvgate = string.Empty;
        string json;
        /// <summary>
        /// tipoHash is the catTiposSolicitud key for the picked request type and is sent as
        /// category_id. OnTipoIndexChanged sets it from the picker selection.
        /// </summary>
        string tipoHash = string.Empty;
        /// <summary>
        /// IdSolicitudEnviada holds the request_id returned after a successful post. It is used for
        /// the popup title and for every custom-field call.
        /// </summary>
        string IdSolicitudEnviada = string.Empty;
        string sendIncidentResponse = string.Empty;
        string raizSwAppTickets = Helper.HelpDeskApiUrl;
        Image ImagenFoto = new Image();

        Switch switchdatos;

        /// <summary>
        /// The subject text is sent as the "title" part. ValidacionFormulario rejects only a null
        /// value here.
        /// </summary>
        Entry asunto = new Entry { Placeholder = "Problema/Petición", TextColor = Color.Black, PlaceholderColor = Color.Black };

        Editor comentarios = new Editor { TextColor = Color.Black, PlaceholderColor = Color.Black };

        Entry correo;
        Entry telefono;

        /// <summary>
        /// The picker items come from the catTiposSolicitud values. The selected name is mapped
        /// back to its key in OnTipoIndexChanged.
        /// </summary>
        Picker tipo;

        /// <summary>
        /// SendIncident sets the popup title only after a successful post, so the title includes
        /// the new request number.
        /// </summary>
        Label tituloPopUp = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            TextColor = Color.Black


        };
        Label mensajePopUp = new Label
        {
            Text = "Uno de nuestros expertos de soporte se pondrá en contacto.",
            TextColor = Color.Black
        };

        /// <summary>
        /// These overlays are stacked over the form in the root grid. Most handlers flip their
        /// visibility instead of setting it, so each show has to be matched by exactly one hide to
        /// return to the hidden state.
        /// </summary>
        BoxView shade;
        Grid SEnviada;
        BoxView shadeDark;

        /// <summary>
        /// SContinuar is a transparent button that is added last to the root grid's single cell. It
        /// lies above the popup and catches the tap that dismisses it.
        /// </summary>
        Button SContinuar;

        Image agregado;

        /// <summary>
        /// The activity indicator spins while the white shade is shown. This happens during
        /// category loading and during submission.
        /// </summary>
        ActivityIndicator indicator;
        /// <summary>
        /// clientInvgate carries its own Basic header and is used by GetIdInvgate. A response body
        /// larger than 256000 bytes makes the read fail with an exception instead of being
        /// buffered.
        /// </summary>
        HttpClient clientInvgate;
        /// <summary>
        /// GetIdInvgate writes this shared field. SendIncident declares a local variable with the
        /// same name, and that local hides the field inside SendIncident.
        /// </summary>
        HttpResponseMessage response;
        /// <summary>
        /// The delete icons stay hidden until a recording or a photo exists. Their taps reset the
        /// matching column to its starting look.
        /// </summary>
        Image borrarsonido = new Image { Source = "borraraudio.png", IsVisible = false, Scale = .5 }, borrarimagen = new Image { Source = "borrarimagen.png", IsVisible = false, Scale = .5 };

        // TIPOS Y CATEGORÍAS DE SOLICITUD

        Dictionary<string, string> catTiposSolicitud = new Dictionary<string, string>();


        /// <summary>
        /// boxfoto carries the tap that takes a photo, while boxfoto2 is a plain background of the
        /// same colour. SubirFoto hides boxfoto, so the take-photo tap cannot fire again until the
        /// delete-photo tap brings boxfoto back.
        /// </summary>
        BoxView boxfoto = new BoxView { BackgroundColor = Color.FromHex("#198ede") }, boxfoto2 = new BoxView { BackgroundColor = Color.FromHex("#198ede") };
        /// <summary>
        /// iconstop ends a recording and iconstop2 ends a playback. Both show the same image but
        /// are placed in different rows and have different handlers.
        /// </summary>
        Image iconplay = new Image { Source = "play.png", IsVisible = false }, iconstop = new Image { Source = "stop.png", IsVisible = false }, iconstop2 = new Image { Source = "stop.png", IsVisible = false };
        Label muestranos = new Label { Text = "MUÉSTRANOS", TextColor = Color.White, HorizontalOptions = LayoutOptions.Center };


        /// <summary>
        /// Builds the three form grids, the popup and the navigation bar, and attaches every
        /// handler. It then starts GetTiposSolicitud without awaiting it, so the page appears while
        /// the categories are still loading.
        /// </summary>
        public Ticket1()
        {
            clientInvgate = new HttpClient();
            clientInvgate.MaxResponseContentBufferSize = 256000;
            string authHeaderValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(authData));
            clientInvgate.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authHeaderValue);
            ISaludos saludo = DependencyService.Get<ISaludos>();
            // The user, location and contact values are read from Settings only once, here. A
            // later change in Settings does not reach this page instance.
            correoUsuario = Settings.CorreoUsuario;
            nombreUsuario = Settings.Nombre;

            savedPaisTexto = Settings.PaisTexto;
            savedPaisHash = Settings.Pais;
            savedTerritorioTexto = Settings.TerritorioTexto;
            savedTerritorioHash = Settings.Territorio;
            savedCiudadTexto = Settings.CiudadTexto;
            savedCiudadHash = Settings.Ciudad;
            savedCentroTexto = Settings.CentroTexto;
            savedCentroHash = Settings.Centro;
            savedTelefono = Settings.Telefono;
            celular = Settings.Celular;
            email = Settings.EmailAlternativo;


            indicator = new ActivityIndicator();
            indicator.HorizontalOptions = LayoutOptions.CenterAndExpand;
            indicator.IsVisible = true;
            indicator.Color = Color.Green;
            correo = new Entry { Placeholder = "Correo alterno", TextColor = Color.Black, PlaceholderColor = Color.Black, Keyboard = Keyboard.Email};
            // Visual elements start visible, so flipping IsVisible hides the alternate email
            // field. The switch handler shows it again, and the same applies to telefono below.
            correo.IsVisible = !correo.IsVisible;
            telefono = new Entry { Placeholder = "Teléfono alterno", Keyboard = Keyboard.Telephone, TextColor = Color.Black, PlaceholderColor = Color.Black};
            telefono.IsVisible = !telefono.IsVisible;
            tipo = new Picker { Title = "Tipo de solicitud",  Scale = .8};
            tipo.TextColor = Color.Black;
            tipo.TitleColor = Color.Black;
            tipo.SelectedIndexChanged += OnTipoIndexChanged;

            var infoImage = new Image { Source = "logoazul.png" };


            shadeDark = new BoxView
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.4)
            };

            shade = new BoxView
            {
                BackgroundColor = Color.FromRgba(255, 255, 255, 0.7)
            };

            SEnviada = new Grid
            {

                Opacity = 1
            };

            SContinuar = new Button
            {
                BackgroundColor = Color.Transparent,
                IsVisible = false
            };


            agregado = new Image
            {
                Source = "PruebaMiniatura.jpg",
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };

            // SEnviada, shadeDark and shade all start hidden. Every later flip of these overlays
            // assumes this starting state.
            SEnviada.IsVisible = !SEnviada.IsVisible;
            shadeDark.IsVisible = !shadeDark.IsVisible;
            shade.IsVisible = !shade.IsVisible;

            // infoGrid uses star widths 1:3:2:2:3:1, a total of 12. The logo spans columns 2 and
            // 3, which is 4/12, or one third of the width. The subject spans columns 1 to 4 and
            // the picker spans all six columns.
            var infoGrid = new Grid
            {

                RowDefinitions =
    {
        new RowDefinition { Height = new GridLength (20) },
        new RowDefinition { Height = new GridLength (40) },
        new RowDefinition { Height = new GridLength (20) },
        new RowDefinition { Height = new GridLength (40) },
        new RowDefinition { Height = new GridLength (40) },
        new RowDefinition { Height = new GridLength (20) }
    },
                ColumnDefinitions =
    {
        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
    }
            };
            infoGrid.Children.Add(infoImage, 2, 1);
            Grid.SetColumnSpan(infoImage, 2);
            infoGrid.Children.Add(asunto, 1, 3);
            infoGrid.Children.Add(tipo, 0, 4);
            Grid.SetColumnSpan(asunto, 4);
            Grid.SetColumnSpan(tipo, 6);

            var grabarvoz = new Image { Source = "voz.png" };
            var boxvoz = new BoxView { BackgroundColor = Color.FromHex("#0e76bd") };
            var boxvoz2 = new BoxView { BackgroundColor = Color.FromHex("#0e76bd"), IsVisible = false };
            var botonfoto = new Image { Source = "foto.png" };
            // boxfoto2 starts hidden, so the clickable boxfoto is what shows first in the photo
            // column.
            boxfoto2.IsVisible = !boxfoto2.IsVisible;
            var enviarbtn = new Image { Source = "btnsiguiente.png" };

            var cuentanos = new Label { Text = "CUÉNTANOS", TextColor = Color.White, HorizontalOptions = LayoutOptions.Center };
            var cgrabar = new Image { Source = "clickvoz.png", Scale = .9, HorizontalOptions = LayoutOptions.Center };
            var cagregar = new Image { Source = "clickfoto.png", Scale = .9, HorizontalOptions = LayoutOptions.Center };
            var grabandobar = new ProgressBar { Progress = .2, Scale = .6, IsVisible = false };
            var grabandoText = new Label { Text = "Grabando...", TextColor = Color.White, IsVisible = false, HorizontalOptions = LayoutOptions.Center };
            // The check marks start at scale 0. The later ScaleTo(1, 200) calls then make them
            // grow into view once a recording or upload finishes.
            var acorrecto = new Image { Source = "okArchivo.png", Scale = 0, IsVisible = false, HorizontalOptions = LayoutOptions.End };
            var fcorrecto = new Image { Source = "okArchivo.png", Scale = 0, IsVisible = false, HorizontalOptions = LayoutOptions.End };
            var subiendobar = new ProgressBar { Progress = 0, Scale = .6, IsVisible = false };
            var pausa = new Image { Source = "pause.png", IsVisible = false };
            var regrabarbtn = new Image { Source = "grabar.png", IsVisible = false };
            var resubirbtn = new Image { Source = "subir.png", IsVisible = false };
            var NoTeGusto = new Label
            {
                Text = "¿No te gustó el audio?",
                TextColor = Color.White,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            // audioGrid has four equal columns. The voice controls use columns 0 and 1 and the
            // photo controls use columns 2 and 3, and the coloured backgrounds span all 12 rows.
            // Several controls share row 5, and only their visibility decides which one shows.
            var audioGrid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 0),
                ColumnSpacing = 0,

                RowDefinitions =
    {
        new RowDefinition { Height = new GridLength (10) },
        new RowDefinition { Height = new GridLength (26) },
        new RowDefinition { Height = new GridLength (26) },
        new RowDefinition { Height = new GridLength (10) },
        new RowDefinition { Height = new GridLength (5) },
        new RowDefinition { Height = new GridLength (26) },
        new RowDefinition { Height = new GridLength (5) },
        new RowDefinition { Height = new GridLength (18) },
        new RowDefinition { Height = new GridLength (18) },
        new RowDefinition { Height = new GridLength (36) },
        new RowDefinition { Height = new GridLength (36) },
        new RowDefinition { Height = new GridLength (10) }
                },

                ColumnDefinitions =
    {
        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
    }
            };
            // The backgrounds are added first so that they draw beneath the icons and labels added
            // later to the same cells.
            audioGrid.Children.Add(boxvoz, 0, 0);
            Grid.SetColumnSpan(boxvoz, 2);
            Grid.SetRowSpan(boxvoz, 12);

            audioGrid.Children.Add(boxvoz2, 0, 0);
            Grid.SetColumnSpan(boxvoz2, 2);
            Grid.SetRowSpan(boxvoz2, 12);

            audioGrid.Children.Add(boxfoto, 2, 0);
            Grid.SetColumnSpan(boxfoto, 2);
            Grid.SetRowSpan(boxfoto, 12);

            audioGrid.Children.Add(boxfoto2, 2, 0);
            Grid.SetColumnSpan(boxfoto2, 2);
            Grid.SetRowSpan(boxfoto2, 12);

            audioGrid.Children.Add(grabarvoz, 0, 2);
            Grid.SetColumnSpan(grabarvoz, 2);

            audioGrid.Children.Add(botonfoto, 2, 2);
            Grid.SetColumnSpan(botonfoto, 2);
            audioGrid.Children.Add(iconstop, 0, 6);
            Grid.SetColumnSpan(iconstop, 2);
            Grid.SetRowSpan(iconstop, 2);
            audioGrid.Children.Add(iconplay, 0, 5);
            Grid.SetColumnSpan(iconplay, 2);
            audioGrid.Children.Add(iconstop2, 0, 5);
            Grid.SetColumnSpan(iconstop2, 2);
            audioGrid.Children.Add(pausa, 0, 5);
            Grid.SetColumnSpan(pausa, 2);
            audioGrid.Children.Add(muestranos, 2, 5);
            Grid.SetColumnSpan(muestranos, 2);
            audioGrid.Children.Add(cuentanos, 0, 5);
            Grid.SetColumnSpan(cuentanos, 2);
            audioGrid.Children.Add(cgrabar, 0, 9);
            Grid.SetColumnSpan(cgrabar, 2);
            audioGrid.Children.Add(cagregar, 2, 9);
            Grid.SetColumnSpan(cagregar, 2);
            audioGrid.Children.Add(grabandoText, 0, 5);
            Grid.SetColumnSpan(grabandoText, 2);
            audioGrid.Children.Add(NoTeGusto, 0, 7);
            Grid.SetColumnSpan(NoTeGusto, 2);
            audioGrid.Children.Add(borrarsonido, 0, 9);
            Grid.SetColumnSpan(borrarsonido, 2);
            audioGrid.Children.Add(regrabarbtn, 0, 10);
            Grid.SetColumnSpan(regrabarbtn, 2);
            audioGrid.Children.Add(agregado, 2, 4);
            Grid.SetColumnSpan(agregado, 2);
            Grid.SetRowSpan(agregado, 4);
            audioGrid.Children.Add(borrarimagen, 2, 9);
            Grid.SetColumnSpan(borrarimagen, 2);
            audioGrid.Children.Add(resubirbtn, 2, 10);
            Grid.SetColumnSpan(resubirbtn, 2);

            audioGrid.Children.Add(grabandobar, 0, 3);
            Grid.SetColumnSpan(grabandobar, 2);
            audioGrid.Children.Add(acorrecto, 1, 3);
            audioGrid.Children.Add(subiendobar, 2, 3);
            Grid.SetColumnSpan(subiendobar, 2);
            audioGrid.Children.Add(fcorrecto, 3, 3);


            var detener2tap = new TapGestureRecognizer();
            // Stops playback and brings back the play and delete icons. The recorded bytes are
            // left untouched.
            detener2tap.Tapped += (s, e) =>
            {
                miGrabacion.DetenerReproduccion();
                iconplay.IsVisible = true;
                borrarsonido.IsVisible = true;
                iconstop2.IsVisible = false;
            };
            iconstop2.GestureRecognizers.Add(detener2tap);

            var borrarsonidotap = new TapGestureRecognizer();
            // Returns the voice column to its first look and drops the recorded bytes. After this
            // tap, the voice note no longer counts in ValidacionFormulario and is not attached by
            // SendIncident.
            borrarsonidotap.Tapped += (s, e) =>
            {
                upbytesSonido = null;
                boxvoz.IsVisible = true;
                boxvoz2.IsVisible = false;
                cuentanos.IsVisible = true;
                grabandobar.IsVisible = false;
                cgrabar.IsVisible = true;
                iconplay.IsVisible = false;
                iconstop.IsVisible = false;
                grabandoText.IsVisible = false;
                NoTeGusto.IsVisible = false;
                borrarsonido.IsVisible = false;
                regrabarbtn.IsVisible = false;
                acorrecto.IsVisible = false;
            };
            borrarsonido.GestureRecognizers.Add(borrarsonidotap);


            var borrarimagentap = new TapGestureRecognizer();
            // Clears the photo path and thumbnail and shows the clickable boxfoto again, so a new
            // photo can be taken. Assigning "" goes through ImageSource's implicit conversion from
            // string.
            borrarimagentap.Tapped += (s, e) =>
            {
                rutaFotoTomada = null;
                boxfoto.IsVisible = true;
                boxfoto2.IsVisible = false;
                cagregar.IsVisible = true;
                muestranos.IsVisible = true;
                subiendobar.IsVisible = false;
                fcorrecto.IsVisible = false;
                borrarimagen.IsVisible = false;
                resubirbtn.IsVisible = false;
                agregado.IsVisible = false;
                agregado.Source = "";
            };
            borrarimagen.GestureRecognizers.Add(borrarimagentap);


            var grabarTap = new TapGestureRecognizer();
            // grabar returns at its first await, so the animation starts and control comes
            // straight back to start the recorder. Each flip runs once from the starting state.
            // The handler hides boxvoz, which carries this tap, so it cannot fire again until the
            // delete-audio tap shows boxvoz.
            grabarTap.Tapped += (s, e) =>
            {
                grabar(grabandobar, acorrecto);
                IniciarGrabar();
                cuentanos.IsVisible = !cuentanos.IsVisible;
                grabandobar.IsVisible = !grabandobar.IsVisible;
                cgrabar.IsVisible = !cgrabar.IsVisible;
                iconstop.IsVisible = !iconstop.IsVisible;
                grabandoText.IsVisible = !grabandoText.IsVisible;

                boxvoz.IsVisible = !boxvoz.IsVisible;
                boxvoz2.IsVisible = !boxvoz2.IsVisible;
            };
            boxvoz.GestureRecognizers.Add(grabarTap);



            var stopTap = new TapGestureRecognizer();
            // Setting grabacionDetenida to 1 before Detener ends the progress animation loop started
            // in grabar.
            stopTap.Tapped += (object sender, EventArgs e) =>
            {
                grabacionDetenida = 1;
                Detener();
                // These flips reverse the ones made when recording started and show the check
                // mark. grabar's final ScaleTo then makes the check mark grow once the loop sees
                // the stop flag.
                acorrecto.IsVisible = !acorrecto.IsVisible;
                iconstop.IsVisible = !iconstop.IsVisible;
                regrabarbtn.IsVisible = !regrabarbtn.IsVisible;
                borrarsonido.IsVisible = !borrarsonido.IsVisible;
                iconplay.IsVisible = !iconplay.IsVisible;
                grabandoText.IsVisible = !grabandoText.IsVisible;
                NoTeGusto.IsVisible = !NoTeGusto.IsVisible;
            };
            iconstop.GestureRecognizers.Add(stopTap);

            var regrabarTap = new TapGestureRecognizer();
            // The recorder restarts before the animation does. The check mark's scale goes back to
            // 0 so that it can grow again after the next stop. The previous upbytesSonido stays in
            // place until the next Detener overwrites it.
            regrabarTap.Tapped += (object sender, EventArgs e) =>
            {
                IniciarGrabar();
                acorrecto.Scale = 0;
                acorrecto.IsVisible = !acorrecto.IsVisible;
                iconstop.IsVisible = !iconstop.IsVisible;
                regrabarbtn.IsVisible = !regrabarbtn.IsVisible;
                borrarsonido.IsVisible = !borrarsonido.IsVisible;
                iconplay.IsVisible = !iconplay.IsVisible;
                grabar(grabandobar, acorrecto);
                grabandoText.IsVisible = !grabandoText.IsVisible;
                NoTeGusto.IsVisible = !NoTeGusto.IsVisible;
            };
            regrabarbtn.GestureRecognizers.Add(regrabarTap);


            // The "Ok" message restores the play controls when playback ends. Each tap replaces the
            // previous subscription, so one handler runs per playback.
            var playTap = new TapGestureRecognizer();
            playTap.Tapped += (object sender, EventArgs e) =>
            {
                miGrabacion.Reproducir();
                // IsPlaying is checked right after Reproducir. If it reports false, the play and
                // delete icons stay as they are and only the "Ok" subscription below changes.
                if (DependencyService.Get<IGrabadora>().IsPlaying())
                {
                    iconplay.IsVisible = false;
                    borrarsonido.IsVisible = false;
                    iconstop2.IsVisible = true;
                }
                MessagingCenter.Unsubscribe<IGrabadora>(this, "Ok");
                MessagingCenter.Subscribe<IGrabadora>(this, "Ok", (enviador) =>
                {
                    iconplay.IsVisible = true;
                    borrarsonido.IsVisible = true;
                    iconstop2.IsVisible = false;
                });

            };
            iconplay.GestureRecognizers.Add(playTap);


            var Cagregartap = new TapGestureRecognizer();
            // TomaFoto is async void and is not awaited. The toggles and SubirFoto's 2000 ms bar
            // therefore start while the camera is still open, whether or not a photo is taken.
            Cagregartap.Tapped += (object sender, EventArgs e) =>
            {
                TomaFoto(sender, e);
                cagregar.IsVisible = !cagregar.IsVisible;
                muestranos.IsVisible = !muestranos.IsVisible;
                subiendobar.IsVisible = !subiendobar.IsVisible;
                fcorrecto.IsVisible = !fcorrecto.IsVisible;
                SubirFoto(subiendobar, fcorrecto, resubirbtn, agregado);
                agregado.IsVisible = true;
            };
            boxfoto.GestureRecognizers.Add(Cagregartap);

            var subirtap = new TapGestureRecognizer();
            // Retakes a photo. agregado, resubirbtn and borrarimagen are flipped here and flipped
            // again by SubirFoto when its bar finishes, so after the bar they end in their pre-tap
            // state.
            subirtap.Tapped += (object sender, EventArgs e) =>
            {
                TomaFoto(sender, e);
                agregado.IsVisible = !agregado.IsVisible;
                resubirbtn.IsVisible = !resubirbtn.IsVisible;
                borrarimagen.IsVisible = !borrarimagen.IsVisible;
                SubirFoto(subiendobar, fcorrecto, resubirbtn, agregado);
            };
            resubirbtn.GestureRecognizers.Add(subirtap);


            // datosGrid holds the comments editor, the switch, the alternate contact fields and
            // the send image. The send image moves between row 5 and row 7 depending on the
            // switch.
            var datosGrid = new Grid
            {

                RowDefinitions =
    {
        new RowDefinition { Height = new GridLength (20) },
        new RowDefinition { Height = new GridLength (20) },
        new RowDefinition { Height = new GridLength (60) },
        new RowDefinition { Height = new GridLength (30) },
        new RowDefinition { Height = new GridLength (40) },
        new RowDefinition { Height = new GridLength (40) },
        new RowDefinition { Height = new GridLength (20) },
        new RowDefinition { Height = new GridLength (40) },
        new RowDefinition { Height = new GridLength (20) }

    },
                ColumnDefinitions =
    {
        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
    }
            };
            BoxView line = new BoxView
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.FromHex("#737373")
            };





            comentarios.BackgroundColor = Color.FromHex("#D0D0D0");


            datosGrid.Children.Add(line, 1, 2);
            Grid.SetColumnSpan(line, 4);

            datosGrid.Children.Add(comentarios, 1, 2);
            Grid.SetColumnSpan(comentarios, 4);

            var comentariosAdicionales = new Label
            {
                Text = "Comentarios Adicionales",
                TextColor = Color.FromHex("#737373"),

            };
            datosGrid.Children.Add(comentariosAdicionales, 1, 1);
            Grid.SetColumnSpan(comentariosAdicionales, 4);

            var alterno = new Label
            {
                Text = "Por favor proporciona un correo o teléfono alterno para contactarte",
                TextColor = Color.FromHex("#737373"),
            };
            alterno.IsVisible = !alterno.IsVisible;

            switchdatos = new Switch();
            // When the switch is on, the send image moves to row 7, below the alternate email and
            // phone in row 5. When it is off, the image returns to row 5, where the fields are
            // hidden. The else-if branch covers every remaining case, because IsToggled is a bool.
            switchdatos.Toggled += (object sender, ToggledEventArgs e) =>
            {
                alterno.IsVisible = !alterno.IsVisible;
                correo.IsVisible = !correo.IsVisible;
                telefono.IsVisible = !telefono.IsVisible;
                if (switchdatos.IsToggled == true)
                {
                    datosGrid.Children.Add(enviarbtn, 2, 7);
                    Grid.SetColumnSpan(enviarbtn, 2);
                }
                else if (switchdatos.IsToggled == false)
                {
                    datosGrid.Children.Add(enviarbtn, 2, 5);
                    Grid.SetColumnSpan(enviarbtn, 2);
                }
            };
            datosGrid.Children.Add(switchdatos, 4, 3);
            Grid.SetColumnSpan(switchdatos, 1);

            var otrosdatosLabel = new Label
            {
                Text = "Utilizar otros datos de contacto",
                TextColor = Color.FromHex("#737373"),

            };
            datosGrid.Children.Add(otrosdatosLabel, 1, 3);
            Grid.SetColumnSpan(otrosdatosLabel, 3);

            datosGrid.Children.Add(alterno, 1, 4);
            Grid.SetColumnSpan(alterno, 4);


            datosGrid.Children.Add(correo, 1, 5);
            Grid.SetColumnSpan(correo, 2);


            datosGrid.Children.Add(telefono, 3, 5);
            Grid.SetColumnSpan(telefono, 2);

            datosGrid.Children.Add(enviarbtn, 2, 5);
            Grid.SetColumnSpan(enviarbtn, 2);

            var enviarTap = new TapGestureRecognizer();
            // Invalid input shows an alert and sends nothing. On a failed send, SendIncident has
            // already shown its own error alert, so this handler shows the popup only when the
            // result is not "Error".
            enviarTap.Tapped += async (object sender, EventArgs e) =>
            {

                if (ValidacionFormulario())
                {
                    sendIncidentResponse = await SendIncident();

                    if (sendIncidentResponse != "Error")
                    {
                        // this.Content is stackBtn. Darkening its background, together with
                        // shadeDark, dims the page behind the popup.
                        this.Content.BackgroundColor = Color.FromRgba(0, 0, 0, 0.4);
                        SContinuar.IsVisible = !SContinuar.IsVisible;
                        shadeDark.IsVisible = !shadeDark.IsVisible;
                        SEnviada.IsVisible = !SEnviada.IsVisible;


                    }
                }
                else
                {
                    await DisplayAlert("Alerta", "Favor de introducir los campos requeridos", "OK");
                }

            };
            enviarbtn.GestureRecognizers.Add(enviarTap);


            var stackLayout = new StackLayout
            {
                Children = {
                    infoGrid,
                    audioGrid,
                    datosGrid,
                }
            };

            // SEnviada has ten rows, with stretchable rows at the top and bottom that centre the
            // card vertically. Its columns use star widths 2:1:2:7:2:1:2, a total of 17. The white
            // card spans columns 1 to 5, and the continue image sits in the middle column at row
            // 7.
            SEnviada.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            SEnviada.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            SEnviada.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            SEnviada.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            SEnviada.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            SEnviada.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            SEnviada.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            SEnviada.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            SEnviada.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            SEnviada.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            SEnviada.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            SEnviada.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            SEnviada.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            SEnviada.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            SEnviada.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            SEnviada.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            SEnviada.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            BoxView boxfondo = new BoxView()
            {
                BackgroundColor = Color.White
            };
            Image image = new Image { Source = "like.png", Scale = .6, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };
            BoxView lineaSEnviada = new BoxView
            {
                HeightRequest = 0.1,
                Color = Color.Black
            };

            Image Continuar = new Image { Source = "continuar.png" };

            SEnviada.Children.Add(boxfondo, 1, 1);
            Grid.SetColumnSpan(boxfondo, 5);
            Grid.SetRowSpan(boxfondo, 8);
            SEnviada.Children.Add(image, 2, 2);
            SEnviada.Children.Add(tituloPopUp, 2, 2);
            Grid.SetColumnSpan(tituloPopUp, 3);
            SEnviada.Children.Add(lineaSEnviada, 2, 3);
            Grid.SetColumnSpan(lineaSEnviada, 3);
            SEnviada.Children.Add(mensajePopUp, 2, 5);
            Grid.SetColumnSpan(mensajePopUp, 3);
            SEnviada.Children.Add(Continuar, 3, 7);

            // All six children share the single cell and are drawn in the order they are added.
            // That order is the form, the loading shade, the indicator, the dark shade, the popup,
            // and the transparent button on top.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition (){Width=new GridLength(1, GridUnitType.Star)}
                },
                RowDefinitions =
                {
                    new RowDefinition (){Height=new GridLength(1, GridUnitType.Star)}
                }
            };

            grid.Children.Add(stackLayout, 0, 0);
            grid.Children.Add(shade, 0, 0);
            grid.Children.Add(indicator, 0, 0);
            grid.Children.Add(shadeDark, 0, 0);
            grid.Children.Add(SEnviada, 0, 0);
            grid.Children.Add(SContinuar, 0, 0);
            grid.BackgroundColor = Color.FromHex("#ffffff");

            var scroll = new ScrollView
            {
                Content = grid
            };

            // This fades the popup and then hides the overlays before going to the request list.
            // The hidden popup gets its opacity back for the next request.
            SContinuar.Clicked += async (object sender, EventArgs e) =>
            {
                await SEnviada.FadeTo(0, 100);
                this.Content.BackgroundColor = Color.FromHex("#ffffff");
                SContinuar.IsVisible = !SContinuar.IsVisible;
                shadeDark.IsVisible = !shadeDark.IsVisible;
                SEnviada.IsVisible = !SEnviada.IsVisible;
                SEnviada.Opacity = 1;
                await Navigation.PushModalAsync(new Solicitudes1());
            };

            var solicitudes = new Image { Source = "solicitudes.png", HorizontalOptions = LayoutOptions.Center };
            var perfil = new Image { Source = "perfil.png", HorizontalOptions = LayoutOptions.End };
            var home = new Image { Source = "home.png", HorizontalOptions = LayoutOptions.Start };
            var botonescondido = new Button
            {
                BackgroundColor = Color.Transparent,

            };


            // The bar is 75 units high, with fixed 30-unit margins on both sides. The remaining
            // width is split 1:3:3 between home, requests and profile.
            var botones = new Grid
            {
                BackgroundColor = Color.FromHex("#343434"),
                RowDefinitions =
    {
        new RowDefinition { Height = new GridLength (75) }
    },

                ColumnDefinitions =
    {
        new ColumnDefinition { Width = new GridLength (30) },
        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength (30) }
    }
            };
            botones.Children.Add(solicitudes, 2, 0);
            botones.Children.Add(perfil, 3, 0);
            botones.Children.Add(home, 1, 0);

            var goHome = new TapGestureRecognizer();
            // Each tap pushes a new modal page. Repeated navigation therefore adds modal pages
            // instead of returning to earlier ones.
            goHome.Tapped += (s, e) =>
            {
                Navigation.PushModalAsync(new PreviaHome());
            };
            home.GestureRecognizers.Add(goHome);

            var goSolicitud = new TapGestureRecognizer();
            goSolicitud.Tapped += (s, e) =>
            {
                Navigation.PushModalAsync(new Solicitudes1());
            };
            solicitudes.GestureRecognizers.Add(goSolicitud);

            var goPerfil = new TapGestureRecognizer();
            goPerfil.Tapped += (s, e) =>
            {
                Navigation.PushModalAsync(new Perfil1());
            };
            perfil.GestureRecognizers.Add(goPerfil);

            var stackBtn = new StackLayout
            {
                BackgroundColor = Color.FromHex("#ffffff"),
                Children = {
                    botones,
                    scroll
                }
            };

            this.Content = stackBtn;

            GetTiposSolicitud();
        }

        /// <summary>
        /// This animates the recording bar until the stop tap sets grabacionDetenida to 1. The loop
        /// only checks grabacionDetenida between animation pairs, so stopping takes effect after
        /// the current cycle, within roughly 750 ms. Calling it again resets grabacionDetenida to
        /// 0, which keeps any earlier loop running as well.
        /// </summary>
        public async void grabar(ProgressBar grabando, Image ok)
        {
            grabacionDetenida = 0;
            // Before the loop starts, an initial ramp takes 600 ms to raise the bar to 0.8.
            await grabando.ProgressTo(0.8, 600, Easing.SpringIn);
            // grabacionDetenida is shared with the stop tap. Setting it to 1 there is the only way
            // this loop ends.
            while (grabacionDetenida != 1)
            {
                await grabando.ProgressTo(0.4, 300, Easing.SpringOut);
                await grabando.ProgressTo(0.8, 450, Easing.SpringIn);
            }
            // After the stop, the bar completes to 1 in 50 ms and the check mark then scales in
            // over 200 ms.
            await grabando.ProgressTo(1, 50, Easing.Linear);
            await ok.ScaleTo(1, 200);
        }

        /// <summary>
        /// Animates the bar from 0 to 1 over 2000 ms, with no network call. The photo file is read
        /// and attached only later, in SendIncident. The three image flips depend on their state
        /// when the method is entered, but boxfoto and boxfoto2 are set directly, so they always
        /// end with boxfoto hidden.
        /// </summary>
        public async void SubirFoto(ProgressBar subiendo, Image ok, Image resubirbtn, Image agregado)
        {
            ok.Scale = 0;
            subiendo.Progress = 0;
            await subiendo.ProgressTo(1, 2000, Easing.Linear);
            ok.Scale = 0;
            await ok.ScaleTo(1, 200);
            agregado.IsVisible = !agregado.IsVisible;
            resubirbtn.IsVisible = !resubirbtn.IsVisible;
            borrarimagen.IsVisible = !borrarimagen.IsVisible;
            boxfoto.IsVisible = false;
            boxfoto2.IsVisible = true;
        }

        /// <summary>
        /// This looks up the ticketing user by the signed-in email and caches the id both in the
        /// field and in Settings. The email is escaped for the query. A null deserialization
        /// result would throw when reading id.
        /// </summary>
        async Task GetIdInvgate()
        {
            address = raizSwAppTickets + "user.by?email=" + Uri.EscapeDataString(correoUsuario);
            response = await clientInvgate.GetAsync(address);
            // Result blocks until the response body has been read, and an empty or failed lookup
            // ends in the caller's catch.
            json = response.Content.ReadAsStringAsync().Result;
            UserInvgate user = JsonConvert.DeserializeObject<UserInvgate>(json);

            idInvgate = user.id;
            Settings.IdInvgate = user.id;
        }

        /// <summary>
        /// Shows the loading overlay, loads the user's categories, fills catTiposSolicitud and then
        /// copies the names into the picker. This method is async void, so any failure has to be
        /// handled inside it. The catch hides the overlay by direct assignment, which ends hidden
        /// no matter where the failure occurred.
        /// </summary>
        public async void GetTiposSolicitud()
        {
            try
            {
                shade.IsVisible = !shade.IsVisible;
                indicator.IsRunning = !indicator.IsRunning;
                clientSolicitudes = new HttpClient();
                var authHeaderValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(authData));
                clientSolicitudes.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Basic", authHeaderValue);




                IEnumerable<UserCategory> catSolicitudes = await userCategoryService.SelectUserCategories();
                foreach (UserCategory tipos in catSolicitudes)
                {
                    catTiposSolicitud.Add(tipos.Hash.ToString(), tipos.Category);
                }


                // Names are added in the dictionary's enumeration order. OnTipoIndexChanged later
                // maps a name back to its key by matching the value.
                foreach (string valTipos in catTiposSolicitud.Values)
                {
                    tipo.Items.Add(valTipos);
                }


                // This second flip reverses the first one, hiding the shade and stopping the
                // indicator after a successful load.
                shade.IsVisible = !shade.IsVisible;
                indicator.IsRunning = !indicator.IsRunning;
            }
            catch (Exception)
            {
                shade.IsVisible = false;
                indicator.IsRunning = false;
                await DisplayAlert("Error", "Hubo un problema de conexión", "OK");
            }
        }

        /// <summary>
        /// Dims the tapped image to 75% opacity for 100 ms. Returning false from the timer callback
        /// makes it run only once.
        /// </summary>
        void OnCuentanosTapped(object sender, EventArgs args)
        {
            Image image = (Image)sender;
            image.Opacity = .75;

            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                image.Opacity = 1;
                return false;
            });
        }


        /// <summary>
        /// Looks up the key whose value equals the picked name. If two categories share a name, the
        /// first match wins. For example, with {"a1":"Red","b2":"Red"}, picking "Red" sets tipoHash
        /// to "a1". With no match, FirstOrDefault yields a default pair, so the key is null.
        /// </summary>
        void OnTipoIndexChanged(object sender, EventArgs args)
        {
            string selectedTipo = tipo.Items[tipo.SelectedIndex];

            tipoHash = catTiposSolicitud.FirstOrDefault(x => x.Value == selectedTipo).Key;
        }

        void OnMuestranosTapped(object sender, EventArgs args)
        {
            Image image = (Image)sender;
            image.Opacity = .75;

            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                image.Opacity = 1;
                return false;
            });
        }

        /// <summary>
        /// Any exception thrown by Grabar is discarded. The tap handlers therefore still change the
        /// controls and run the animation.
        /// </summary>
        public void IniciarGrabar()
        {
            try
            {
                miGrabacion.Grabar();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the bytes after the recorder is stopped. The result replaces any earlier recording
        /// held in upbytesSonido.
        /// </summary>
        public void Detener()
        {
            miGrabacion.Detener();
            upbytesSonido = miGrabacion.ReadAllBytes();
        }

        private async void subeFoto(object sender, EventArgs e)
        {
            // When the platform cannot pick photos, an alert is shown and the method returns
            // before opening the picker.
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {

                await DisplayAlert("No upload", "Picking a photo is not supported.", "OK");
                return;

            }
            var file = await CrossMedia.Current.PickPhotoAsync();
        }

        /// <summary>
        /// Opens the camera and saves the shot to the album as FotoTicket.jpg. It then stores the
        /// file path and shows the thumbnail. A cancelled capture returns a null file and leaves
        /// the previous path and thumbnail unchanged. Failures are logged through errorService and
        /// no alert is shown.
        /// </summary>
        private async void TomaFoto(object sender, EventArgs e)
        {

            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No Camera", "No camera available", "OK");
                    return;
                }

                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    SaveToAlbum = true,
                    Name = "FotoTicket.jpg"
                });


                if (file == null)
                    return;

                rutaFotoTomada = file.Path;

                // The stream factory calls file.GetStream each time the image source loads, so the
                // file has to stay readable at its path.
                agregado.Source = ImageSource.FromStream(() =>
                {
                    return file.GetStream();
                });


                agregado.IsVisible = true;
            }
            catch (Exception ex)
            {
                ErrorLog error = new ErrorLog(ex, "TomaFoto");
                await errorService.InsertError(error);
            }
        }


        /// <summary>
        /// SelectedIndex is -1 when nothing is selected, and that case leaves selectedSolicitudItem
        /// unchanged.
        /// </summary>
        void OnSolicitudIndexChanged(object sender, EventArgs args)
        {
            Picker picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            if (selectedIndex == -1)
            {
                return;
            }

            selectedSolicitudItem = picker.Items[selectedIndex];
        }

        /// <summary>
        /// Posts the request as multipart form data and returns either the response body or the
        /// string "Error". The overlay is toggled on here and toggled off near the end, on both
        /// outcomes. Any failure path is logged and alerted inside this method.
        /// </summary>
        async Task<string> SendIncident()
        {
            string url = rootUrl + "incident";
            string fileFoto = rutaFotoTomada;

            client = client ?? new HttpClient();
            var authHeaderValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(authData));
            // The authorization header is assigned again on each call, and the same reused client
            // then serves the custom-field posts as well.
            client.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Basic", authHeaderValue);

            string responsestr = string.Empty;
            shade.IsVisible = !shade.IsVisible;
            indicator.IsRunning = !indicator.IsRunning;
            MultipartFormDataContent content = new MultipartFormDataContent();


            var categoryID = new StringContent(tipoHash);
            var description = new StringContent("");
            // The description is HTML built from the saved user and location texts. Each value is
            // HtmlEncoded first, so a comment such as "a<b" is sent as "a&lt;b". With the switch
            // on, the alternate email and phone replace the signed-in email and the saved phone.
            if (switchdatos.IsToggled == true)
            {
                description = new StringContent("<b>Nombre:</b>" + WebUtility.HtmlEncode(nombreUsuario) + "<br /><b>Correo Alterno:</b>" + WebUtility.HtmlEncode(correo.Text) + "<br /><b>Telefono Alterno:</b>" + WebUtility.HtmlEncode(telefono.Text) + "<br /><b>País:</b>" + WebUtility.HtmlEncode(savedPaisTexto) + "<br /><b>Territorio:</b>" + WebUtility.HtmlEncode(savedTerritorioTexto) + "<br /><b>Ciudad:</b>" + WebUtility.HtmlEncode(savedCiudadTexto) + "<br /><b>Centro:</b>" + WebUtility.HtmlEncode(savedCentroTexto) + "<br /><b>Comentarios:</b>" + WebUtility.HtmlEncode(comentarios.Text));
            }
            else if (switchdatos.IsToggled == false)
            {
                description = new StringContent("<b>Nombre:</b>" + WebUtility.HtmlEncode(nombreUsuario) + "<br /><b>Correo:</b>" + WebUtility.HtmlEncode(correoUsuario) + "<br /><b>Telefono:</b>" + WebUtility.HtmlEncode(savedTelefono) + "<br /><b>País:</b>" + WebUtility.HtmlEncode(savedPaisTexto) + "<br /><b>Territorio:</b>" + WebUtility.HtmlEncode(savedTerritorioTexto) + "<br /><b>Ciudad:</b>" + WebUtility.HtmlEncode(savedCiudadTexto) + "<br /><b>Centro:</b>" + WebUtility.HtmlEncode(savedCentroTexto) + "<br /><b>Comentarios:</b>" + WebUtility.HtmlEncode(comentarios.Text));
            }

            // The type, priority and creator values are fixed and are the same for every
            // submission from this page.
            var typeID = new StringContent("1");
            var priorityID = new StringContent("2");
            var creatorID = new StringContent("1");
            // When the send tap reaches this point, ValidacionFormulario has already rejected a
            // null subject.
            var title = new StringContent(asunto.Text);
            try
            {
                if (string.IsNullOrEmpty(idInvgate))
                {
                    await GetIdInvgate();
                }
                var customerID = new StringContent(idInvgate);
                HttpResponseMessage response;

                // The photo is read through miBytes from the stored path. A null byte array skips
                // the attachment, but the request itself still goes out.
                if (fileFoto != null)
                {
                    byte[] photoArray = miBytes.ReadAllBytes(fileFoto);
                    if (photoArray != null)
                    {
                        ByteArrayContent bytesFoto = new ByteArrayContent(photoArray);
                        // The photo and the voice note use the same field name and are told apart
                        // by their file names.
                        content.Add(bytesFoto, "attachments[]", "FotoIncidente.jpg");
                    }
                }
                if (upbytesSonido != null)
                {
                    ByteArrayContent bytesSonido = new ByteArrayContent(upbytesSonido);
                    content.Add(bytesSonido, "attachments[]", "SonidoIncidente.wav");
                }

                content.Add(categoryID, "category_id");
                content.Add(description, "description");
                content.Add(typeID, "type_id");
                content.Add(priorityID, "priority_id");
                content.Add(creatorID, "creator_id");
                content.Add(title, "title");
                content.Add(customerID, "customer_id");



                response = await client.PostAsync(url, content);


                // Only status 200 counts as success, so any other status code, including other 2xx
                // codes, goes to the error branch.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    responsestr = response.Content.ReadAsStringAsync().Result;
                    TicketGenerado respuesta = JsonConvert.DeserializeObject<TicketGenerado>(responsestr);
                    IdSolicitudEnviada = respuesta.request_id;


                    // For example, a request_id of "57" gives the title "¡LA SOLICITUD #57\nSE
                    // ENVIÓ CORRECTAMENTE!", with the line break splitting it over two lines.
                    tituloPopUp.Text = "¡LA SOLICITUD #" + IdSolicitudEnviada + "\nSE ENVIÓ CORRECTAMENTE!";


                    // The location custom fields are sent one after another, and only after the ticket
                    // exists, because each call needs the returned request id. Their responses are not
                    // checked, so a field the API refuses does not turn the submission into an error.
                    await subirCustoms(IdSolicitudEnviada, idInvgate, "11", savedPaisHash);
                    await subirCustoms(IdSolicitudEnviada, idInvgate, "12", savedTerritorioHash);
                    await subirCustoms(IdSolicitudEnviada, idInvgate, "13", savedCiudadHash);
                    await subirCustoms(IdSolicitudEnviada, idInvgate, "14", savedCentroHash);
                    // The contact message is written back on every success, so the popup always
                    // shows this text afterwards.
                    mensajePopUp.Text = "Uno de nuestros expertos de soporte se pondrá en contacto.";
                }
                else
                {
                    responsestr = "Error";
                    // The response body of the refused request becomes the logged exception
                    // message. The log is tagged with the user id and name.
                    ErrorLog error = new ErrorLog(new Exception(await response.Content.ReadAsStringAsync()), "SendIncident");
                    error.LoggedUser = idInvgate + " - " + nombreUsuario;
                    await errorService.InsertError(error);
                
                }
            }
            catch (Exception ex)
            {
                // A failed lookup, post or reply is logged and reported like a refused request.
                responsestr = "Error";
                ErrorLog error = new ErrorLog(ex, "SendIncident");
                error.LoggedUser = idInvgate + " - " + nombreUsuario;
                await errorService.InsertError(error);
            }

            // This restores the loading overlay that was toggled on at the top of the method.
            shade.IsVisible = !shade.IsVisible;
            indicator.IsRunning = !indicator.IsRunning;

            // The send tap tests for this same "Error" string to decide whether to show the popup.
            if (responsestr == "Error")
            {
                await DisplayAlert("Error", "Favor de enviar la solicitud de nuevo.", "OK");
            }

            return responsestr;
        }

        /// <summary>
        /// Posts one custom-field value for an existing request, with the user as author and the
        /// value sent as values[0]. It uses the client created by SendIncident and returns the raw
        /// body, which the caller does not inspect.
        /// </summary>
        public async Task<string> subirCustoms(string IdSolicitudEnviada, string idInvgate, string campo, string valorCampo)
        {
            MultipartFormDataContent content = new MultipartFormDataContent();

            var autor = new StringContent(idInvgate);
            var tipoCampo = new StringContent(campo);
            var idSolicitud = new StringContent(IdSolicitudEnviada);
            var valor = new StringContent(valorCampo);
            content.Add(autor, "author_id");
            content.Add(tipoCampo, "custom_field_uid");
            content.Add(valor, "values[0]");
            content.Add(idSolicitud, "request_id");

            string urlCampo = rootUrl + "incident.custom_field";

            var response = await client.PostAsync(urlCampo, content);
            string mensajeCampo = response.Content.ReadAsStringAsync().Result;

            return mensajeCampo;
        }





        /// <summary>
        /// The form is valid only when the subject is non-null, a request type is picked, and at
        /// least one of voice note, photo or comments is present; empty comments count as missing.
        /// With none of the three the count reaches 3 and the result stays false. An empty subject
        /// string still counts as present, because only null is tested there.
        /// </summary>
        public bool ValidacionFormulario()
        {
            bool result = false;
            int faltantes = 0;
            if (asunto.Text == null)
            {
                result = false;
                return result;
            }
            if (tipo.SelectedIndex == -1)
            {
                result = false;
                return result;
            }
            if (upbytesSonido == null)
            {
                faltantes = faltantes + 1;
            }
            if (rutaFotoTomada == null)
            {
                faltantes = faltantes + 1;
            }
            if (string.IsNullOrEmpty(comentarios.Text))
            {
                faltantes = faltantes + 1;
            }
            // Each missing item adds one to the count. For example, a photo alone leaves the voice
            // note and comments missing, so the count is 2, which is below 3, and the form is
            // accepted.
            if (faltantes < 3)
            {
                result = true;
            }
            return result;
        }



    }
}
