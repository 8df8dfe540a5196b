/*
 * Handles activation codes on the tickets API: one call posts a new UserActivation record, and the
 * other asks the server whether a code matches an email. Both methods catch every exception, log
 * it through ErrorService, and return a fallback value instead of rethrowing.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text.Json;

[assembly: Xamarin.Forms.Dependency(typeof(MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.UserActivationService))]

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class UserActivationService : IUserActivationService
    {
        HttpClient client;
        JsonSerializerOptions serializerOptions;

        Uri uri;

        public UserActivationService()
        {
            client = new HttpClient();
            serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };

            uri = new Uri(string.Format(Helper.RestUrl, string.Empty));
        }

        public async Task<String> ValidateUserActivationCode(string email, int code)
        {
            // The reply body is returned as raw, unparsed text. The string "false" remains only
            // when the call is not 2xx or throws.
            string result = "false";
            try
            {
                var response = await client.GetAsync(string.Format("{0}UserActivation/ValidateUserActivationCode/{1}/{2}", uri, email, code));
                if (response.IsSuccessStatusCode)
                {
                    result = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                await new ErrorService().InsertError(new ErrorLog(ex, "ValidateUserActivationCode"));
            }

            return result;
        }

        public async Task<bool> InsertUserActivation(UserActivation item)
        {
            var result = false;
            try
            {
                // Default options send the properties as Id, Email, Code and Creado.
                var itemUA = new StringContent(JsonSerializer.Serialize(item), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(string.Format("{0}UserActivation/InsertUserActivation", uri), itemUA);
                if (response.IsSuccessStatusCode)
                {
                    result = true;
                }
                else
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // A non-2xx reply is turned into an exception so that the catch below logs its
                    // body and reason phrase, joined by "_@_", before false is returned.
                    throw new ApplicationException(string.Format("{0}_@_{1}_@_{2}", content, response.ReasonPhrase, response.Content));
                }
            }
            catch (Exception ex)
            {
                await new ErrorService().InsertError(new ErrorLog(ex, "InsertUserActivation"));
            }

            return result;
        }
    }
}
