namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.Models
{
    /// <summary>
    /// The help-desk API's answer to a new ticket: its number.
    /// </summary>
    public class TicketGenerado
    {
        public string request_id { get; set; }
    }
}
