/*
 * Rebuilds the overlay windows from the JSON in Settings.Default.WindowPosition, and writes that
 * JSON again whenever a window opens or closes. Every window is made by NewWindow and goes through
 * ShowWindow, which adds it to the shared window list, gives it the current interactable state and
 * saves. CloseWindow removes a window and saves, and ends the program when the list is empty. The
 * timer tick reads Ctrl, Shift and the cursor, and compares the keys with the state it stored on
 * the last tick, so windows are switched only when that state changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Gw2Api;
using Gw2Api.WvWMatches;
using Gw2Overlay.Properties;
using Newtonsoft.Json;

namespace Gw2Overlay
{
    /// <summary>
    /// A hidden window that owns the overlay windows: it opens, saves and closes them. Every
    /// 100 ms it passes the cursor to each window's hit test, and makes them all interactable
    /// while Ctrl and Shift are both held down.
    /// </summary>
    public class OverlordWindow : Window
    {
        /// <summary>
        /// One window's state as Settings.Default.WindowPosition keeps it.
        /// </summary>
        private class SavedWindow
        {
            public double Left, Top, Width, Height, Opacity;
            public WvWMaps Map;
            public string Matchup;
            public bool AutoMap;
            public AudioNotification Audio;
            public NamingConvention Naming;
            public SpokenWorldNames SpokenNames;
            public SpeakMapNames SpeakMapNames;
            public string Voice;
            public string Server;
        }

        private struct POINT
        {
            public int X;
            public int Y;
        }

        private const int VK_SHIFT = 0x10;
        private const int VK_CONTROL = 0x11;

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int key);

        private readonly List<GraphWindow> _windows = new List<GraphWindow>();
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        private bool _interactable = false;

        public OverlordWindow()
        {
            // When the setting deserializes to null, an empty list stands in, so the count check
            // below still opens a window.
            List<SavedWindow> saved = JsonConvert.DeserializeObject<List<SavedWindow>>(Settings.Default.WindowPosition) ?? new List<SavedWindow>();
            foreach (SavedWindow window in saved)
            {
                RestoreWindow(window);
            }
            // With no saved windows, one Eternal Battlegrounds window opens with no matchup.
            if (0 == _windows.Count)
            {
                CreateNewGraphWindow(WvWMaps.MAP_ETERNAL_BATTLEGROUNDS, null);
            }
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            _timer.Tick += TimerTick;
            _timer.Start();
        }

        public int WindowCount
        {
            get { return _windows.Count; }
        }

        public void CreateNewGraphWindow(WvWMaps map, string matchup)
        {
            ShowWindow(NewWindow(map, matchup));
        }

        private GraphWindow NewWindow(WvWMaps map, string matchup)
        {
            GraphWindow window = new GraphWindow(this);
            window.wvWMapControl1.WvWMap = map;
            window.wvWMapControl1.WvWMatchup = matchup;
            return window;
        }

        private void ShowWindow(GraphWindow window)
        {
            _windows.Add(window);
            // This runs before Show, while the window has no handle yet; OverlayWindow keeps the
            // choice and applies it once the handle exists. A window opened while Ctrl and Shift
            // are held therefore starts interactable.
            window.SetInteractable(_interactable);
            window.Show();
            // The window is already in the list, so this save includes it.
            UpdateInfo(window);
        }

        private void RestoreWindow(SavedWindow saved)
        {
            // The saved matchup id is the fallback when no saved world is set, or when the world's
            // current match can't be found.
            string matchup = saved.Matchup;
            if (null != saved.Server)
            {
                // Matchups change from week to week: a saved world picks its current one.
                Matchup current = Gw2ApiFactory.WvWApi.GetMatchupByWorldName(Gw2ApiFactory.WorldNameApi.GetWorldFromId(saved.Server));
                if (null != current) matchup = current.wvw_match_id;
            }
            GraphWindow window = NewWindow(saved.Map, matchup);
            window.Left = saved.Left;
            window.Top = saved.Top;
            window.Width = saved.Width;
            window.Height = saved.Height;
            window.Opacity = saved.Opacity;
            window.audio = saved.Audio;
            window.naming = saved.Naming;
            window.spokenNames = saved.SpokenNames;
            window.speakMapNames = saved.SpeakMapNames;
            window.voice = saved.Voice;
            window.server = saved.Server;
            // UpdateInfo saves AutoMap as whether PositionApi is set, so setting it here restores
            // the same flag on the next save.
            if (saved.AutoMap)
            {
                window.wvWMapControl1.PositionApi = Gw2ApiFactory.PositionApi;
            }
            // A saved voice that is no longer installed leaves the default voice.
            if (TtsService.Instance.GetInstalledVoices().Any(v => v.VoiceInfo.Name == saved.Voice))
            {
                TtsService.Instance.SelectVoice(saved.Voice);
            }
            ShowWindow(window);
        }

        /// <summary>
        /// Saves the state of every open window.
        /// </summary>
        public void UpdateInfo(GraphWindow window)
        {
            // Windows are saved in list order, and the constructor restores them in that order, so
            // they reopen in the same order.
            Settings.Default.WindowPosition = JsonConvert.SerializeObject(_windows.Select(w => new SavedWindow
            {
                Left = w.Left,
                Top = w.Top,
                Width = w.Width,
                Height = w.Height,
                Opacity = w.Opacity,
                Map = w.wvWMapControl1.WvWMap,
                Matchup = w.wvWMapControl1.WvWMatchup,
                AutoMap = null != w.wvWMapControl1.PositionApi,
                Audio = w.audio,
                Naming = w.naming,
                SpokenNames = w.spokenNames,
                SpeakMapNames = w.speakMapNames,
                Voice = w.voice,
                Server = w.server
            }).ToList());
            Settings.Default.Save();
        }

        /// <summary>
        /// Forgets the window; once none is left, the program ends.
        /// </summary>
        public void CloseWindow(GraphWindow window)
        {
            // The window is removed before the save, so the closed window is left out of the
            // settings.
            _windows.Remove(window);
            UpdateInfo(window);
            if (0 == _windows.Count)
            {
                Shutdown();
            }
        }

        public void Shutdown()
        {
            // The state is saved once more before the application ends.
            UpdateInfo(null);
            Application.Current.Shutdown();
        }

        public void SetShowStatusTooltip(bool show)
        {
            foreach (GraphWindow window in _windows)
            {
                window.wvWMapControl1.ShowStatusTooltip = show;
            }
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // The high bit of GetAsyncKeyState is set while the key is down.
            bool interactable = GetAsyncKeyState(VK_CONTROL) < 0 && GetAsyncKeyState(VK_SHIFT) < 0;
            POINT cursor;
            GetCursorPos(out cursor);
            // A window may close during its hit test, so the loop runs over a copy.
            foreach (GraphWindow window in _windows.ToList())
            {
                // SetInteractable is called only on the tick where the Ctrl and Shift state
                // changes, not on every tick.
                if (interactable != _interactable)
                {
                    window.SetInteractable(interactable);
                }
                // GetCursorPos gives screen coordinates, and DoHitTest takes the position in that
                // form.
                window.DoHitTest(new Point(cursor.X, cursor.Y));
            }
            // The stored state is updated only after the loop, so every window in the copy sees
            // the same change.
            _interactable = interactable;
        }
    }
}
