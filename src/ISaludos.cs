namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    /// <summary>
    /// A platform service that Ticket1 fetches and does not call.
    /// </summary>
    public interface ISaludos
    {
    }
}
