/*
 * Holds the fixed facts of every WvW objective in one list, which is built once when the class is
 * first used and then only read. CreateTable lists the eternal battlegrounds rows one by one, then
 * calls Borderland once for each borderland tag, and each call adds that tag's red, blue and green
 * rows together. WvWApi searches the list by id, or by map and tag together, and takes the first
 * match. Each id from 1 to 76 appears once, and each pair of map and tag appears once, so either
 * search finds a single row.
 */
using System.Collections.Generic;

namespace Gw2Api
{
    /// <summary>
    /// The fixed facts of one objective: its id in the GW2 API, its name, the tag of its shape on
    /// the map control, its map and the points it is worth (0 for ruins).
    /// </summary>
    public class WvWObjective
    {
        /// <summary>
        /// The id that match_details.json gives the objective. This is the key that the owner and
        /// change lookups in WvWApi use.
        /// </summary>
        public int id;
        public string name;
        /// <summary>
        /// Eternal battlegrounds tags start with "EB-" and appear once each. A borderland tag
        /// appears on three rows, one for each map. For example, "BL-NE-Tower" on MAP_BLUE is id
        /// 28, Dawn's Eyrie.
        /// </summary>
        public string tag;
        /// <summary>
        /// Red, blue or green for borderland rows, as Borderland sets it from the argument's
        /// position.
        /// </summary>
        public WvWMaps map;
        public int point;

        public WvWObjective(int id, string name, string tag, WvWMaps map, int point)
        {
            this.id = id;
            this.name = name;
            this.tag = tag;
            this.map = map;
            this.point = point;
        }

        /// <summary>
        /// All 76 objectives: the 22 of the eternal battlegrounds, then 18 on each borderland.
        /// </summary>
        internal static readonly List<WvWObjective> Table = CreateTable();

