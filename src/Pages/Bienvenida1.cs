/*
 * Welcome screen shown before registration: a logo and a sign-up image on a blue background.
 * Building the page resets Settings.UsrRegistrado to false. Tapping the image stores the first
 * registration step in Settings.EstadoRegistro and opens Registra1 modally. App reads that same
 * setting at launch and reopens Registra1 when Nombre is still empty.
 */
using System;
using Xamarin.Forms;
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Helpers;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Pages
{
    public class Bienvenida1 : ContentPage
    {
        public Bienvenida1()
        {

            Settings.UsrRegistrado = false;
            Image ImgLogo = new Image
            {
                Source = "logo.png",
                Scale = 0.5
            };

            // The button has no click handler of its own; taps are taken by the image laid over
            // it.
            Button btnRegistrate = new Button
            {
                BackgroundColor = Color.Transparent,
            };
            Image ImgBoton = new Image
            {
                Source = "BtnRegistrate.png",
            };



            // The row stars 5:3:1:1:5 total 15, so the logo row gets 3/15, or 20%, of the height
            // and the button row gets 1/15. The middle column gets half the width, 2 of 1+2+1.
            Grid gridPrincipal = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(3, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Star)}

                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
                }
            };

            gridPrincipal.Children.Add(ImgLogo, 0, 1);
            gridPrincipal.Children.Add(btnRegistrate, 1, 3);
            // Because it is added after the button in the same cell (column 1, row 3), the image
            // is drawn on top of it.
            gridPrincipal.Children.Add(ImgBoton, 1, 3);


            Grid.SetColumnSpan(ImgLogo, 3);




            StackLayout slPrincipal = new StackLayout
            {
                BackgroundColor = Color.FromHex("#0f75bd"),
                Children =
                {
                    gridPrincipal
                }
            };


            Content = slPrincipal;

            var tapImgSignUp = new TapGestureRecognizer();
            tapImgSignUp.Tapped += OnRegistrateTapped;
            ImgBoton.GestureRecognizers.Add(tapImgSignUp);
        }

        void OnRegistrateTapped(object s, EventArgs e){
            Settings.EstadoRegistro = "RegistroPasoUno";
            // The push is not awaited, so the handler returns before the page appears.
            Navigation.PushModalAsync(new Registra1());
        }
    }
}
