using System.Linq;

namespace Gw2Api.WvWMatches
{
    /// <summary>
    /// One entry of wvw/matches.json: a match of three worlds.
    /// </summary>
    public class Matchup
    {
        public string wvw_match_id;
        public string red_world_id;
        public string blue_world_id;
        public string green_world_id;

        /// <summary>
        /// Match ids start with the region: "1-" is North America, "2-" Europe.
        /// </summary>
        public string GetRegionShort()
        {
            return wvw_match_id.StartsWith("1-") ? "NA" : "EU";
        }

        public int GetTier()
        {
            return int.Parse(wvw_match_id.Substring(wvw_match_id.IndexOf('-') + 1));
        }

        /// <summary>
        /// The red, blue and green worlds' names, such as "Jade Quarry vs Tarnished Coast vs Ehmry Bay".
        /// </summary>
        public string ToString(WorldNameApi worldNames)
        {
            return string.Join(" vs ", new[] { red_world_id, blue_world_id, green_world_id }.Select(worldNames.GetWorldFromId));
        }
    }
}
