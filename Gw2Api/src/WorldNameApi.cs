using System.Collections.Generic;
using System.Linq;

namespace Gw2Api
{
    /// <summary>
    /// The names of the worlds, from world_names.json, fetched once.
    /// </summary>
    public class WorldNameApi
    {
        private class World
        {
            public string id;
            public string name;
        }

        private readonly string _apiRoot;
        private List<World> _worlds;

        public WorldNameApi(string apiRoot)
        {
            _apiRoot = apiRoot;
        }

        private List<World> GetWorlds()
        {
            // A fetch that fails is tried again on the next call.
            if (null == _worlds)
            {
                _worlds = ApiRequest.Get<List<World>>(_apiRoot + "/world_names.json");
            }
            return _worlds ?? new List<World>();
        }

        public List<string> GetWorldNames()
        {
            return GetWorlds().Select(w => w.name).ToList();
        }

        /// <summary>
        /// null when no world has that name.
        /// </summary>
        public string GetWorldIdFromName(string name)
        {
            World world = GetWorlds().FirstOrDefault(w => w.name == name);
            return null == world ? null : world.id;
        }

        /// <summary>
        /// The name of the world with that id; null when there is none.
        /// </summary>
        public string GetWorldFromId(string id)
        {
            World world = GetWorlds().FirstOrDefault(w => w.id == id);
            return null == world ? null : world.name;
        }
    }
}
