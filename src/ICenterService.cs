using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    /// <summary>
    /// Centers of a city; CenterService implements it.
    /// </summary>
    public interface ICenterService
    {
        Task<IEnumerable<Center>> SelectCenters(int countryId, int territoryId, int cityId);
    }
}
