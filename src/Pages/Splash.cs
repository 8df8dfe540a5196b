/*
 * Chooses the first screen from saved settings: it pushes PreviaHome modally when a stored name
 * exists, and otherwise pushes Tutorial1.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Pages
{
	public class Splash : ContentPage
	{
		
		public Splash ()
		{			

			string nombre = Helpers.Settings.Nombre;
			string idInvgate = Helpers.Settings.IdInvgate;
			
			if (nombre != null)
			{
				Navigation.PushModalAsync(new PreviaHome());
			}
			else 
			{
				Navigation.PushModalAsync(new Tutorial1());
			}
		}
	}
}
