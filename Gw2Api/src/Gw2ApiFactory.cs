using System;

namespace Gw2Api
{
    /// <summary>
    /// The one instance of each api, shared by every window. The API root is the environment
    /// variable GW2_API_URL when it is set, such as http://127.0.0.1:5000/v1 for the stand-in
    /// service, else the GW2 API v1.
    /// </summary>
    public static class Gw2ApiFactory
    {
        private static readonly string ApiRoot = (Environment.GetEnvironmentVariable("GW2_API_URL") ?? "https://api.guildwars2.com/v1").TrimEnd('/');

        public static readonly WorldNameApi WorldNameApi = new WorldNameApi(ApiRoot);
        public static readonly WvWApi WvWApi = new WvWApi(ApiRoot, WorldNameApi);
        public static readonly PositionApi PositionApi = new PositionApi();
    }
}
