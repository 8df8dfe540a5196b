using System.Threading.Tasks;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    /// <summary>
    /// Activation codes; UserActivationService implements it.
    /// </summary>
    public interface IUserActivationService
    {
        Task<string> ValidateUserActivationCode(string email, int code);
        Task<bool> InsertUserActivation(UserActivation item);
    }
}
