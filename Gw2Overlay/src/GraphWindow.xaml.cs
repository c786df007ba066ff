/*
 * Hosts a WvW map control in an overlay window, builds its context menus from live matchup, world
 * and voice data, and speaks objective captures through the text-to-speech service. The
 * constructor gives the shared WvW API to the map control, subscribes to its slice updates, and
 * only then fills the menus, which read matchups from that API. Most menu handlers change one
 * setting field or control property and then call the owner's UpdateInfo so it can see the new
 * state. OnSliceUpdate reads the audio, naming, spokenNames and speakMapNames fields to build each
 * spoken sentence. The owner calls DoHitTest with a screen point to highlight the shape under it.
 */
using Gw2Api;
using Gw2Api.WvWMatches;
using Gw2WvWMapControl;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Size = System.Windows.Size;


namespace Gw2Overlay
{
    /// <summary>
    /// Interaction logic for GraphWindow.xaml
    /// </summary>
    public partial class GraphWindow : OverlayWindow
    {
        /// <summary>
        /// Comes from the factory and is also handed to the map control; CreateContextMenu and the
        /// spoken-name lookups query matchups through it.
        /// </summary>
        public WvWApi WvWApiInstance;
        private OverlordWindow _ow;
        /// <summary>
        /// Set to None in the constructor, so nothing is spoken until a sound menu item selects
        /// another value.
        /// </summary>
        public AudioNotification audio;
        public NamingConvention naming;
        public SpokenWorldNames spokenNames;
        public SpeakMapNames speakMapNames;
        /// <summary>
        /// Holds the voice name chosen in SystemVoiceClick; nothing else assigns it.
        /// </summary>
        public string voice;
        /// <summary>
        /// Holds the world id text from a world menu item's Tag; MatchClick sets it back to null,
        /// so a non-null value means the matchup was chosen by world.
        /// </summary>
        public string server;

        public GraphWindow(OverlordWindow ow)
            : base(false)
        {
            InitializeComponent();

            _ow = ow;
            audio = AudioNotification.None;

            // Holding the left button hides the owner's status tooltip; releasing it shows the
            // tooltip again and reports the window's state to the owner.
            MouseLeftButtonDown += (sender, e) => _ow.SetShowStatusTooltip(false);
            MouseLeftButtonUp += (sender, e) =>
            {
                _ow.SetShowStatusTooltip(true);
                _ow.UpdateInfo(this);
            };

            // Must be assigned before CreateContextMenu, which enumerates matchups from this
            // instance.
            WvWApiInstance = Gw2ApiFactory.WvWApi;
            wvWMapControl1.WvWApi = WvWApiInstance;
            wvWMapControl1.SliceUpdate += OnSliceUpdate;
            CreateContextMenu();

            // Runs before the first layout pass, when ActualWidth and ActualHeight are normally
            // still zero.
            System.Diagnostics.Debug.WriteLine(String.Format("WvWControl Width: {0}, Height:{1}", wvWMapControl1.ActualWidth, wvWMapControl1.ActualHeight));

        }

        /// <summary>
        /// When interactive, shows the background rectangle and a resize grip; otherwise hides
        /// both, so the overlay cannot be resized.
        /// </summary>
        protected override void OnInteractable(bool interactable)
        {
            if (interactable)
            {
                backrect.Visibility = Visibility.Visible;
                ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            }
            else
            {
                backrect.Visibility = Visibility.Hidden;
                ResizeMode = System.Windows.ResizeMode.NoResize;
            }
        }

