using System.Collections.Generic;

namespace Gw2Api
{
    /// <summary>
    /// One match as match_details.json gives it: its maps and the owner of each objective.
    /// </summary>
    public class WvWMatchDetails
    {
        public string match_id;
        public List<WvWMap> maps;

        public class WvWMap
        {
            public string type;
            public List<Objective> objectives;

            public class Objective
            {
                public int id;
                public string owner;
                public string owner_guild;
                /// <summary>
                /// The name of the guild owner_guild names, filled in by WvWApi.GetLiveObjectiveById;
                /// null while the objective is unclaimed.
                /// </summary>
                public string GuildName;
            }
        }
    }

    /// <summary>
    /// An objective that changed owner: to is the new owner ("Red", "Blue", "Green" or "Neutral")
    /// and ts the UTC time the change was seen.
    /// </summary>
    public class WvWObjectiveDiff : BaseDiff
    {
        public string matchupId;
        public int objectiveId;
        public string to;
        public System.DateTime ts;
    }
}
