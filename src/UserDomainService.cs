/*
 * Asks the tickets API whether an email's domain is accepted and hands back the server's reply
 * text unparsed. The class is registered with Xamarin.Forms DependencyService. On a non-2xx reply
 * or an exception the result stays "false", and exceptions are logged through ErrorService.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text.Json;

[assembly: Xamarin.Forms.Dependency(typeof(MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.UserDomainService))]

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class UserDomainService : IUserDomainService
    {
        HttpClient client;
        JsonSerializerOptions serializerOptions;

        Uri uri;

        public UserDomainService()
        {
            client = new HttpClient();
            serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };

            uri = new Uri(string.Format(Helper.RestUrl, string.Empty));
        }

        public async Task<String> ValidateUserDomainEmail(string email)
        {
            string result = "false";
            try
            {
                var response = await client.GetAsync(string.Format("{0}UserDomain/ValidateUserDomainEmail/{1}", uri, email));
                if (response.IsSuccessStatusCode)
                {
                    // Whatever the body holds is returned as is, so callers compare text rather
                    // than a parsed bool.
                    result = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                await new ErrorService().InsertError(new ErrorLog(ex, "ValidateUserDomainEmail"));
            }

            return result;
        }
    }
}
