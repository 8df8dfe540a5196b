using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    /// <summary>
    /// Request types; UserCategoryService implements it.
    /// </summary>
    public interface IUserCategoryService
    {
        Task<IEnumerable<UserCategory>> SelectUserCategories();
    }
}
