/*
 * Fetches the centers for one country, territory and city from the tickets REST API and turns the
 * JSON reply into Center objects. The assembly attribute registers the class with Xamarin.Forms
 * DependencyService. On a non-2xx reply or an exception the caller gets the empty list the method
 * starts with. Exceptions are first passed to a new ErrorService for remote logging.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.CenterService))]

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class CenterService : ICenterService
    {
        HttpClient client;
        JsonSerializerOptions serializerOptions;

        Uri uri;

        public CenterService()
        {
            client = new HttpClient();
            serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };

            // string.Format with no placeholders returns RestUrl unchanged, so the base keeps its
            // trailing slash and the method paths can be appended directly.
            uri = new Uri(string.Format(Helper.RestUrl, string.Empty));
        }

        public async Task<IEnumerable<Center>> SelectCenters(int countryId, int territoryId, int cityId)
        {
            List<Center> centers = new List<Center>();
            try
            {
                // With countryId 1, territoryId 2 and cityId 3, this requests RestUrl followed by
                // Center/SelectCenters/1/2/3.
                var response = await client.GetAsync(string.Format("{0}Center/SelectCenters/{1}/{2}/{3}", uri, countryId, territoryId, cityId));
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    centers = JsonSerializer.Deserialize<List<Center>>(content, serializerOptions);
                }
            }
            catch (Exception ex)
            {
                await new ErrorService().InsertError(new ErrorLog(ex, "SelectCenters"));
            }
            return centers;
        }
    }
}
