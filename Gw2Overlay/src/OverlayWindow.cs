using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Gw2Overlay
{
    /// <summary>
    /// A topmost window over the game, out of the taskbar. While it isn't interactable, its clicks
    /// pass through to the game.
    /// </summary>
    public abstract class OverlayWindow : Window
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x20;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private bool _interactable;

        public OverlayWindow(bool interactable)
        {
            _interactable = interactable;
            Topmost = true;
            ShowInTaskbar = false;
            // The handle exists only from here on; SetInteractable before it keeps the choice.
            SourceInitialized += (sender, e) => SetInteractable(_interactable);
        }

        public void SetInteractable(bool interactable)
        {
            _interactable = interactable;
            IntPtr handle = new WindowInteropHelper(this).Handle;
            if (IntPtr.Zero != handle)
            {
                int style = GetWindowLong(handle, GWL_EXSTYLE);
                SetWindowLong(handle, GWL_EXSTYLE, interactable ? style & ~WS_EX_TRANSPARENT : style | WS_EX_TRANSPARENT);
            }
            OnInteractable(interactable);
        }

        protected virtual void OnInteractable(bool interactable)
        {
        }

        /// <summary>
        /// Called with the cursor's screen position, also while clicks pass through.
        /// </summary>
        public abstract void DoHitTest(Point screenPoint);

        /// <summary>
        /// While interactable, a left-button drag moves the window. The drag starts once the
        /// button-down has reached the window's own handlers. DragMove's modal loop swallows the
        /// button-up, so it is raised here when the drag ends.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!_interactable) return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Mouse.LeftButton != MouseButtonState.Pressed) return;
                DragMove();
                RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Left) { RoutedEvent = MouseLeftButtonUpEvent });
            }));
        }
    }
}