        /// <summary>
        /// Runs once, from the static field's initializer. Rows that are added later in the list
        /// sit behind rows that are added earlier, and every lookup returns the first row that
        /// matches.
        /// </summary>
        private static List<WvWObjective> CreateTable()
        {
            List<WvWObjective> table = new List<WvWObjective>
            {
            new WvWObjective(1, "Overlook", "EB-Overlook", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 25),
            new WvWObjective(2, "Valley", "EB-Valley", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 25),
            new WvWObjective(3, "Lowlands", "EB-Lowlands", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 25),
            new WvWObjective(4, "Golanta Clearing", "EB-Golanta", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 5),
            new WvWObjective(5, "Pangloss Rise", "EB-Pangloss", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 5),
            new WvWObjective(6, "Speldan Clearcut", "EB-Speldan", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 5),
            new WvWObjective(7, "Danelon Passage", "EB-Danelon", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 5),
            new WvWObjective(8, "Umberglade Woods", "EB-Umberglade", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 5),
            new WvWObjective(9, "Stonemist Castle", "EB-Stonemist", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 35),
            new WvWObjective(10, "Rogue's Quarry", "EB-Rogues", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 5),
            new WvWObjective(11, "Aldon's Ledge", "EB-Aldons", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 10),
            new WvWObjective(12, "Wildcreek Run", "EB-Wildcreek", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 10),
            new WvWObjective(13, "Jerrifer's Slough", "EB-Jerrifers", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 10),
            new WvWObjective(14, "Klovan Gully", "EB-Klovan", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 10),
            new WvWObjective(15, "Langor Gulch", "EB-Langor", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 10),
            new WvWObjective(16, "Quentin Lake", "EB-Quentin", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 10),
            new WvWObjective(17, "Mendon's Gap", "EB-Mendons", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 10),
            new WvWObjective(18, "Anzalias Pass", "EB-Anzalias", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 10),
            new WvWObjective(19, "Ogrewatch Cut", "EB-Ogrewatch", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 10),
            new WvWObjective(20, "Veloka Slope", "EB-Veloka", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 10),
            new WvWObjective(21, "Durios Gulch", "EB-Durios", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 10),
            new WvWObjective(22, "Bravost Escarpment", "EB-Bravost", WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, 10),
            };
            // The three borderlands share their tags: one row a tag, with the red, blue and green
            // map's id and name.
            Borderland(table, "BL-C-Keep", 25, 37, "Garrison", 23, "Garrison", 46, "Garrison");
            Borderland(table, "BL-W-Keep", 25, 33, "Dreaming Bay", 27, "Ascension Bay", 44, "Dreadfall Bay");
            Borderland(table, "BL-E-Keep", 25, 32, "Etheron Hills", 31, "Askalion Hills", 41, "Shadaran Hills");
            Borderland(table, "BL-NW-Tower", 10, 38, "Longview", 30, "Woodhaven", 47, "Sunnyhill");
            Borderland(table, "BL-NE-Tower", 10, 40, "Cliffside", 28, "Dawn's Eyrie", 57, "Cragtop");
            Borderland(table, "BL-SW-Tower", 10, 35, "Greenbriar", 25, "Redbriar", 45, "Bluebriar");
            Borderland(table, "BL-SE-Tower", 10, 36, "Bluelake", 26, "Greenlake", 42, "Redlake");
            Borderland(table, "BL-N-Camp", 5, 39, "The Godsword", 29, "The Spiritholme", 56, "The Titanpaw");
            Borderland(table, "BL-NW-Camp", 5, 52, "Arah's Hope", 58, "Godslore", 48, "Faithleap");
            Borderland(table, "BL-NE-Camp", 5, 51, "Astralholme", 60, "Stargrove", 54, "Foghaven");
            Borderland(table, "BL-SW-Camp", 5, 53, "Greenvale Refuge", 59, "Redvale Refuge", 49, "Bluevale Refuge");
            Borderland(table, "BL-SE-Camp", 5, 50, "Bluewater Lowlands", 61, "Greenwater Lowlands", 55, "Redwater Lowlands");
            Borderland(table, "BL-S-Camp", 5, 34, "Victor's Lodge", 24, "Champion's Demense", 43, "Hero's Lodge");
            // The five ruins are worth 0 points and have the same name on all three maps, so only
            // the id or the map tells them apart. Their ids run from 62 to 76.
            Borderland(table, "BL-Temple-Ruins", 0, 62, "Temple of Lost Prayers", 71, "Temple of Lost Prayers", 76, "Temple of Lost Prayers");
            Borderland(table, "BL-Hollow-Ruins", 0, 63, "Battle's Hollow", 70, "Battle's Hollow", 75, "Battle's Hollow");
            Borderland(table, "BL-Estate-Ruins", 0, 64, "Bauer's Estate", 69, "Bauer's Estate", 74, "Bauer's Estate");
            Borderland(table, "BL-Orchard-Ruins", 0, 65, "Orchard Overlook", 68, "Orchard Overlook", 73, "Orchard Overlook");
            // The list is returned only after all 18 borderland tags have been added, which gives
            // 22 + 18 × 3 = 76 rows.
            Borderland(table, "BL-Carvers-Ruins", 0, 66, "Carver's Ascent", 67, "Carver's Ascent", 72, "Carver's Ascent");            return table;
        }

        /// <summary>
        /// Adds three rows that share the tag and point value. The rows go in the order red, blue,
        /// green, and each map takes the id and name pair in that position. For example, BL-N-Camp
        /// gives 39 on MAP_RED, 29 on MAP_BLUE and 56 on MAP_GREEN. If two pairs are swapped, their
        /// ids end up on the wrong maps, and a lookup by map and tag then returns the wrong
        /// objective.
        /// </summary>
        private static void Borderland(List<WvWObjective> table, string tag, int point, int redId, string redName, int blueId, string blueName, int greenId, string greenName)
        {
            table.Add(new WvWObjective(redId, redName, tag, WvWMaps.MAP_RED, point));
            table.Add(new WvWObjective(blueId, blueName, tag, WvWMaps.MAP_BLUE, point));
            table.Add(new WvWObjective(greenId, greenName, tag, WvWMaps.MAP_GREEN, point));
        }
    }
}
