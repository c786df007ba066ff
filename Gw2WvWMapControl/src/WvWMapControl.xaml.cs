/*
 * Shows one WvW map as tagged shapes, one per objective, and colours each shape by the owner that
 * a Gw2Api.WvWApi reports for the chosen matchup. EB_Structures holds Eternal Battlegrounds and
 * BL_Structures is shared by the three home maps. _currentParent tracks whichever panel is
 * visible, and every colouring pass walks that panel. RefreshMap paints from scratch, and DoUpdate
 * repaints objectives named in api update events, on the UI thread. A one-second timer moves
 * recent captures through resource brushes with -RI-n suffixes. SetHighlightElement scales a shape
 * and fills HighlightObjective for the status popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Shapes;

namespace Gw2WvWMapControl
{
    /// <summary>
    /// Interaction logic for WvWMapControl.xaml
    /// </summary>
    public partial class WvWMapControl : UserControl
    {
        #region Event handling
        /// <summary>
        /// Raised once for each objective change that DoUpdate applies, always on the UI thread.
        /// </summary>
        public delegate void SliceUpdateHandler(object sender, SliceUpdateEventArgs data );
        public event SliceUpdateHandler SliceUpdate;
        public class SliceUpdateEventArgs : EventArgs
        {
            /// <summary>
            /// The change that caused the event. DoUpdate only sends changes for the current
            /// matchup and map.
            /// </summary>
            public Gw2Api.WvWObjectiveDiff diff;

            public SliceUpdateEventArgs(Gw2Api.WvWObjectiveDiff d)
            {
                diff = d;
            }
        }
        #endregion

        public WvWMapControl()
        {
            InitializeComponent();
            // Starts on the Eternal Battlegrounds panel to match the WvWMap default, so the first
            // map switch has a panel to hide.
            this._currentParent = this.EB_Structures;
          

            // Start timer
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                // The timer and the Loaded/Unloaded handlers are only set up outside the designer,
                // so design view never ticks.
                _timer = new DispatcherTimer();
                _timer.Tick += new EventHandler(TimerTick);
                _timer.Interval = new TimeSpan(0, 0, 1);
                _timer.Start();
                // Leaving the window stops the timer and the api's updates, which would otherwise
                // keep this control alive and repainting. Coming back starts both again.
                Unloaded += (sender, e) => { _timer.Stop(); if (null != WvWApi) WvWApi.Update -= HandleUpdate; };
                // The handler is removed before it is added, which keeps a single subscription
                // even if the WvWApi setter already subscribed before loading.
                Loaded += (sender, e) => { _timer.Start(); if (null != WvWApi) { WvWApi.Update -= HandleUpdate; WvWApi.Update += HandleUpdate; } };
            }
        }

        // Static dependency properties
        #region Dependency Properties
        public static readonly DependencyProperty WvWApiProperty =
            DependencyProperty.Register( "WvWApi", typeof(Gw2Api.WvWApi), typeof( WvWMapControl ), new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.AffectsRender ) );
        // See: http://msdn.microsoft.com/en-us/library/bb613563.aspx            
        public static readonly DependencyProperty WvWMapProperty =
            DependencyProperty.Register("WvWMap", typeof(Gw2Api.WvWMaps), typeof(WvWMapControl), new FrameworkPropertyMetadata(Gw2Api.WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, FrameworkPropertyMetadataOptions.AffectsRender ));

        public static readonly DependencyProperty WvWMatchupProperty =
            DependencyProperty.Register( "WvWMatchup", typeof(string), typeof(WvWMapControl), new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.AffectsRender ) );

        public static readonly DependencyProperty PositionApiProperty = 
            DependencyProperty.Register( "PositionApi", typeof(Gw2Api.PositionApi), typeof(WvWMapControl), new FrameworkPropertyMetadata(null,FrameworkPropertyMetadataOptions.AffectsRender ) );

        /// <summary>
        /// Registered without render options because the wrapper setter opens and closes the popup,
        /// not layout.
        /// </summary>
        public static readonly DependencyProperty HighlightObjectiveProperty =
            DependencyProperty.Register( "HighlightObjective", typeof(WvWObjectiveDisplay), typeof(WvWMapControl), new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.None ) );
        /// <summary>
        /// Defaults to true. When false, HighlightObjective is still stored but the popup stays
        /// closed.
        /// </summary>
        public static readonly DependencyProperty ShowStatusTooltipProperty =
            DependencyProperty.Register("ShowStatusTooltip", typeof(bool), typeof(WvWMapControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));
        #endregion

        /// <summary>
        /// The panel whose shapes are visible and hit-testable. RefreshMap, DoUpdate and TimerTick
        /// only repaint its children.
        /// </summary>
        private Panel _currentParent;
        /// <summary>
        /// The shape that currently carries the extra ScaleTransform, or null when nothing is
        /// highlighted.
        /// </summary>
        private UIElement _currentHighlight = null;
        private DispatcherTimer _timer;

        #region Internal helper functions
        /// <summary>
        /// Aid: http://stackoverflow.com/questions/974598/find-all-controls-in-wpf-window-by-type
        /// </summary>
        private static void GetLogicalChildCollection<T>(DependencyObject parent, List<T> logicalCollection) where T : DependencyObject
        {
            // Walks the logical tree depth-first and appends every descendant of type T. It
            // recurses into matches too, so nested matches are found. Children that are not
            // DependencyObjects, such as plain text content, are skipped.
            System.Collections.IEnumerable children = LogicalTreeHelper.GetChildren(parent);
            foreach (object child in children)
            {
                if (child is DependencyObject)
                {
                    DependencyObject depChild = child as DependencyObject;
                    if (child is T)
                    {
                        logicalCollection.Add(child as T);
                    }
                    GetLogicalChildCollection(depChild, logicalCollection);
                }
            }
        }
        #endregion

        public System.Windows.UIElement HitTestTarget
        {
            get
            {
                // Points callers at the visible structures panel, and falls back to the control
                // itself when no panel is set.
                if (null != this._currentParent)
                {
                    return _currentParent;
                }
                return this;
            }
        }

        #region Wrappers around properties
        /// <summary>
        /// Bindings and XAML assign through SetValue and bypass this setter. Its unsubscribe,
        /// refresh, registration and subscribe steps only run when code assigns the property.
        /// </summary>
        public Gw2Api.WvWApi WvWApi
        {
            get { return (Gw2Api.WvWApi)GetValue(WvWApiProperty); }
            set 
            {
                // Detaches from the previous api first, so an old api no longer triggers DoUpdate
                // on this control.
                if (null != WvWApi)
                {
                    this.WvWApi.Update -= new Gw2Api.BaseApi.UpdateHandler(this.HandleUpdate);
                }
                // Stored before RefreshMap, because RefreshMap reads the api back through this
                // property.
                SetValue( WvWApiProperty, value );
                RefreshMap();
                if (null != WvWMatchup)
                {
                    value.AddMatchupToRefreshList(this.WvWMatchup);
                }
                value.SetAutoUpdate( true );
                value.Update += new Gw2Api.BaseApi.UpdateHandler( this.HandleUpdate );
            }
        }
        public Gw2Api.WvWMaps WvWMap
        {
            get { return (Gw2Api.WvWMaps)GetValue(WvWMapProperty); }
            set 
            { 
                // Stored before the panel swap so that RefreshMap below resolves shape tags
                // against the new map.
                SetValue(WvWMapProperty, value);
                // A switch demotes the old panel (z-index 0, hidden, not hit-testable) and
                // promotes the new one to z-index 1000. Red, Blue and Green share BL_Structures
                // because tags are resolved per map through GetObjectivePropertyByTag. Any other
                // map value leaves the current panel in place.
                if (value == Gw2Api.WvWMaps.MAP_ETERNAL_BATTLEGROUNDS)
                {
                    Panel.SetZIndex(_currentParent, 0);
                    _currentParent.IsHitTestVisible = false;
                    _currentParent.Visibility = System.Windows.Visibility.Hidden;
                    _currentParent = this.EB_Structures;
                    _currentParent.Visibility = System.Windows.Visibility.Visible;
                    _currentParent.IsHitTestVisible = true;
                    Panel.SetZIndex(_currentParent, 1000);
                }
                else if ( value == Gw2Api.WvWMaps.MAP_RED || value == Gw2Api.WvWMaps.MAP_BLUE || value == Gw2Api.WvWMaps.MAP_GREEN )
                {
                    Panel.SetZIndex(_currentParent, 0);
                    _currentParent.IsHitTestVisible = false;
                    _currentParent.Visibility = System.Windows.Visibility.Hidden;
                    _currentParent = this.BL_Structures;
                    _currentParent.Visibility = System.Windows.Visibility.Visible;
                    _currentParent.IsHitTestVisible = true;
                    Panel.SetZIndex(_currentParent, 1000);
                }
                RefreshMap();
            }
        }
        public string WvWMatchup
        {
            get { return (string)GetValue(WvWMatchupProperty); }
            // When an api is already set, a non-null matchup joins its refresh list. RefreshMap
            // then repaints, or returns early if the api or matchup is still missing.
            set { SetValue(WvWMatchupProperty, value); if (null != value && null != WvWApi) { WvWApi.AddMatchupToRefreshList(value); } RefreshMap(); }
        }
        public Gw2Api.PositionApi PositionApi
        {
            get { return (Gw2Api.PositionApi)GetValue(PositionApiProperty); }
            set
            {
                SetValue(PositionApiProperty, value);
            }
        }
        public WvWObjectiveDisplay HighlightObjective
        {
            get { return (WvWObjectiveDisplay)GetValue(HighlightObjectiveProperty); }
            set 
            { 
                SetValue(HighlightObjectiveProperty, value);
                // Changing ShowStatusTooltip later does not open or close the popup by itself;
                // only the next assignment here does.
                if( value != null && ShowStatusTooltip ) 
                { 
                    this.statusPopup.IsOpen = true; 
                } 
                else 
                { 
                    this.statusPopup.IsOpen = false; 
                }
            }
        }
        public bool ShowStatusTooltip
        {
            get { return (bool)GetValue(ShowStatusTooltipProperty); }
            set { SetValue(ShowStatusTooltipProperty, value); }
        }
        #endregion

        private void RefreshMap()
        {
            // First logs every Shape in the whole logical tree, both panels included, with tag and
            // size. This happens even before the connection check.
            List<Shape> foundElements = new List<Shape>();
            GetLogicalChildCollection(this, foundElements);
            foreach (Shape shape in foundElements)
            {
                System.Diagnostics.Debug.WriteLine("Tag:" + shape.Tag + ", Width:" + shape.ActualWidth + ", Height:" + shape.ActualHeight);
            }

            if( null == WvWApi || WvWMatchup == null || WvWMatchup.Length == 0 )
            {
                // Not yet connected, bail out.
                return;
            }
            // Makes sure the matchup is on the refresh list and fetched before owners are read
            // below.
            WvWApi.AddMatchupToRefreshList( this.WvWMatchup );
            WvWApi.GetMatchup( WvWMatchup );
            WvWApi.SetAutoUpdate(true);

            // A change to an objective in this matchup within the last five minutes adds "-RI-1".
            // For example, Blue-owned and captured two minutes ago gives "Brush-B-RI-1".
            List<Gw2Api.WvWObjectiveDiff> fiveMinuteChanges = WvWApi.GetAllChangesInLast5Mins();
            foreach( UIElement element in _currentParent.Children )
            {
                if (!(element is Shape)) continue;
                Shape slice = element as Shape;
                Gw2Api.WvWObjective mapProp = Gw2Api.WvWApi.GetObjectivePropertyByTag(this.WvWMap, slice.Tag.ToString());
                // Shapes whose tag names no objective on the current map keep their current fill.
                if( null == mapProp ) continue;
                int objectiveId = mapProp.id;
                Gw2Api.WvWFactions gw2Owner = WvWApi.GetObjectiveOwner(this.WvWMatchup, objectiveId);
                string brushName = "Brush-Default";
                switch( gw2Owner )
                {
                    case Gw2Api.WvWFactions.Red:
                        brushName = "Brush-R";
                        break;
                    case Gw2Api.WvWFactions.Blue:
                        brushName = "Brush-B";
                        break;
                    case Gw2Api.WvWFactions.Green:
                        brushName = "Brush-G";
                        break;
                    case Gw2Api.WvWFactions.Neutral:
                    default:
                        break;
                }
                if (fiveMinuteChanges.Where(d => d.matchupId == WvWMatchup).Select(d => d.objectiveId).Contains(objectiveId))
                {
                    brushName += "-RI-1";
                }
                slice.Fill = (Brush)this.Resources[brushName];
            }
        }

        private void HandleUpdate( List<Gw2Api.BaseDiff> diffs )
        {
            // BeginInvoke queues DoUpdate on the control's dispatcher and returns at once, so
            // fills are only touched on the UI thread, whatever thread raises Update.
            Dispatcher.BeginInvoke( new Gw2Api.BaseApi.UpdateHandler( DoUpdate ), diffs );
        }
        private void DoUpdate( List<Gw2Api.BaseDiff> diffs )
        {
            // Check our character position api to see if we've moved maps
            if (null != PositionApi)
            {
                // Follows the player: when the position api reports another map, assigning WvWMap
                // swaps panels and repaints before any diffs are applied.
                Gw2Api.WvWMaps pos = PositionApi.GetCurrentMap();
                if (pos != WvWMap)
                {
                    WvWMap = pos;
                }
            }

            // Diffs for other matchups, for unknown objectives, or for objectives on other maps
            // are skipped.
            foreach (Gw2Api.WvWObjectiveDiff diff in diffs)
            {
                if (diff.matchupId != this.WvWMatchup) continue;

                // Ignore objectives we don't have map data for
                Gw2Api.WvWObjective objProps = Gw2Api.WvWApi.GetObjectivePropertyById(diff.objectiveId);
                if (objProps == null || objProps.map != WvWMap) continue;

                // Neutral, Red, Blue, Green 
                string brushName;
                // A fresh capture gets the -RI-3 brush of its new owner, the same stage TimerTick
                // gives changes under 3:30 old. Any other owner text gets Brush-Default.
                if (diff.to == "Red")
                {
                    brushName = "Brush-R-RI-3";
                }
                else if (diff.to == "Blue")
                {
                    brushName = "Brush-B-RI-3";
                }
                else if (diff.to == "Green")
                {
                    brushName = "Brush-G-RI-3";
                }
                else
                {
                    brushName = "Brush-Default";
                }

                string tag = objProps.tag;
                // Only the first shape with a matching tag is recoloured, and the event is raised
                // even when no shape matched.
                foreach (Shape slice in _currentParent.Children)
                {
                    if (slice.Tag != null && slice.Tag.ToString() == tag)
                    {
                        slice.Fill = (Brush)this.Resources[brushName];
                        break;
                    }
                }
                OnSliceUpdate(new SliceUpdateEventArgs(diff));
            }
        }

        protected void OnSliceUpdate(SliceUpdateEventArgs args)
        {
            // Handlers run synchronously, so a slow subscriber delays the remaining diffs in
            // DoUpdate.
            if (null != SliceUpdate)
            {
                SliceUpdate(this, args);
            }
        }

        #region Event handling functions

        private void Path_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Only writes the mouse event to the debug output.
            System.Diagnostics.Debug.WriteLine( e );
        }
        #endregion
        public void SetHighlightElement( Shape element )
        {
            // Does nothing without an api, because the popup data below comes from it. A repeat
            // call for the same shape is ignored, so the scale is never stacked.
            if (null == WvWApi) return;
            if ( element == _currentHighlight )
                return;
            // Moving to another shape removes the old scale but leaves the popup open, since
            // HighlightObjective is replaced below. A null element clears the highlight and closes
            // the popup.
            ClearHighlightElement( null == element );
            if (null == element) return;
            _currentHighlight = element;
            // The shape's RenderTransform must be a TransformGroup. The 1.1 scale is inserted
            // first so it applies before the shape's other transforms, and ClearHighlightElement
            // removes it again.
            TransformGroup group = (TransformGroup)element.RenderTransform;
            ScaleTransform st = new ScaleTransform( 1.1, 1.1, 0.5, 0.5 );
            group.Children.Insert(0, st);
            Gw2Api.WvWObjective objProps = Gw2Api.WvWApi.GetObjectivePropertyByTag(WvWMap, element.Tag.ToString() );
            if (null != objProps)
            {
                int objectiveId = objProps.id;
                Gw2Api.WvWMatchDetails.WvWMap.Objective ObjectiveStatus = WvWApi.GetLiveObjectiveById(WvWMatchup, objectiveId);

                var fiveMinuteChanges = WvWApi.GetAllChangesInLast5Mins();
                var changesToThis = fiveMinuteChanges.Where(d => d.matchupId == WvWMatchup && d.objectiveId == objectiveId);
                WvWObjectiveDisplay t;
                // ts is the time of the first recent change to this objective, or
                // DateTime.MinValue when there is none. MinValue makes ObjectiveDisplayConverter's
                // countdown negative, so the popup shows no timer line.
                if ( changesToThis.Count() > 0 )
                {
                    t = new WvWObjectiveDisplay(Gw2Api.WvWApi.GetObjectiveNameFromId(objectiveId), ObjectiveStatus.owner, ObjectiveStatus.GuildName, changesToThis.First().ts );
                }
                else
                {
                    t = new WvWObjectiveDisplay(Gw2Api.WvWApi.GetObjectiveNameFromId(objectiveId), ObjectiveStatus.owner, ObjectiveStatus.GuildName, DateTime.MinValue);
                }
                this.HighlightObjective = t;
            }
        }
        public void ClearHighlightElement( bool hidePopup = true )
        {
            // Removes the first ScaleTransform in the group, which is the one SetHighlightElement
            // inserted at index 0.
            if (null == this._currentHighlight) return;
            TransformGroup group = (TransformGroup)_currentHighlight.RenderTransform;
            Transform transform = null;
            foreach( Transform trans in group.Children )
            {
                if (trans is ScaleTransform)
                {
                    transform = trans;
                    break;
                }
            }
            if (null != transform)
            {
                group.Children.Remove(transform);
            }
            // With hidePopup false, the stale _currentHighlight and HighlightObjective are kept
            // because the caller overwrites both straight afterwards.
            if (hidePopup)
            {
                _currentHighlight = null;
                this.HighlightObjective = null;
            }
        }

        private string GetBrushnameForObjectiveId(int objectiveId, List<Gw2Api.WvWObjectiveDiff> changes1, List<Gw2Api.WvWObjectiveDiff> changes2, List<Gw2Api.WvWObjectiveDiff> changes3)
        {
            // Builds the base name from the live owner. It then appends the suffix of the first
            // list, in parameter order, that holds a change to this objective in the current
            // matchup.
            Gw2Api.WvWFactions gw2Owner = WvWApi.GetObjectiveOwner(this.WvWMatchup, objectiveId);
            string brushName = "Brush-Default";
            switch (gw2Owner)
            {
                case Gw2Api.WvWFactions.Red:
                    brushName = "Brush-R";
                    break;
                case Gw2Api.WvWFactions.Blue:
                    brushName = "Brush-B";
                    break;
                case Gw2Api.WvWFactions.Green:
                    brushName = "Brush-G";
                    break;
                case Gw2Api.WvWFactions.Neutral:
                default:
                    break;
            }
            if (changes1.Where(d => d.matchupId == WvWMatchup).Select(d => d.objectiveId).Contains(objectiveId))
            {
                brushName += "-RI-1";
            }
            else if (changes2.Where(d => d.matchupId == WvWMatchup).Select(d => d.objectiveId).Contains(objectiveId))
            {
                brushName += "-RI-2";
            }
            else if (changes3.Where(d => d.matchupId == WvWMatchup).Select(d => d.objectiveId).Contains(objectiveId))
            {
                brushName += "-RI-3";
            }
            return brushName;
        }

        private void TimerTick(object sender, EventArgs evt)
        {
            if (null == WvWApi) return;
            // Three age windows of recent changes: 0 to 3:30, 3:30 to 4:30, and 4:30 to 5:00.
            var changes1 = WvWApi.GetAllChangesBetweenTimespans(new TimeSpan(0, 0, 0), new TimeSpan(0, 3, 30));
            var changes2 = WvWApi.GetAllChangesBetweenTimespans(new TimeSpan(0, 3, 30), new TimeSpan(0, 4, 30));
            var changes3 = WvWApi.GetAllChangesBetweenTimespans(new TimeSpan(0, 4, 30), new TimeSpan(0, 5, 00));

            foreach (UIElement element in _currentParent.Children)
            {
                if (!(element is Shape)) continue;
                Shape slice = element as Shape;
                // Only slices whose Fill is a LinearGradientBrush are revisited. Any other fill
                // stays until RefreshMap or DoUpdate repaints it.
                if (!(slice.Fill is LinearGradientBrush)) continue;
                Gw2Api.WvWObjective mapProp = Gw2Api.WvWApi.GetObjectivePropertyByTag(this.WvWMap, slice.Tag.ToString());
                if (null == mapProp) continue;
                int objectiveId = mapProp.id;
                // The oldest window is passed first, so 4:30–5:00 gives -RI-1, 3:30–4:30 gives
                // -RI-2 and 0–3:30 gives -RI-3. For example, Red-owned and captured 4 minutes ago
                // gives "Brush-R-RI-2", while six minutes ago gives plain "Brush-R".
                string brushName = GetBrushnameForObjectiveId( objectiveId, changes3, changes2, changes1 );
                slice.Fill = (Brush)this.Resources[brushName];
            }

            // Lame way to force binding update, but automagical updates to the globalcontext time are
            // hard to come by
            this.statusText.GetBindingExpression(TextBlock.TextProperty).UpdateTarget();
        }
    }
}
