/*
 * Loads the countries matching an active value from the tickets REST API and deserializes them
 * into Country objects. The class is registered with Xamarin.Forms DependencyService. When the
 * reply is not 2xx, the caller receives the empty list created at the start. When an exception is
 * thrown, it is logged through ErrorService and the same empty list is returned.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.CountryService))]

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class CountryService : ICountryService
    {
        HttpClient client;
        JsonSerializerOptions serializerOptions;

        Uri uri;

        public CountryService()
        {
            client = new HttpClient();
            // WriteIndented only affects writing JSON, and these options are used here only to
            // read replies.
            serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };

            uri = new Uri(string.Format(Helper.RestUrl, string.Empty));
        }

        public async Task<IEnumerable<Country>> SelectCountries(int active)
        {
            List<Country> countries = new List<Country>();
            try
            {
                // An active value of 1 requests RestUrl followed by Country/SelectCountries/1.
                var response = await client.GetAsync(string.Format("{0}Country/SelectCountries/{1}", uri, active));
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    countries = JsonSerializer.Deserialize<List<Country>>(content, serializerOptions);
                }
            }
            catch (Exception ex)
            {
                await new ErrorService().InsertError(new ErrorLog(ex, "SelectCountries"));
            }
            return countries;
        }
    }
}
