/*
 * Fetches the cities of a country and territory from the tickets REST API, filtered by an active
 * value, and deserializes them into City objects. The class is registered with Xamarin.Forms
 * DependencyService. A non-2xx reply leaves the empty starting list. An exception is logged
 * through ErrorService and also returns that list.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.CityService))]

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class CityService : ICityService
    {
        HttpClient client;
        JsonSerializerOptions serializerOptions;

        Uri uri;

        public CityService()
        {
            client = new HttpClient();
            serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };

            // With no placeholders in RestUrl, the format call returns it as is, trailing slash
            // included.
            uri = new Uri(string.Format(Helper.RestUrl, string.Empty));
        }

        public async Task<IEnumerable<City>> SelectCities(int countryId, int territoryId, int active)
        {
            List<City> cities = new List<City>();
            try
            {
                // The third segment is the active filter, not a city id: countryId 1, territoryId
                // 4 and active 1 request City/SelectCities/1/4/1.
                var response = await client.GetAsync(string.Format("{0}City/SelectCities/{1}/{2}/{3}", uri, countryId, territoryId, active));
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // The CamelCase policy makes the reader expect keys such as "territoryId", and
                    // matching stays case-sensitive because case-insensitive matching is not
                    // turned on.
                    cities = JsonSerializer.Deserialize<List<City>>(content, serializerOptions);
                }
            }
            catch (Exception ex)
            {
                await new ErrorService().InsertError(new ErrorLog(ex, "SelectCities"));
            }
            return cities;
        }
    }
}