        /// <summary>
        /// Fills three submenu templates from the window resources; each new item's Tag carries the
        /// value its click handler later reads back.
        /// </summary>
        public void CreateContextMenu()
        {
            var submenu = Resources["Matchups"] as System.Windows.Controls.MenuItem;
            var submenu2 = Resources["MatchupByWorld"] as System.Windows.Controls.MenuItem;
            var submenu3 = Resources["SystemVoice"] as System.Windows.Controls.MenuItem;
            var wna = Gw2ApiFactory.WorldNameApi;

            foreach (Matchup m in this.WvWApiInstance.GetMatchups())
            {
                System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem();
                menuItem.Header = m.GetRegionShort() + " T" + m.GetTier() + " | " + m.ToString(wna);
                menuItem.Click += new RoutedEventHandler(MatchClick);
                menuItem.Tag = m.wvw_match_id;
                submenu.Items.Add(menuItem);
            }

            // Sorts on the header text, so entries order by region code and then by the tier text
            // as strings.
            submenu.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Header", System.ComponentModel.ListSortDirection.Ascending));

            foreach (var w in wna.GetWorldNames())
            {
                System.Windows.Controls.MenuItem menuItem2 = new System.Windows.Controls.MenuItem();
                menuItem2.Header = w;
                menuItem2.Click += new RoutedEventHandler(WorldClick);
                // The Tag stores the world id rather than the name; WorldClick turns it back into
                // a name.
                var worldid = wna.GetWorldIdFromName(w);
                menuItem2.Tag = worldid;
                submenu2.Items.Add(menuItem2);
            }

            foreach (var v in TtsService.Instance.GetInstalledVoices())
            {
                var voiceInfo = v.VoiceInfo;
                System.Windows.Controls.MenuItem menuItem3 = new System.Windows.Controls.MenuItem();
                menuItem3.Header = voiceInfo.Name;
                menuItem3.Click += new RoutedEventHandler(SystemVoiceClick);
                menuItem3.Tag = voiceInfo.Name;
                submenu3.Items.Add(menuItem3);
            }
        }

        /// <summary>
        /// Only the Voice mode acts; any other audio value leaves the update silent.
        /// </summary>
        private void OnSliceUpdate(object sender, WvWMapControl.SliceUpdateEventArgs e)
        {
            var diff = e.diff;
            switch (audio)
            {
                case AudioNotification.Voice:
                    var objective = WvWApi.GetObjectivePropertyById(diff.objectiveId);
                    // Objectives that are unknown or have a point value of zero or less are not
                    // announced.
                    if (objective != null && objective.point > 0)
                    {
                        var voTxt = GetSpokenWorldName(diff.matchupId, diff.to) + " has taken " + GetSpokenObjectiveName(objective);
                        // In Auto mode the map name is added only when the owner has more than one
                        // window; On always adds it. For example, with Cardinal naming,
                        // spokenNames not set to Names, diff.to "Red" and a tag such as
                        // "X-N-Tower", the text is "Red has taken North Tower".
                        if ((speakMapNames == SpeakMapNames.Auto && _ow.WindowCount > 1) || speakMapNames == SpeakMapNames.On)
                        {
                            voTxt += " in " + GetSpokenMapName(diff.matchupId, objective);
                        }
                        TtsService.Instance.Speak(voTxt);
                    }
                    break;
            }
        }

        private void NewWindowClick(object sender, RoutedEventArgs e)
        {
            // The new window opens on the same map and matchup as this one.
            _ow.CreateNewGraphWindow(wvWMapControl1.WvWMap, wvWMapControl1.WvWMatchup);
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            // Unregisters from the owner before closing, so the owner stops tracking this window.
            _ow.CloseWindow(this);
            Close();
        }

        private void QuitClick(object sender, RoutedEventArgs e)
        {
            // Flushes pending debug output before the owner shuts the application down.
            System.Diagnostics.Debug.Flush();
            _ow.Shutdown();
        }

        private void SoundClick(object sender, RoutedEventArgs e)
        {
            var item = (System.Windows.Controls.MenuItem)sender;
            var tagValue = item.Tag.ToString();
            AudioNotification result = AudioNotification.None;
            // The parse is case-sensitive; if the Tag does not name an enum member, the field
            // keeps its old value but the owner is still updated.
            if (Enum.TryParse(tagValue, false, out result))
            {
                audio = result;
            }
            _ow.UpdateInfo(this);
        }

