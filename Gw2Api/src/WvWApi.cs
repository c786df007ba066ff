using System;
using System.Collections.Generic;
using System.Linq;
using Gw2Api.WvWMatches;

namespace Gw2Api
{
    /// <summary>
    /// The matches, their objectives' owners and the changes of owner, from the GW2 API v1. Each
    /// poll fetches match_details.json for every match on the refresh list and compares each
    /// objective's owner with the one of that match's last fetch.
    /// </summary>
    public class WvWApi : BaseApi
    {
        private class MatchList
        {
            public List<Matchup> wvw_matches;
        }

        private class GuildDetails
        {
            public string guild_name;
        }

        private static readonly TimeSpan FiveMinutes = new TimeSpan(0, 5, 0);

        private readonly string _apiRoot;
        private readonly WorldNameApi _worldNames;
        /// <summary>
        /// Guards the refresh list, the match details, the guild names and the changes, which the
        /// poll's thread and the windows' thread both use.
        /// </summary>
        private readonly object _lock = new object();
        private List<Matchup> _matchups;
        private readonly List<string> _refreshList = new List<string>();
        private readonly Dictionary<string, WvWMatchDetails> _matchDetails = new Dictionary<string, WvWMatchDetails>();
        private readonly Dictionary<string, string> _guildNames = new Dictionary<string, string>();
        private readonly List<WvWObjectiveDiff> _changes = new List<WvWObjectiveDiff>();

        public WvWApi(string apiRoot, WorldNameApi worldNames)
        {
            _apiRoot = apiRoot;
            _worldNames = worldNames;
        }

        #region The objective table
        public static WvWObjective GetObjectivePropertyById(int id)
        {
            return WvWObjective.Table.FirstOrDefault(o => o.id == id);
        }

        /// <summary>
        /// The borderlands share their tags, so the map says which of the three is meant. null
        /// when that map has no objective with the tag.
        /// </summary>
        public static WvWObjective GetObjectivePropertyByTag(WvWMaps map, string tag)
        {
            return WvWObjective.Table.FirstOrDefault(o => o.map == map && o.tag == tag);
        }

        public static string GetObjectiveNameFromId(int id)
        {
            WvWObjective objective = GetObjectivePropertyById(id);
            return null == objective ? null : objective.name;
        }
        #endregion

        #region Matches
        /// <summary>
        /// wvw/matches.json, fetched once; empty while the service doesn't answer.
        /// </summary>
        public List<Matchup> GetMatchups()
        {
            if (null == _matchups)
            {
                MatchList list = ApiRequest.Get<MatchList>(_apiRoot + "/wvw/matches.json");
                _matchups = null == list ? null : list.wvw_matches;
            }
            return _matchups ?? new List<Matchup>();
        }

        /// <summary>
        /// The match that the named world plays in; null when none does.
        /// </summary>
        public Matchup GetMatchupByWorldName(string name)
        {
            string id = _worldNames.GetWorldIdFromName(name);
            if (null == id) return null;
            return GetMatchups().FirstOrDefault(m => m.red_world_id == id || m.blue_world_id == id || m.green_world_id == id);
        }

        public void AddMatchupToRefreshList(string matchupId)
        {
            lock (_lock)
            {
                if (!_refreshList.Contains(matchupId))
                {
                    _refreshList.Add(matchupId);
                }
            }
        }

        /// <summary>
        /// The details held for the match, fetched at once when none are held yet; null when the
        /// service has no such match or doesn't answer.
        /// </summary>
        public WvWMatchDetails GetMatchup(string matchupId)
        {
            lock (_lock)
            {
                WvWMatchDetails held;
                if (_matchDetails.TryGetValue(matchupId, out held)) return held;
            }
            return FetchMatchup(matchupId, new List<BaseDiff>());
        }

