/*
 * Fetches the territories of one country from the tickets REST API, filtered by an active value,
 * and deserializes them into Territory objects. The class is registered with Xamarin.Forms
 * DependencyService. When the reply is not 2xx, the empty list created at the start is returned.
 * When an exception is thrown, it is logged through ErrorService and that empty list is returned.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.TerritoryService))]

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class TerritoryService : ITerritoryService
    {
        HttpClient client;
        JsonSerializerOptions serializerOptions;

        Uri uri;

        public TerritoryService()
        {
            client = new HttpClient();
            serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };

            uri = new Uri(string.Format(Helper.RestUrl, string.Empty));
        }

        public async Task<IEnumerable<Territory>> SelectTerritories(int countryId, int active)
        {
            List<Territory> territories = new List<Territory>();
            try
            {
                // countryId 3 with active 1 requests RestUrl followed by
                // Territory/SelectTerritories/3/1.
                var response = await client.GetAsync(string.Format("{0}Territory/SelectTerritories/{1}/{2}", uri, countryId, active));
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    territories = JsonSerializer.Deserialize<List<Territory>>(content, serializerOptions);
                }
            }
            catch (Exception ex)
            {
                await new ErrorService().InsertError(new ErrorLog(ex, "SelectTerritories"));
            }
            return territories;
        }
    }
}
