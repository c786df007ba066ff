using System.IO;
using System.IO.MemoryMappedFiles;

namespace Gw2Api
{
    /// <summary>
    /// The WvW map the player is on, read from the MumbleLink shared memory that the running game
    /// writes. Windows only.
    /// </summary>
    public class PositionApi
    {
        /// <summary>
        /// Where the game's context puts the map id: the context starts at byte 1108 of the link,
        /// and the map id follows the 28 bytes of the server's address.
        /// </summary>
        private const int MapIdOffset = 1136;

        private WvWMaps _lastMap = WvWMaps.MAP_ETERNAL_BATTLEGROUNDS;

        /// <summary>
        /// While the player is on no WvW map, or the game isn't running, the last WvW map seen.
        /// </summary>
        public WvWMaps GetCurrentMap()
        {
            try
            {
                using (MemoryMappedFile link = MemoryMappedFile.OpenExisting("MumbleLink", MemoryMappedFileRights.Read))
                using (MemoryMappedViewAccessor view = link.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read))
                {
                    switch (view.ReadUInt32(MapIdOffset))
                    {
                        case 38:
                            _lastMap = WvWMaps.MAP_ETERNAL_BATTLEGROUNDS;
                            break;
                        case 94:
                            _lastMap = WvWMaps.MAP_RED;
                            break;
                        case 95:
                            _lastMap = WvWMaps.MAP_GREEN;
                            break;
                        case 96:
                            _lastMap = WvWMaps.MAP_BLUE;
                            break;
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // The game isn't running.
            }
            return _lastMap;
        }
    }
}
