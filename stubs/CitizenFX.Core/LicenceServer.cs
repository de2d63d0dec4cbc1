// Stand-in for the licence server that licensing.cs asks: there is no network here, and it refuses every key,
// naming the key and the product that it was sent.
using System;
using System.Text.Json;
using System.Web;

namespace CitizenFX.Core
{
    static class LicenceServer
    {
        public static string Answer(string url)
        {
            var query = HttpUtility.ParseQueryString(new Uri(url).Query);
            return JsonSerializer.Serialize(new { Success = "false", Error = $"key '{query["key"]}' is not licensed for product {query["productId"]}" });
        }
    }
}
