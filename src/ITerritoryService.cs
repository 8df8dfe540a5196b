using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    /// <summary>
    /// Territories of a country; TerritoryService implements it.
    /// </summary>
    public interface ITerritoryService
    {
        Task<IEnumerable<Territory>> SelectTerritories(int countryId, int active);
    }
}
