using System;
using Xamarin.Forms; 

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Pages 
{ 
  /// <summary>
  /// Home page built entirely in code: a dark five-column top bar with three navigation icons,
  /// followed by a three-row column of logo and pictures.
  /// </summary>
  public class PreviaHome : ContentPage   
  {

    public PreviaHome()
    {

Image image = new Image      
{         
   Source = "LogoPrevia.png", 
   Scale = 0.5 
  }; 

Image img2 = new Image      
{          
   Source = "EnviaPrevia.png" 
  }; 

 Image img3 = new Image       
{                  Source = "ClickPrevia.png" 
  }; 
  Image img4 = new Image       
{                  Source = "solicitudes.png", 
  HorizontalOptions= LayoutOptions.Center
  }; 
  Image img5 = new Image       
{                  Source = "perfil.png", 
  HorizontalOptions= LayoutOptions.End
  }; 
  Image img6 = new Image       
{                  Source = "home.png", 
  HorizontalOptions= LayoutOptions.Start
  }; 
  // Each tap pushes a new modal page and never pops, so repeated taps stack pages; tapping home
  // stacks another copy of this page rather than returning to it.
  var t1 = new TapGestureRecognizer(); 
    t1.Tapped += (s, e) =>  
    { 
        Navigation.PushModalAsync(new PreviaHome()); 
    }; 
    img6.GestureRecognizers.Add(t1); 

 var t2 = new TapGestureRecognizer(); 
    t2.Tapped += (s, e) =>  
    { 
        Navigation.PushModalAsync(new Solicitudes1()); 
    }; 
    img4.GestureRecognizers.Add(t2); 

 var t3 = new TapGestureRecognizer(); 
    t3.Tapped += (s, e) =>  
    { 
        Navigation.PushModalAsync(new Perfil1()); 
    }; 
    img5.GestureRecognizers.Add(t3); 


 // Only the third picture opens the new-request form; the logo and the second picture take no
 // taps.
 var t4 = new TapGestureRecognizer(); 
    t4.Tapped += (s, e) =>  
    { 
        Navigation.PushModalAsync(new Ticket1()); 
    }; 
    
    img3.GestureRecognizers.Add(t4); 
    // Fixed 30-unit margins flank the icons; the middle width splits 1:3:3, so home gets one
    // seventh and the others three sevenths each.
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
                            {img4, 2, 0 }, 
                            {img5, 3, 0 }, 
                            {img6, 1,0}, 
                             } 
 }; 
 // Three equal star rows give the logo and both pictures one third of the remaining height each.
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
                            {image, 0, 0 }, 
                            {img2, 0, 1 }, 
                            {img3, 0,2}
                             }, 
            VerticalOptions=LayoutOptions.FillAndExpand
          }; 

           // This scroll view is never placed on the page; grid2 is added to the stack directly
           // below.
           ScrollView scroll = new ScrollView(); 
           scroll.Content = grid2; 




StackLayout sl = new StackLayout();
sl.Children.Add(grid_principal);
sl.Children.Add(grid2);
Content = sl; 

}   

/// <summary>
/// These handlers repeat the tap navigation above and are not attached to anything here.
/// </summary>
void OnButtonClicked1(object s, EventArgs e) 
{ 

        Navigation.PushModalAsync(new PreviaHome()); 
} 
void OnButtonClicked0(object s, EventArgs e) 
{
    Navigation.PushModalAsync(new Solicitudes1()); 
} 
void OnButtonClicked2(object s, EventArgs e) 
{ 
        Navigation.PushModalAsync(new Perfil1()); 
} 
void OnButtonClicked3(object s, EventArgs e) 
{ 

        Navigation.PushModalAsync(new Ticket1()); 
 
} 
}
}
