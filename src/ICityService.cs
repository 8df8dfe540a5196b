using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    /// <summary>
    /// Cities of a territory; CityService implements it.
    /// </summary>
    public interface ICityService
    {
        Task<IEnumerable<City>> SelectCities(int countryId, int territoryId, int active);
    }
}
