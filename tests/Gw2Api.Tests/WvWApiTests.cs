/*
 * Tests WvWApi and WorldNameApi against a local StubServer that serves JSON from a temporary copy
 * of the test data. StubFixture copies the data, picks a free loopback port, starts the server
 * there and sets GW2_API_URL to it. xUnit builds this fixture once, before the first test of
 * WvWApiTests runs. The capture test rewrites a match file on disk and waits for Update events
 * raised by auto-update polling. Dispose stops polling, then disposes the server, then deletes the
 * folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Gw2Api;
using Gw2Api.WvWMatches;
using Gw2ApiStub;
using Xunit;

namespace Gw2Api.Tests
{
    /// <summary>
    /// Starts the stand-in service on a copy of its data and points Gw2ApiFactory at it, before
    /// anything reads the factory.
    /// </summary>
    public class StubFixture : IDisposable
    {
        /// <summary>
        /// A new GUID ("N" format, with no dashes) gives each fixture its own folder. The capture
        /// test can then edit files here without touching the originals in the build output.
        /// </summary>
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "gw2apistub-" + Guid.NewGuid().ToString("N"));
        private readonly StubServer _server;

        public StubFixture()
        {
            // Copies every .json file under the output's data folder, including subfolders. Each
            // copy keeps its relative path, so match_details/2-1.json lands at the same place
            // under DataFolder.
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data"), "*.json", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(DataFolder, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "data"), file));
                // File.Copy does not create missing directories, so the target folder is made
                // first. The call does nothing if the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // Binding port 0 lets the OS choose a free port. The probe is stopped so StubServer
            // can bind that number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new StubServer(port, DataFolder);
            Environment.SetEnvironmentVariable("GW2_API_URL", "http://127.0.0.1:" + port + "/v1/");
        }

        public void Dispose()
        {
            // Polling is switched off before the server is disposed, so no further poll is sent to
            // a port with nothing behind it.
            Gw2ApiFactory.WvWApi.SetAutoUpdate(false);
            _server.Dispose();
            // The recursive delete also removes the match file that the capture test edited.
            Directory.Delete(DataFolder, true);
        }
    }

    /// <summary>
    /// Match 1-1 is only read; match 2-1 belongs to the capture test, which edits it.
    /// </summary>
    public class WvWApiTests : IClassFixture<StubFixture>
    {
        private readonly StubFixture _stub;

        public WvWApiTests(StubFixture stub)
        {
            _stub = stub;
        }

        [Fact]
        public void MatchupsHaveRegionTierAndWorldNames()
        {
            List<Matchup> matchups = Gw2ApiFactory.WvWApi.GetMatchups();

            // The expected strings fix both the order of the matchups (NA first, then EU) and the
            // label format: region, " T", tier, " | ", then the world names.
            Assert.Equal(new[] { "NA T1 | Jade Quarry vs Tarnished Coast vs Ehmry Bay", "EU T1 | Fissure of Woe vs Desolation vs Gandara" },
                matchups.Select(m => m.GetRegionShort() + " T" + m.GetTier() + " | " + m.ToString(Gw2ApiFactory.WorldNameApi)));
        }

        [Fact]
        public void WorldsLeadToTheirMatchup()
        {
            WorldNameApi worldNames = Gw2ApiFactory.WorldNameApi;

            Assert.Contains("Desolation", worldNames.GetWorldNames());
            string id = worldNames.GetWorldIdFromName("Desolation");
            Assert.Equal("2002", id);
            // Goes from name to id and back to name before the matchup lookup, so both
            // WorldNameApi directions are checked together.
            Assert.Equal("2-1", Gw2ApiFactory.WvWApi.GetMatchupByWorldName(worldNames.GetWorldFromId(id)).wvw_match_id);
            // Anvil Rock plays in no match.
            Assert.Null(Gw2ApiFactory.WvWApi.GetMatchupByWorldName("Anvil Rock"));
            Assert.Null(Gw2ApiFactory.WvWApi.GetMatchupByWorldName("No Such World"));
        }

        [Fact]
        public void OwnersAndClaimingGuildComeFromTheMatch()
        {
            WvWApi api = Gw2ApiFactory.WvWApi;

            Assert.NotNull(api.GetMatchup("1-1"));
            Assert.Equal(WvWFactions.Blue, api.GetObjectiveOwner("1-1", 40));
            WvWMatchDetails.WvWMap.Objective garrison = api.GetLiveObjectiveById("1-1", 37);
            Assert.Equal("Red", garrison.owner);
            Assert.Equal("Iron Wardens", garrison.GuildName);
            // Objective 38 in this match has no claiming guild, so GuildName is null.
            Assert.Null(api.GetLiveObjectiveById("1-1", 38).GuildName);
            // A match the service doesn't know has no details, and its objectives are neutral.
            Assert.Null(api.GetMatchup("9-9"));
            Assert.Equal(WvWFactions.Neutral, api.GetObjectiveOwner("9-9", 40));
        }

        [Fact]
        public void ACaptureIsAnUpdateAndARecentChange()
        {
            WvWApi api = Gw2ApiFactory.WvWApi;
            // The first fetch only stores a baseline for 2-1.
            api.GetMatchup("2-1");
            // The first fetch has nothing to compare with.
            Assert.DoesNotContain(api.GetAllChangesInLast5Mins(), d => d.matchupId == "2-1");

            string file = Path.Combine(_stub.DataFolder, "match_details", "2-1.json");
            // Changes objective 9 from Red to Green in the served copy. The search text must match
            // the file exactly; otherwise nothing is replaced, the capture list holds no diff, and
            // Assert.Single fails.
            File.WriteAllText(file, File.ReadAllText(file).Replace("{\"id\":9,\"owner\":\"Red\"}", "{\"id\":9,\"owner\":\"Green\"}"));
            // The handler runs on the polling side, so a BlockingCollection lets the test thread
            // wait for each update with a timeout.
            BlockingCollection<List<BaseDiff>> updates = new BlockingCollection<List<BaseDiff>>();
            // The delegate is kept in a variable so the same instance can be removed after the
            // updates arrive.
            BaseApi.UpdateHandler handler = updates.Add;
            api.Update += handler;
            // The handler is subscribed and the match registered before polling starts, so the
            // first poll's update is not missed.
            api.AddMatchupToRefreshList("2-1");
            api.SetAutoUpdate(true);
            List<BaseDiff> capture, next;
            Assert.True(updates.TryTake(out capture, TimeSpan.FromSeconds(20)));
            // The next poll sees no change, and Update is raised all the same.
            Assert.True(updates.TryTake(out next, TimeSpan.FromSeconds(20)));
            api.Update -= handler;

            // Only the objective whose owner changed makes a diff.
            WvWObjectiveDiff diff = Assert.IsType<WvWObjectiveDiff>(Assert.Single(capture));
            Assert.Empty(next);
            Assert.Equal(("2-1", 9, "Green"), (diff.matchupId, diff.objectiveId, diff.to));
            Assert.Equal(WvWFactions.Green, api.GetObjectiveOwner("2-1", 9));
            Assert.Contains(diff, api.GetAllChangesInLast5Mins());
            // The diff is only seconds old. It therefore falls in the window from zero to 3:30,
            // but not in the window from 3:30 to 4:30.
            Assert.Contains(diff, api.GetAllChangesBetweenTimespans(TimeSpan.Zero, new TimeSpan(0, 3, 30)));
            Assert.DoesNotContain(diff, api.GetAllChangesBetweenTimespans(new TimeSpan(0, 3, 30), new TimeSpan(0, 4, 30)));
        }

        [Fact]
        public void ObjectivesAreFoundByIdAndByMapAndTag()
        {
            Assert.Equal("Stonemist Castle", WvWApi.GetObjectiveNameFromId(9));
            WvWObjective bay = WvWApi.GetObjectivePropertyById(33);
            Assert.Equal(("Dreaming Bay", "BL-W-Keep", WvWMaps.RedHome, 25), (bay.name, bay.tag, bay.map, bay.point));
            // The borderlands share their tags; the map tells them apart.
            Assert.Equal(44, WvWApi.GetObjectivePropertyByTag(WvWMaps.MAP_GREEN, "BL-W-Keep").id);
            // Eternal Battlegrounds has no objective with a borderland tag, so the lookup returns
            // null.
            Assert.Null(WvWApi.GetObjectivePropertyByTag(WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, "BL-W-Keep"));
            // No objective has id 77, so the lookup returns null instead of throwing.
            Assert.Null(WvWApi.GetObjectivePropertyById(77));
        }
    }
}
