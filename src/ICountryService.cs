using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    /// <summary>
    /// Countries of the tickets API; CountryService implements it.
    /// </summary>
    public interface ICountryService
    {
        Task<IEnumerable<Country>> SelectCountries(int active);
    }
}
