using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace Gw2Api
{
    internal static class ApiRequest
    {
        /// <summary>
        /// Fetches a JSON resource. A service that doesn't answer, answers with an error (an
        /// unknown match or guild gets 404) or answers with something that isn't JSON gives null.
        /// </summary>
        public static T Get<T>(string url) where T : class
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    return JsonConvert.DeserializeObject<T>(client.DownloadString(url));
                }
            }
            catch (WebException)
            {
                return null;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
