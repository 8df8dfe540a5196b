using System.Threading.Tasks;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    /// <summary>
    /// Error log; ErrorService implements it.
    /// </summary>
    public interface IErrorService
    {
        Task<bool> InsertError(ErrorLog item);
    }
}
