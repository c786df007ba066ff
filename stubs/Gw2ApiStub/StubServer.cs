// Gw2ApiStub: a stand-in for the GW2 API v1 service, which no longer answers. It serves the four
// resources that the Gw2Api library reads, in the v1 shapes, from JSON files under a data folder,
// read again on each request: editing an owner in data/match_details/<match id>.json is a capture
// that the library's next poll sees.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Gw2ApiStub
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 serving:
    /// /v1/wvw/matches.json from data/matches.json,
    /// /v1/world_names.json from data/world_names.json,
    /// /v1/wvw/match_details.json?match_id=ID from data/match_details/ID.json and
    /// /v1/guild_details.json?guild_id=ID from data/guild_details/ID.json.
    /// Anything else, and an unknown match or guild, gets 404.
    /// </summary>
    public class StubServer : IDisposable
    {
        private static readonly Regex Id = new Regex("^[A-Za-z0-9-]+$");

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataFolder;

        public StubServer(int port, string dataFolder)
        {
            _dataFolder = dataFolder;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string file = GetDataFile(context.Request);
            HttpListenerResponse response = context.Response;
            if (null != file && File.Exists(file))
            {
                byte[] body = File.ReadAllBytes(file);
                response.ContentType = "application/json; charset=utf-8";
                response.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                response.StatusCode = 404;
            }
            response.Close();
        }

        private string GetDataFile(HttpListenerRequest request)
        {
            switch (request.Url.AbsolutePath)
            {
                case "/v1/wvw/matches.json":
                    return Path.Combine(_dataFolder, "matches.json");
                case "/v1/world_names.json":
                    return Path.Combine(_dataFolder, "world_names.json");
                case "/v1/wvw/match_details.json":
                    return GetDataFileById("match_details", request.QueryString["match_id"]);
                case "/v1/guild_details.json":
                    return GetDataFileById("guild_details", request.QueryString["guild_id"]);
            }
            return null;
        }

        /// <summary>
        /// Only ids of letters, digits and '-' name a file, so no id reaches outside the folder.
        /// </summary>
        private string GetDataFileById(string folder, string id)
        {
            if (null == id || !Id.IsMatch(id)) return null;
            return Path.Combine(_dataFolder, folder, id + ".json");
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
