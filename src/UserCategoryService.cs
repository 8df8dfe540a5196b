/*
 * Loads every user category from the tickets REST API and deserializes them into UserCategory
 * objects. The class is registered with Xamarin.Forms DependencyService. When the reply is not
 * 2xx, the caller receives the empty list created first. When an exception is thrown, it goes to
 * ErrorService and the same empty list is returned.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(MELRAVEX.WELLEVIO.Administration.Tickets.Mobile.UserCategoryService))]

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class UserCategoryService : IUserCategoryService
    {
        HttpClient client;
        JsonSerializerOptions serializerOptions;

        Uri uri;

        public UserCategoryService()
        {
            client = new HttpClient();
            serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };

            uri = new Uri(string.Format(Helper.RestUrl, string.Empty));
        }

        public async Task<IEnumerable<UserCategory>> SelectUserCategories()
        {
            List<UserCategory> userCategories = new List<UserCategory>();
            try
            {
                // No filter is sent; the request is RestUrl followed by
                // UserCategory/SelectUserCategories.
                var response = await client.GetAsync(string.Format("{0}UserCategory/SelectUserCategories", uri));
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    userCategories = JsonSerializer.Deserialize<List<UserCategory>>(content, serializerOptions);
                }
            }
            catch (Exception ex)
            {
                await new ErrorService().InsertError(new ErrorLog(ex, "SelectUserCategories"));
            }
            return userCategories;
        }
    }
}
