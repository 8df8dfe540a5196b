using System.Threading.Tasks;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    /// <summary>
    /// E-mail domain check; UserDomainService implements it.
    /// </summary>
    public interface IUserDomainService
    {
        Task<string> ValidateUserDomainEmail(string email);
    }
}