        private void NamingClick(object sender, RoutedEventArgs e)
        {
            var item = (System.Windows.Controls.MenuItem)sender;
            var tagValue = item.Tag.ToString();
            NamingConvention result = NamingConvention.Names;
            if (Enum.TryParse(tagValue, false, out result))
            {
                naming = result;
            }
            _ow.UpdateInfo(this);
        }

        private void SpokenNamesClick(object sender, RoutedEventArgs e)
        {
            var item = (System.Windows.Controls.MenuItem)sender;
            var tagValue = item.Tag.ToString();
            SpokenWorldNames result = SpokenWorldNames.Names;
            if (Enum.TryParse(tagValue, false, out result))
            {
                spokenNames = result;
            }
            _ow.UpdateInfo(this);
        }

        private void SpeakMapNamesClick(object sender, RoutedEventArgs e)
        {
            var item = (System.Windows.Controls.MenuItem)sender;
            var tagValue = item.Tag.ToString();
            SpeakMapNames result = SpeakMapNames.Auto;
            if (Enum.TryParse(tagValue, false, out result))
            {
                speakMapNames = result;
            }
            _ow.UpdateInfo(this);
        }

        private void SystemVoiceClick(object sender, RoutedEventArgs e)
        {
            var item = (System.Windows.Controls.MenuItem)sender;
            var tagValue = item.Tag.ToString();
            voice = tagValue;
            TtsService.Instance.SelectVoice(tagValue);
            _ow.UpdateInfo(this);
        }

        /// <summary>
        /// Takes the map from the menu item's Name, not its Tag, parsed case-insensitively.
        /// </summary>
        private void MapClick(object sender, RoutedEventArgs e)
        {
            var item = (System.Windows.Controls.MenuItem)sender;
            var mapValue = item.Name;
            try
            {
                // The position API is cleared first; if the name is not a WvWMaps member, the
                // parse throws, the map stays unchanged, and the control gets the factory's
                // position API instead.
                wvWMapControl1.PositionApi = null;
                wvWMapControl1.WvWMap = (WvWMaps)Enum.Parse(typeof(WvWMaps), mapValue, true);
            }
            catch (Exception)
            {
                wvWMapControl1.PositionApi = Gw2ApiFactory.PositionApi;
            }
            _ow.UpdateInfo(this);
        }

        private void MatchClick(object sender, RoutedEventArgs e)
        {
            var item = (System.Windows.Controls.MenuItem)sender;
            var tagValue = item.Tag.ToString();
            wvWMapControl1.WvWMatchup = tagValue;
            server = null;
            _ow.UpdateInfo(this);
        }

        private void WorldClick(object sender, RoutedEventArgs e)
        {
            var wna = Gw2ApiFactory.WorldNameApi;
            var item = (System.Windows.Controls.MenuItem)sender;
            var name = item.Tag.ToString();
            server = name;
            // Resolves the world id to a name, then to that world's matchup, and shows that match
            // id.
            wvWMapControl1.WvWMatchup = WvWApiInstance.GetMatchupByWorldName(wna.GetWorldFromId(name)).wvw_match_id;
            _ow.UpdateInfo(this);
        }

        private void ResizeClick(object sender, RoutedEventArgs e)
        {
            var item = (System.Windows.Controls.MenuItem)sender;
            // The enum member's integer value becomes both the width and the height, so the window
            // is square.
            var result = (GraphWindowSizes)Enum.Parse(typeof(GraphWindowSizes), item.Tag.ToString(), true);
            this.Width = (int)result;
            this.Height = (int)result;
            _ow.UpdateInfo(this);
        }

        private void TransparentClick(object sender, RoutedEventArgs e)
        {
            var item = (System.Windows.Controls.MenuItem)sender;
            // The Tag holds a percentage; for example "75" gives an opacity of 0.75.
            var opacity = Convert.ToInt32(item.Tag.ToString());
            this.Opacity = opacity / 100.0;
            _ow.UpdateInfo(this);
        }

