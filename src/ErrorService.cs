/*
 * Posts ErrorLog records to the tickets API's Error/InsertError endpoint. The Select and Insert
 * methods of the other services call it from their catch blocks, each creating a new instance per
 * error.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text.Json;

[assembly: Xamarin.Forms.Dependency(typeof(MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.ErrorService))]

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class ErrorService : IErrorService
    {
        HttpClient client;
        JsonSerializerOptions serializerOptions;

        Uri uri;

        public ErrorService()
        {
            client = new HttpClient();
            serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };

            uri = new Uri(string.Format(Helper.RestUrl, string.Empty));
        }

        public async Task<bool> InsertError(ErrorLog item)
        {
            var result = false;
            try
            {
                // Default options keep the PascalCase names such as "MethodName", and TimeStamp is
                // written as an ISO 8601 string.
                var itemError = new StringContent(JsonSerializer.Serialize(item), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(string.Format("{0}Error/InsertError", uri), itemError);
                if (response.IsSuccessStatusCode)
                {
                    result = true;
                }
            }
            catch (Exception)
            {
            }

            // The empty catch above keeps a logging failure from reaching callers, which are
            // already inside their own catch blocks. They get false instead.
            return result;
        }
    }
}
