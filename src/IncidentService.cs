/*
 * Loads the incidents of one user from the tickets REST API and deserializes them into Incident
 * objects. The class is registered with Xamarin.Forms DependencyService. A non-2xx reply returns
 * the initial empty list. An exception is logged through ErrorService, and then that empty list is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.IncidentService))]

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class IncidentService : IIncidentService
    {
        HttpClient client;
        JsonSerializerOptions serializerOptions;

        Uri uri;

        public IncidentService()
        {
            client = new HttpClient();
            serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };

            uri = new Uri(string.Format(Helper.RestUrl, string.Empty));
        }

        public async Task<IEnumerable<Incident>> SelectIncidents(int userId)
        {
            List<Incident> incidents = new List<Incident>();
            try
            {
                // A userId of 12 requests RestUrl followed by Incident/SelectIncidents/12.
                var response = await client.GetAsync(string.Format("{0}Incident/SelectIncidents/{1}", uri, userId));
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // Keys must be camelCase, such as "assignedGroupId", to fill the matching
                    // properties.
                    incidents = JsonSerializer.Deserialize<List<Incident>>(content, serializerOptions);
                }
            }
            catch (Exception ex)
            {
                await new ErrorService().InsertError(new ErrorLog(ex, "SelectIncidents"));
            }
            return incidents;
        }

    }
}