        /// <summary>
        /// Converts the screen point into the map control's hit-test target coordinates; a Shape
        /// under the point is highlighted, and anything else clears the highlight. Exceptions, such
        /// as PointFromScreen on a visual not yet connected to a presentation source, are
        /// swallowed.
        /// </summary>
        public override void DoHitTest(Point pt)
        {
            try
            {
                Visual visual = wvWMapControl1.HitTestTarget;

                // Perform the hit test.
                HitTestResult result = VisualTreeHelper.HitTest(visual, visual.PointFromScreen(pt));

                if (result != null &&
                    (result.VisualHit is Shape))
                {
                    // Update the shape on the highlight element.
                    wvWMapControl1.SetHighlightElement((Shape)result.VisualHit);
                }
                else
                {
                    wvWMapControl1.ClearHighlightElement(true);
                }
            }
            catch (Exception)
            {
            }
        }

        #region Audio/Visual Formatting
        private string GetSpokenObjectiveName(WvWObjective objective)
        {
            // Tags are split on '-': the first part marks the map, the second a direction
            // abbreviation and the third the objective type.
            var names = objective.tag.Split("-".ToCharArray());
            // Objectives tagged "EB" always use their full name, whatever the naming setting.
            if (names[0] == "EB")
            {
                return objective.name;
            }

            switch (naming)
            {
                case NamingConvention.Cardinal:
                    return GetCardinalDirection(names[1]) + " " + names[2];
                case NamingConvention.CardinalExceptKeeps:
                    if (names[2] == "Keep")
                    {
                        // Keeps use the last word of their name; a name "A B C" gives "C".
                        return objective.name.Split(" ".ToCharArray()).Last();
                    }
                    else
                    {
                        return GetCardinalDirection(names[1]) + " " + names[2];
                    }
                case NamingConvention.Names:
                    return objective.name;
            }
            return objective.name;
        }

        private string GetCardinalDirection(String abbr)
        {
            switch (abbr)
            {
                case "N":
                    return "North";
                case "NE":
                    return "North-East";
                case "NW":
                    return "North-West";
                case "E":
                    return "East";
                case "W":
                    return "West";
                case "SE":
                    return "South-East";
                case "SW":
                    return "South-West";
                case "S":
                    return "South";
                case "C":
                    return "Central";
            }
            // An unknown abbreviation gives an empty string, so the spoken name starts with a bare
            // space before the type.
            return "";
        }

        private string GetSpokenWorldName(string matchupId, string color)
        {
            if (spokenNames == SpokenWorldNames.Names)
            {
                var wna = Gw2ApiFactory.WorldNameApi;
                // First throws if no matchup has this id.
                var matchup = WvWApiInstance.GetMatchups().Where(m => m.wvw_match_id == matchupId).First();

                switch (color.ToLower())
                {
                    case "red":
                        return wna.GetWorldFromId(matchup.red_world_id);
                    case "blue":
                        return wna.GetWorldFromId(matchup.blue_world_id);
                    case "green":
                        return wna.GetWorldFromId(matchup.green_world_id);
                }
                // A color other than red, blue or green yields an empty name.
                return "";
            }
            else
            {
                // In any other mode the color text is spoken as given, keeping its case.
                return color;
            }
        }

        /// <summary>
        /// Borderlands are named after the world that holds that color in the matchup; a map
        /// outside the four cases gives an empty string.
        /// </summary>
        private string GetSpokenMapName(string matchupID, WvWObjective objective)
        {
            switch (objective.map)
            {
                case WvWMaps.Center:
                    return "Eternal Battlegrounds";
                case WvWMaps.RedHome:
                    return GetSpokenWorldName(matchupID, "red") + " Borderlands";
                case WvWMaps.GreenHome:
                    return GetSpokenWorldName(matchupID, "green") + " Borderlands";
                case WvWMaps.BlueHome:
                    return GetSpokenWorldName(matchupID, "blue") + " Borderlands";
            }
            return "";
        }

        #endregion Audio/Visual Formatting

        private void WindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Forces the height to equal the new width, keeping the window square while the user
            // resizes it.
            this.Height = e.NewSize.Width;
            _ow.UpdateInfo(this);
        }
    }
}
