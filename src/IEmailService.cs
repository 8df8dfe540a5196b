using System.Threading.Tasks;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    /// <summary>
    /// E-mail templates and sending; EmailService implements it.
    /// </summary>
    public interface IEmailService
    {
        Task<Email> SelectEmailTemplate(string template);
        Task<bool> InsertEmail(Email item);
    }
}
