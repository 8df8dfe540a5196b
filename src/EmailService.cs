/*
 * Reads mail templates from the utilities API and posts Email records to its InsertEmail endpoint.
 * Both calls use the one HttpClient created with the service and report exceptions through
 * ErrorService. Neither rethrows: each returns a fallback value instead.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text.Json;

[assembly: Xamarin.Forms.Dependency(typeof(MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.EmailService))]

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class EmailService : IEmailService
    {
        HttpClient client;
        JsonSerializerOptions serializerOptions;

        Uri uri;
        Uri utilitiesApiUri;

        public EmailService()
        {
            client = new HttpClient();
            serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };

            uri = new Uri(string.Format(Helper.RestUrl, string.Empty));
            // The utilities base must end with a slash, since the method paths are appended
            // straight after it.
            utilitiesApiUri = new Uri(string.Format(Helper.UtilitiesApiUrl, string.Empty));
        }

        public async Task<Email> SelectEmailTemplate(string template)
        {
            // Because the method starts from an empty Email, a failed or non-2xx lookup yields an
            // object with null strings and Active false rather than a null reference.
            Email email = new Email();
            try
            {
                // The template name goes into the path as given, so "welcome" requests
                // Email/SelectEmailTemplate/welcome.
                var response = await client.GetAsync(string.Format("{0}Email/SelectEmailTemplate/{1}", utilitiesApiUri, template));
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    email = JsonSerializer.Deserialize<Email>(content, serializerOptions);
                }
            }
            catch (Exception ex)
            {
                await new ErrorService().InsertError(new ErrorLog(ex, "SelectEmailTemplate"));
            }
            return email;
        }

        public async Task<bool> InsertEmail(Email item)
        {
            var result = false;
            try
            {
                // Serialize is called without serializerOptions, so the body carries the declared
                // PascalCase names such as "AddressesTO" and "ModuleKey", unlike the camelCase
                // keys expected on read.
                var itemEmail = new StringContent(JsonSerializer.Serialize(item), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(string.Format("{0}Email/InsertEmail", utilitiesApiUri), itemEmail);
                // True only for a 2xx reply; the response body is not read.
                if (response.IsSuccessStatusCode)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                await new ErrorService().InsertError(new ErrorLog(ex, "InsertEmail"));
            }

            return result;
        }
    }
}
