/*
 * Builds the first-run page, a logo image on a blue stack layout. A tap gesture on the image
 * pushes the welcome page Bienvenida1 over it.
 */
using System;
using Xamarin.Forms;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Pages
{
    /// <summary>
    /// First-run page; a tap on its image opens the welcome page.
    /// </summary>
    public class Tutorial1 : ContentPage
    {
        public Tutorial1()
        {
            Image ImgLogo = new Image
            {
                Source = "logo.png"
            };

            var tapImgLogo = new TapGestureRecognizer();
            tapImgLogo.Tapped += OnLogoTapped;
            ImgLogo.GestureRecognizers.Add(tapImgLogo);

            Content = new StackLayout
            {
                BackgroundColor = Color.FromHex("#0f75bd"),
                Children =
                {
                    ImgLogo
                }
            };
        }

        void OnLogoTapped(object s, EventArgs e){
            // This is pushed as a modal, so Bienvenida1 goes onto the modal stack above this page,
            // which stays underneath it.
            Navigation.PushModalAsync(new Bienvenida1());
        }
    }
}
