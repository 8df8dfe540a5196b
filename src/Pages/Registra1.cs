/*
 * Drives a two-step sign-up screen: the user enters an email, the domain is checked, and a random
 * four-digit activation code is stored and emailed; then the user types that code, which is
 * checked before moving on to the Datos1 page. Every control is built once in the constructor and
 * each step is shown by flipping IsVisible and IsEnabled on a fixed set of controls. The step
 * reached is saved in Helpers.Settings so a reopened page starts at the code step. getValor and
 * getValorForm are separate string helpers that pull one attribute value out of a delimited
 * response.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Plugin.Settings;
using Xamarin.Forms;
namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Pages
{
    public class Registra1 : ContentPage
    {
        /// <summary>
        /// Resolved through DependencyService in the constructor; the handlers and
        /// CreateRegistrationEmail call these, so they must be set before any button can be
        /// pressed.
        /// </summary>
        IEmailService emailService;
        IUserDomainService userDomainService;
        IUserActivationService userActivationService;

        /// <summary>
        /// Transparent button placed over the lapiz image in the header, so tapping the image goes
        /// back to editing the email.
        /// </summary>
        Button editar = new Button { BackgroundColor = Color.Transparent };
        Entry correo = new Entry {
            Placeholder = "Ingresa tu correo",
            PlaceholderColor = Color.FromHex("#737373"),
            TextColor = Color.FromHex("#737373"),
            Keyboard = Keyboard.Email
        };
        Entry codigo = new Entry
        {
            Placeholder = "Ingresa tu código",
            PlaceholderColor = Color.FromHex("#737373"),
            TextColor = Color.FromHex("#737373"),
            Keyboard = Keyboard.Numeric
        };
        /// <summary>
        /// btn and btncodigo are both transparent and share grid cell (3,4) with the btnSig image;
        /// only one of them is visible at a time, and that one decides what the tap does.
        /// </summary>
        Button btn = new Button { BackgroundColor = Color.Transparent };
        Button btncodigo = new Button { BackgroundColor = Color.Transparent };
        Label reenviar = new Label {
            Text = "Presiona aquí para reenviar tu código",
            TextColor = Color.FromHex("#737373"),
            HorizontalOptions = LayoutOptions.Center
        };
        Button reenviarbtn = new Button { BackgroundColor = Color.Transparent };

        Image dot1 = new Image
        {
            Source = "dot1.png",
            Opacity = 0,
            Scale = 0.4
        };
        Image dot2 = new Image
        {
            Source = "dot2.png",
            Opacity = 0,
            Scale = 0.4
        };
        Image dot3 = new Image
        {
            Source = "dot3.png",
            Opacity = 0,
            Scale = 0.4
        };
        /// <summary>
        /// Semi-white overlay with the spinner, shown while a service call is running; its
        /// visibility is flipped once before and once after each call, so the two flips must stay
        /// paired.
        /// </summary>
        BoxView shade = new BoxView()
        {
            BackgroundColor = Color.FromRgba(255, 255, 255, 0.7)
        };


        /// <summary>
        /// Confirmation image shown over shadeDark after the code email is sent; VContinuar covers
        /// the same area to dismiss it.
        /// </summary>
        Image validamos = new Image
        {
            Source = "validamos.png",
            Opacity = 0,
        };

        BoxView shadeDark = new BoxView()
        {
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.4)
        };
        string address = string.Empty;
        /// <summary>
        /// Holds the raw text of the last code submitted in btncodigo's handler.
        /// </summary>
        string codigoVerificador = string.Empty;
        /// <summary>
        /// Always visible, so it only shows motion while IsRunning is true; IsRunning starts false
        /// and is flipped in step with shade.
        /// </summary>
        ActivityIndicator indicator = new ActivityIndicator
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            IsVisible = true,
            Color = Color.Green
        };
        public Registra1()
        {
            emailService = DependencyService.Get<IEmailService>();
            userDomainService = DependencyService.Get<IUserDomainService>();
            userActivationService = DependencyService.Get<IUserActivationService>();
            // Controls start with IsVisible true, so flipping it here hides the overlays and
            // confirmation image until they are needed.
            shade.IsVisible = !shade.IsVisible;
            validamos.IsVisible = !validamos.IsVisible;
            shadeDark.IsVisible = !shadeDark.IsVisible;

            // Resends the code to whatever the email box holds now, with the overlay shown during
            // the call; the true/false result is not shown to the user.
            reenviarbtn.Clicked += async (object sender, EventArgs e) => {
                shade.IsVisible = !shade.IsVisible;
                indicator.IsRunning = !indicator.IsRunning;
                await CreateRegistrationEmail(correo.Text);
                shade.IsVisible = !shade.IsVisible;
                indicator.IsRunning = !indicator.IsRunning;
            };

            // Hides everything that belongs to the code step. From here on, the same nine flips in
            // VContinuar, editar and the restore block move the screen between the email step and
            // the code step.
            reenviar.IsVisible = !reenviar.IsVisible;
            reenviarbtn.IsVisible = !reenviarbtn.IsVisible;
            editar.IsVisible = !editar.IsVisible;
            codigo.IsVisible = !codigo.IsVisible;
            btncodigo.IsVisible = !btncodigo.IsVisible;
            // The page's own IsVisible is true at this point, so !IsVisible starts these controls
            // hidden.
            Image lapiz = new Image
            {
                Source = "atras.png",
                IsVisible = !IsVisible,
                HorizontalOptions = LayoutOptions.Start
            };
            Image sobre = new Image
            {
                Source = "mail.png",
            };
            Image llave = new Image
            {
                Source = "codigo.png",
                IsVisible = !IsVisible,
            };
            Image btnSig = new Image
            {
                Source = "BtnSig.png",
            };
            Label correoinvalido = new Label
            {
                Text = "Dominio no válido.\nFavor de enviar un correo a soporte@helpdesk.example para asistirle",
                TextColor = Color.Red,
                FontSize = 10,
                VerticalOptions = LayoutOptions.Start
            };
            Label codigoinvalido = new Label
            {
                Text = "Código inválido",
                FontSize = 10,
                TextColor = Color.Red,
                VerticalOptions = LayoutOptions.Start
            };


            Button VContinuar = new Button
            {
                BackgroundColor = Color.Transparent,
                IsVisible = !IsVisible
            };



            // Grid of 8 rows by 7 columns with star sizing; shade and shadeDark span all of it so
            // they cover the whole form.
            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(2, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(2, GridUnitType.Star)},


                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(2, GridUnitType.Star)},

                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(5, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star)},
                }
            };

            grid.Children.Add(sobre, 1, 1);
            grid.Children.Add(correo, 2, 1);
            grid.Children.Add(llave, 1, 2);
            grid.Children.Add(codigo, 2, 2);
            grid.Children.Add(btnSig, 3, 4);
            grid.Children.Add(btn, 3, 4);
            grid.Children.Add(btncodigo, 3, 4);
            grid.Children.Add(reenviar, 1, 6);
            grid.Children.Add(reenviarbtn, 1, 6);
            Grid.SetColumnSpan(reenviarbtn, 5);
            Grid.SetColumnSpan(reenviar, 5);
            Grid.SetColumnSpan(correo, 4);
            Grid.SetColumnSpan(codigo, 4);
            grid.Children.Add(shade, 0, 0);
            Grid.SetColumnSpan(shade, 7);
            Grid.SetRowSpan(shade, 8);
            grid.Children.Add(indicator, 3, 3);
            grid.Children.Add(shadeDark, 0, 0);
            Grid.SetColumnSpan(shadeDark, 7);
            Grid.SetRowSpan(shadeDark, 8);
            grid.Children.Add(validamos, 1, 0);
            Grid.SetRowSpan(validamos, 5);
            Grid.SetColumnSpan(validamos, 5);
            grid.Children.Add(VContinuar, 1, 0);
            Grid.SetRowSpan(VContinuar, 5);
            Grid.SetColumnSpan(VContinuar, 5);
            grid.BackgroundColor = Color.FromHex("#ffffff");

            // Email step: an empty box shows a message; otherwise the domain is checked, then
            // CreateRegistrationEmail runs, and only if it succeeds is the step saved as
            // RegistroPasoDos and the confirmation shown.
            btn.Clicked += async (object sender, EventArgs args) => {
                var correoUsuario = correo.Text;
                if (correo.Text == null || correo.Text == "")
                {
                    correoinvalido.Text = "Ingresa tu correo electrónico.";
                    grid.Children.Add(correoinvalido, 1, 2);
                    Grid.SetColumnSpan(correoinvalido, 5);
                }
                else {
                    shade.IsVisible = !shade.IsVisible;
                    indicator.IsRunning = !indicator.IsRunning;
                    correoUsuario = correo.Text;
                    // The service answers with a string, and only the exact text "true" counts as
                    // a valid domain.
                    if (await userDomainService.ValidateUserDomainEmail(correoUsuario) == "true")
                    {
                        // The email is stored before the code is sent, so the restore block can
                        // refill the box even if the app is closed at this point.
                        Helpers.Settings.CorreoUsuario = correoUsuario;
                        correoinvalido.Text = "";
                        var email = await CreateRegistrationEmail(correoUsuario);
                        if (email)
                        {
                            Helpers.Settings.EstadoRegistro = "RegistroPasoDos";
                            correoinvalido.IsVisible = !correoinvalido.IsVisible;
                            // Content is the StackLayout set at the end of the constructor;
                            // handlers only run after construction, so it is already assigned
                            // here.
                            Content.BackgroundColor = Color.FromRgba(0, 0, 0, 0.4);
                            VContinuar.IsVisible = !VContinuar.IsVisible;
                            shadeDark.IsVisible = !shadeDark.IsVisible;
                            validamos.IsVisible = !validamos.IsVisible;
                            await validamos.FadeTo(1, 300);

                        }
                        else
                        {
                            correoinvalido.Text = "Hubo un problema de conexión";
                            grid.Children.Add(correoinvalido, 1, 2);
                            Grid.SetColumnSpan(correoinvalido, 5);
                        }

                    }
                    else
                    {
                        correoinvalido.Text = "Correo o Dominio no válido.\nFavor de enviar un correo a soporte@helpdesk.example para asistirle";
                        grid.Children.Add(correoinvalido, 1, 2);
                        Grid.SetColumnSpan(correoinvalido, 5);
                    }
                    // Reached on both the success and the failure branch, so the overlay and
                    // spinner always turn off again.
                    shade.IsVisible = !shade.IsVisible;
                    indicator.IsRunning = !indicator.IsRunning;
                }
            };

            // Closes the confirmation after a 100 ms fade, then applies the nine flips that move
            // the form from the email step to the code step.
            VContinuar.Clicked += async (object sender, EventArgs e) => {
                await validamos.FadeTo(0, 100);
                Content.BackgroundColor = Color.FromHex("#ffffff");
                VContinuar.IsVisible = !VContinuar.IsVisible;
                shadeDark.IsVisible = !shadeDark.IsVisible;
                validamos.IsVisible = !validamos.IsVisible;
                correo.IsEnabled = !correo.IsEnabled;
                btn.IsVisible = !btn.IsVisible;
                btncodigo.IsVisible = !btncodigo.IsVisible;
                codigo.IsVisible = !codigo.IsVisible;
                llave.IsVisible = !llave.IsVisible;
                lapiz.IsVisible = !lapiz.IsVisible;
                editar.IsVisible = !editar.IsVisible;
                reenviar.IsVisible = !reenviar.IsVisible;
                reenviarbtn.IsVisible = !reenviarbtn.IsVisible;
            };

            // Applies the same nine flips as VContinuar, so tapping the back image while in the
            // code step returns to the email step.
            editar.Clicked += (object sender, EventArgs e) => {
                correo.IsEnabled = !correo.IsEnabled;
                btn.IsVisible = !btn.IsVisible;
                btncodigo.IsVisible = !btncodigo.IsVisible;
                codigo.IsVisible = !codigo.IsVisible;
                llave.IsVisible = !llave.IsVisible;
                lapiz.IsVisible = !lapiz.IsVisible;
                editar.IsVisible = !editar.IsVisible;
                reenviar.IsVisible = !reenviar.IsVisible;
                reenviarbtn.IsVisible = !reenviarbtn.IsVisible;
            };

            // Dark header strip: fixed 15-unit rows and 30-unit side columns, with the logo and
            // the back image in the middle row.
            var grid2 = new Grid
            {
                BackgroundColor = Color.FromHex("#343434"),
                RowDefinitions = 
                {
                    new RowDefinition { Height = new GridLength(15)},
                    new RowDefinition { Height = new GridLength(15)},
                    new RowDefinition { Height = new GridLength(15)},
                    },
                ColumnDefinitions =
                    {
                    new ColumnDefinition { Width = new GridLength(30) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(30) }
                    }
                    
            };

            Image logo = new Image
            {
                Source = "logoazul.png",
                HorizontalOptions = LayoutOptions.End
            };

            grid2.Children.Add(logo, 2, 1);
            grid2.Children.Add(lapiz, 1, 1);
            grid2.Children.Add(editar, 1, 0);
            // Spans all three header rows so the tap target is taller than the back image.
            Grid.SetRowSpan(editar, 3);

            // Code step: text that is null or not an int shows the error without calling the
            // service; otherwise the service result decides between the error and a modal push to
            // Datos1.
            btncodigo.Clicked += async (object sender, EventArgs e) =>
            {
                shade.IsVisible = !shade.IsVisible;
                indicator.IsRunning = !indicator.IsRunning;
                var email = correo.Text;
                codigoVerificador = codigo.Text;
                int codigoNumero;
                // int.TryParse rejects letters and blanks, so only an integer is sent to
                // ValidateUserActivationCode.
                if (codigo.Text == null || !int.TryParse(codigoVerificador, out codigoNumero))
                {
                    grid.Children.Add(codigoinvalido, 2, 3);
                    Grid.SetColumnSpan(codigoinvalido, 3);
                }
                else if (await userActivationService.ValidateUserActivationCode(email, codigoNumero) == "true")
                {
                    codigoinvalido.IsVisible = !codigoinvalido.IsVisible;
                    await Navigation.PushModalAsync(new Datos1());
                }
                else
                {
                    grid.Children.Add(codigoinvalido, 2, 3);
                    Grid.SetColumnSpan(codigoinvalido, 3);
                }
                shade.IsVisible = !shade.IsVisible;
                indicator.IsRunning = !indicator.IsRunning;
            };

            // Restores an interrupted sign-up: after a code was sent earlier, the page opens
            // already in the code step with the saved email filled in and locked.
            if (Helpers.Settings.EstadoRegistro == "RegistroPasoDos")
            {
                correo.Text = Helpers.Settings.CorreoUsuario;
                correo.IsEnabled = !correo.IsEnabled;
                btn.IsVisible = !btn.IsVisible;
                btncodigo.IsVisible = !btncodigo.IsVisible;
                codigo.IsVisible = !codigo.IsVisible;
                llave.IsVisible = !llave.IsVisible;
                lapiz.IsVisible = !lapiz.IsVisible;
                editar.IsVisible = !editar.IsVisible;
                reenviar.IsVisible = !reenviar.IsVisible;
                reenviarbtn.IsVisible = !reenviarbtn.IsVisible;
            }

            StackLayout stack = new StackLayout
            {
                BackgroundColor = Color.FromHex("#ffffff"),
                Children = { grid2, grid }
            };
            Content = stack;
        }


        /// <summary>
        /// Splits response on '|' and, for each piece that contains atributo anywhere, keeps the
        /// text after the last '=' with single quotes trimmed. A later match overwrites an earlier
        /// one, and no match returns an empty string. Example: "nombre='A'|area='B'" with "area"
        /// gives B.
        /// </summary>
        public string getValor(string response, string atributo)
        {
            try
            {
                string value = "";
                var conjunto = response.Split('|');
                foreach (string par in conjunto)
                {
                    if (par.Trim() != "|" && par.IndexOf(atributo) != -1)
                    {
                        var valor = par.Substring(par.LastIndexOf('=') + 1);

                        // For these three attributes only the part after the last '&' is kept, and
                        // the value becomes empty when there is no '&'. Example:
                        // "extensionAttribute12=x&y" gives y.
                        if (atributo == "extensionAttribute14" || atributo == "extensionAttribute12" || atributo == "extensionAttribute13")
                        {
                            if (valor.LastIndexOf('&') + 1 != 0)
                            {
                                valor = valor.Substring(valor.LastIndexOf('&') + 1);
                            }
                            else
                            {
                                valor = "";
                            }

                        }

                        value = valor.Trim('\'');

                    }

                }

                return value;
            }

            catch (Exception ex)
            {
                // Any exception, such as a null response, returns the prefix followed by the
                // exception text instead of throwing, so callers get a string either way.
                return "Err11-" + ex.ToString();
            }

        }

        /// <summary>
        /// Returns true only when the template loaded, the activation record was saved and the
        /// email insert succeeded. The record is saved before the email, so a code that reaches the
        /// user can already be checked.
        /// </summary>
        public async Task<bool> CreateRegistrationEmail(string correoUsuario)
        {
            var templateEmail = await emailService.SelectEmailTemplate(Helper.ModuleKey);
            // A template that could not be read has no body: no code is stored or sent.
            if (templateEmail.Body == null)
            {
                return false;
            }
            templateEmail.AddressesTO = correoUsuario;
            templateEmail.ModuleKey = Helper.ModuleKey;
            int code;
            using (var rng = RandomNumberGenerator.Create())
            {
                var bytes = new byte[4];
                rng.GetBytes(bytes);
                // The remainder of the random UInt32 by 8999 lies in 0–8998, so the code is always
                // four digits, 1000–9998. Example: 20000 % 8999 = 2002, giving 3002.
                code = 1000 + (int)(BitConverter.ToUInt32(bytes, 0) % 8999);
            }
            // Puts the numeric code in place of the [ACTIVATION_CODE] placeholder in the template
            // body.
            templateEmail.Body = templateEmail.Body.Replace("[ACTIVATION_CODE]", code.ToString());
            // The stored record pairs the same code and email that btncodigo later passes to
            // ValidateUserActivationCode.
            var user = new UserActivation { Code = code, Email = correoUsuario, Creado = DateTime.Now };
            var insert = await userActivationService.InsertUserActivation(user);
            if (insert)
            {
                return await emailService.InsertEmail(templateEmail);
            }
            // Here insert is false, so a failed save returns false and no email is created.
            return insert;

        }



        /// <summary>
        /// Works like getValor but splits pieces on ';' and takes the text after the last '*', with
        /// no special handling for any attribute. Example: "tipo*'C';id*'7'" with "id" gives 7.
        /// </summary>
        public string getValorForm(string response, string atributo)
        {
            try
            {
                string value = "";
                var conjunto = response.Split(';');
                foreach (string par in conjunto)
                {
                    if (par.Trim() != ";" && par.IndexOf(atributo) != -1)
                    {
                        var valor = par.Substring(par.LastIndexOf('*') + 1);

                        value = valor.Trim('\'');

                    }

                }

                return value;
            }

            catch (Exception ex)
            {
                // Failures are returned as text with their own prefix, which tells them apart from
                // getValor's errors.
                return "Err12-" + ex.ToString();
            }

        }
    }
}
