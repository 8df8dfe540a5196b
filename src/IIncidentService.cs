using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    /// <summary>
    /// A user's tickets; IncidentService implements it.
    /// </summary>
    public interface IIncidentService
    {
        Task<IEnumerable<Incident>> SelectIncidents(int userId);
    }
}