        /// <summary>
        /// Fetches the match, adds a diff to diffs and to the kept changes for each objective whose
        /// owner differs from the last fetch, and keeps the new details. The first fetch of a
        /// match has nothing to compare with and makes no diff.
        /// </summary>
        private WvWMatchDetails FetchMatchup(string matchupId, List<BaseDiff> diffs)
        {
            WvWMatchDetails details = ApiRequest.Get<WvWMatchDetails>(_apiRoot + "/wvw/match_details.json?match_id=" + Uri.EscapeDataString(matchupId));
            if (null == details) return null;
            lock (_lock)
            {
                WvWMatchDetails last;
                if (_matchDetails.TryGetValue(matchupId, out last))
                {
                    Dictionary<int, string> lastOwners = last.maps.SelectMany(m => m.objectives).ToDictionary(o => o.id, o => o.owner);
                    foreach (WvWMatchDetails.WvWMap.Objective objective in details.maps.SelectMany(m => m.objectives))
                    {
                        string lastOwner;
                        if (lastOwners.TryGetValue(objective.id, out lastOwner) && lastOwner != objective.owner)
                        {
                            WvWObjectiveDiff diff = new WvWObjectiveDiff { matchupId = matchupId, objectiveId = objective.id, to = objective.owner, ts = DateTime.UtcNow };
                            diffs.Add(diff);
                            _changes.Add(diff);
                        }
                    }
                }
                _matchDetails[matchupId] = details;
            }
            return details;
        }

        protected override List<BaseDiff> Poll()
        {
            List<BaseDiff> diffs = new List<BaseDiff>();
            string[] refreshList;
            lock (_lock)
            {
                refreshList = _refreshList.ToArray();
                // No query looks further back than five minutes.
                _changes.RemoveAll(d => DateTime.UtcNow - d.ts >= FiveMinutes);
            }
            foreach (string matchupId in refreshList)
            {
                FetchMatchup(matchupId, diffs);
            }
            return diffs;
        }
        #endregion

        #region Objectives
        private WvWMatchDetails.WvWMap.Objective FindObjective(string matchupId, int objectiveId)
        {
            WvWMatchDetails details;
            lock (_lock)
            {
                if (null == matchupId || !_matchDetails.TryGetValue(matchupId, out details)) return null;
            }
            return details.maps.SelectMany(m => m.objectives).FirstOrDefault(o => o.id == objectiveId);
        }

        /// <summary>
        /// The owner in the match's last fetch; Neutral when the match or objective isn't known.
        /// </summary>
        public WvWFactions GetObjectiveOwner(string matchupId, int objectiveId)
        {
            WvWMatchDetails.WvWMap.Objective objective = FindObjective(matchupId, objectiveId);
            WvWFactions owner;
            if (null == objective || !Enum.TryParse(objective.owner, out owner)) return WvWFactions.Neutral;
            return owner;
        }

        /// <summary>
        /// The objective as the match's last fetch gives it, with the claiming guild's name;
        /// null when the match or objective isn't known.
        /// </summary>
        public WvWMatchDetails.WvWMap.Objective GetLiveObjectiveById(string matchupId, int objectiveId)
        {
            WvWMatchDetails.WvWMap.Objective objective = FindObjective(matchupId, objectiveId);
            if (null != objective)
            {
                objective.GuildName = GetGuildName(objective.owner_guild);
            }
            return objective;
        }

        /// <summary>
        /// The guild's name from guild_details.json, kept for each guild id once fetched.
        /// </summary>
        private string GetGuildName(string guildId)
        {
            if (string.IsNullOrEmpty(guildId)) return null;
            lock (_lock)
            {
                string held;
                if (_guildNames.TryGetValue(guildId, out held)) return held;
            }
            GuildDetails guild = ApiRequest.Get<GuildDetails>(_apiRoot + "/guild_details.json?guild_id=" + Uri.EscapeDataString(guildId));
            if (null == guild) return null;
            lock (_lock)
            {
                _guildNames[guildId] = guild.guild_name;
            }
            return guild.guild_name;
        }
        #endregion

        #region Changes
        public List<WvWObjectiveDiff> GetAllChangesInLast5Mins()
        {
            return GetAllChangesBetweenTimespans(TimeSpan.Zero, FiveMinutes);
        }

        /// <summary>
        /// The changes whose age is at least from and less than to.
        /// </summary>
        public List<WvWObjectiveDiff> GetAllChangesBetweenTimespans(TimeSpan from, TimeSpan to)
        {
            DateTime now = DateTime.UtcNow;
            lock (_lock)
            {
                return _changes.Where(d => now - d.ts >= from && now - d.ts < to).ToList();
            }
        }
        #endregion
    }
}
