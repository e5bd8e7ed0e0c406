/*
 * Gets the ticker for a pair with an unauthenticated GET and deserializes the JSON into
 * Response<Ticker>.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace BitBankAPI
{
    /// <summary>
    /// Public API
    /// </summary>
    public class PublicApi
    {
        /// <summary>
        /// Static and shared by every instance, so connections are reused across calls.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        public ApiSettings settings = new ApiSettings();

        /// <summary>
        /// ティッカー取得
        /// </summary>
        /// <param name="pair"></param>
        /// <returns></returns>
        public async Task<Response<Ticker>> Ticker(string pair)
        {
            // A non-success HTTP status makes GetStringAsync throw HttpRequestException instead of
            // returning a Response. The pair string goes into the path unescaped.
            string json = await client.GetStringAsync(settings.publicUrl + "/" + pair + "/ticker");
            return JsonConvert.DeserializeObject<Response<Ticker>>(json);
        }
    }
}
