/*
 * Builds a code-only Xamarin.Forms home page with a dark top bar of three tappable icons and a
 * body of three stacked images. The constructor creates the images, then attaches a tap gesture to
 * four of them, and each tap pushes a newly built page modally. It then places the icons and
 * images in two grids and stacks them as the page content. The four handler methods at the end
 * push the same four pages as the tap handlers.
 */
using System;
using Xamarin.Forms; 

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Pages 
{ 
  public class PreviaHome : ContentPage   
  {

    public PreviaHome()
    {

// Scale is a render transform, so the logo draws at half size but keeps the layout space of its
// full-size row cell.
Image logoPrevia = new Image      
{         
   Source = "LogoPrevia.png", 
   Scale = 0.5 
  }; 

Image enviaPrevia = new Image      
{          
   Source = "EnviaPrevia.png" 
  }; 

 Image clickPrevia = new Image       
{                  Source = "ClickPrevia.png" 
  }; 
  Image solicitudes = new Image       
{                  Source = "solicitudes.png", 
  HorizontalOptions= LayoutOptions.Center
  }; 
  Image perfil = new Image       
{                  Source = "perfil.png", 
  HorizontalOptions= LayoutOptions.End
  }; 
  Image home = new Image       
{                  Source = "home.png", 
  HorizontalOptions= LayoutOptions.Start
  }; 
  // Each tap builds a new page instance. Tapping home pushes another PreviaHome on top of the
  // current one, so repeated taps keep stacking modal pages.
  var goHome = new TapGestureRecognizer(); 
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


 var goNuevaSolicitud = new TapGestureRecognizer(); 
    goNuevaSolicitud.Tapped += (s, e) =>  
    { 
        Navigation.PushModalAsync(new Ticket1()); 
    }; 
    
    // Only clickPrevia gets a tap handler in the body; the logo and enviaPrevia images do not
    // respond to taps.
    clickPrevia.GestureRecognizers.Add(goNuevaSolicitud); 
    // The two 30-unit columns pad the edges and the rest is split 1:3:3. On a 390-wide screen the
    // remaining 330 gives about 47 for home and about 141 each for solicitudes and perfil.
    Grid grid_principal = new Grid  
  {  
           BackgroundColor=Color.FromHex("#343434"), 
           RowDefinitions = 
           { 
               new RowDefinition { Height = new GridLength(75)} 
           }, 
           ColumnDefinitions =  
           { 
               new ColumnDefinition { Width = new GridLength(30) }, 
               new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, 
               new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },      
               new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },               
               new ColumnDefinition { Width = new GridLength(30) }, 
           }, 
          
           Children = { 
                            {solicitudes, 2, 0 }, 
                            {perfil, 3, 0 }, 
                            {home, 1,0}, 
                             } 
 }; 
 // The three star rows split the height equally, giving logo, message and tappable image one third
 // each.
 Grid grid2 = new Grid  
{  
           RowDefinitions = 
           { 
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                   
           }, 
           ColumnDefinitions =  
           { 
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
           }, 
          Children = { 
                            {logoPrevia, 0, 0 }, 
                            {enviaPrevia, 0, 1 }, 
                            {clickPrevia, 0,2}
                             }, 
            VerticalOptions=LayoutOptions.FillAndExpand
          }; 

           ScrollView scroll = new ScrollView(); 
           scroll.Content = grid2; 




// The top bar is added before grid2, so the navigation bar renders above the body.
StackLayout sl = new StackLayout();
sl.Children.Add(grid_principal);
sl.Children.Add(grid2);
Content = sl; 

}   

/// <summary>
/// These methods take (object, EventArgs), so they can be attached to Button.Clicked. Each one
/// pushes the same page as the matching tap handler in the constructor.
/// </summary>
void OnInicioClicked(object s, EventArgs e) 
{ 

        Navigation.PushModalAsync(new PreviaHome()); 
} 
void OnSolicitudesClicked(object s, EventArgs e) 
{
    Navigation.PushModalAsync(new Solicitudes1()); 
} 
void OnPerfilClicked(object s, EventArgs e) 
{ 
        Navigation.PushModalAsync(new Perfil1()); 
} 
void OnNuevaSolicitudClicked(object s, EventArgs e) 
{ 

        Navigation.PushModalAsync(new Ticket1()); 
 
} 
}
}
