/*
 * Turns an unsuccessful HTTP response into an HttpResponseException carrying the body text and,
 * when the body is JSON with a string 'detail' property, that value.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace SoldeTor.Environment.Core.Environment
{
    public static class HttpResponseMessageExtensions
    {
        public static async Task EnsureSuccessStatusCodeAsync(this HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
                return;

            // A non-success response without Content returns without throwing.
            if (response.Content != null)
            {
                var contentAsString = await response.Content.ReadAsStringAsync();
                string detail;

                try
                {
                    // It's OKAY to not have an object with a 'detail' property here
                    var contentAsJson = JsonDocument.Parse(contentAsString);
                    // Invalid JSON, a non-object root, a missing property or a non-string value
                    // throws and is caught below, leaving detail null.
                    var detailJson = contentAsJson.RootElement.GetProperty("detail");
                    detail = detailJson.GetString();
                }
                catch (Exception)
                {
                    detail = null;
                }

                throw new HttpResponseException(response.StatusCode, contentAsString, detail);
            }
        }
    }
}
