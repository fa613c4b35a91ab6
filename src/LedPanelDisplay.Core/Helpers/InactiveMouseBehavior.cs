/*
 * Hides the mouse cursor over a window after a set time with no pointer input, and shows it again
 * on the next move, click or wheel turn. AttachIfEnabled builds a Session and starts it now or on
 * the window's first Loaded event. The session counts activity from the window's preview mouse
 * events and from a quarter-second timer that polls the screen cursor position, so movement is
 * still seen when those events stop arriving. Hiding lowers the Win32 ShowCursor counter below
 * zero and sets the window cursor to none. Closing the window undoes the hide and detaches every
 * handler.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using DispatcherTimer = System.Windows.Threading.DispatcherTimer;
using LedPanelDisplay.Models;

namespace LedPanelDisplay.Helpers;

/// <summary>
/// Idle cursor-hide behavior: starts once (unless mode is none or idle is zero). Requires a Windows <see cref="Window"/>;
/// if the window already loaded, starts immediately; otherwise subscribes to Loaded.
/// </summary>
public static class InactiveMouseBehavior
{
    public static void AttachIfEnabled(Window? window, InactiveMouseAction mode, double idleSeconds)
    {
        if (window == null)
            return;
        // With the None mode or an idle time of zero or less, no session is made and no handlers
        // are attached.
        if (mode == InactiveMouseAction.None || idleSeconds <= 0)
            return;

        var session = new Session(window, mode, TimeSpan.FromSeconds(idleSeconds));
        if (window.IsLoaded)
        {
            session.Start();
        }
        else
        {
            // The handler refers to itself so it can unsubscribe the first time it runs, which
            // means Start is called only once even if Loaded fires again.
            RoutedEventHandler? onLoaded = null;
            onLoaded = (_, _) =>
            {
                window.Loaded -= onLoaded;
                session.Start();
            };
            window.Loaded += onLoaded;
        }
    }

    /// <summary>
    /// Caps the ShowCursor calls made by one hide or unhide, so those loops end even if the counter
    /// never crosses zero.
    /// </summary>
    private const int MaxShowCursorAdjustIterations = 256;

    private sealed class Session
    {
        private readonly Window _window;
        private readonly InactiveMouseAction _mode;
        private readonly TimeSpan _threshold;
        private readonly Cursor _originalCursor;
        /// <summary>
        /// Ticks on the dispatcher of the thread that creates the session, and its interval limits
        /// how soon a hide can follow the threshold; with 5 idle seconds, the cursor hides between
        /// 5 and 5.25 seconds after the last activity.
        /// </summary>
        private readonly DispatcherTimer _timer = new()
        {
            Interval = TimeSpan.FromMilliseconds(250)
        };

        private DateTime _lastActivityUtc;
        /// <summary>
        /// True while the cursor is hidden by this session; it stops repeated hiding and tells
        /// ResetActivity and teardown that there is something to undo.
        /// </summary>
        private bool _actionApplied;
        /// <summary>
        /// Holds a real position only while _haveSampledCursorScreen is true.
        /// </summary>
        private POINT _lastSampledCursorScreen;
        private bool _haveSampledCursorScreen;

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT lpPoint);

        /// <summary>Adjusts the calling thread's display cursor visibility ref count (Win32).</summary>
        [DllImport("user32.dll")]
        private static extern int ShowCursor(bool bShow);

        public Session(Window window, InactiveMouseAction mode, TimeSpan threshold)
        {
            _window = window;
            _mode = mode;
            _threshold = threshold;
            // Falls back to Arrow so that restoring after a hide always sets a definite cursor.
            _originalCursor = window.Cursor ?? Cursors.Arrow;
            _timer.Tick += OnTimerTick;
            // Preview events tunnel from the window down, so the window sees input even when a
            // child element handles it.
            window.PreviewMouseMove += OnPointerActivity;
            window.PreviewMouseDown += OnPointerActivity;
            window.PreviewMouseWheel += OnPointerActivity;
            window.Closed += OnClosedCleanup;
        }

        public void Start()
        {
            // Resets the idle clock so the delay counts from Start, not from construction, which
            // may come well before Loaded.
            _lastActivityUtc = DateTime.UtcNow;
            CaptureCursorSample();
            _timer.Start();
        }

        private void OnPointerActivity(object sender, RoutedEventArgs e)
        {
            // The activity fields and the window cursor belong to the window's thread, so calls
            // from other threads are queued onto it.
            if (_window.Dispatcher.CheckAccess())
                ResetActivity();
            else
                _window.Dispatcher.InvokeAsync(ResetActivity);
        }

        private void ResetActivity()
        {
            _lastActivityUtc = DateTime.UtcNow;
            // Only Hide mode changes the cursor, so only it has a hide to undo.
            if (_actionApplied && _mode == InactiveMouseAction.Hide)
            {
                UnhideCursor();
            }

            _actionApplied = false;
            CaptureCursorSample();
        }

        /// <summary>
        /// Inactivity timestamps from <see cref="Window.PreviewMouseMove"/> alone often stop updating while native
        /// nested loops run (OS drag / drop), even though <see cref="Mouse.GetPosition(IInputElement)"/> still moves—
        /// the timer never hides until the drag ends. Poll <c>GetCursorPos</c> each tick and sync idle reset when the cursor moved.
        /// </summary>
        private void CaptureCursorSample()
        {
            if (GetCursorPos(out var pt))
            {
                _lastSampledCursorScreen = pt;
                _haveSampledCursorScreen = true;
                return;
            }

            _haveSampledCursorScreen = false;
        }

        private void ApplyHideCursor()
        {
            // ShowCursor uses a global ref count; a negative value means the cursor is hidden.
            for (var i = 0; i < MaxShowCursorAdjustIterations; i++)
            {
                // ShowCursor returns the new display counter, and each false call lowers it by
                // one, so the loop stops at the first negative value; a counter at 0 takes one
                // call to reach -1.
                if (ShowCursor(false) < 0)
                    break;
            }

            try
            {
                _window.Cursor = Cursors.None;
            }
            catch
            {
                // Ignore cursor setter failures in edge cases.
            }
        }

        private void UnhideCursor()
        {
            for (var i = 0; i < MaxShowCursorAdjustIterations; i++)
            {
                // Mirrors the hide loop, raising the counter until it is zero or above, where the
                // cursor shows again.
                if (ShowCursor(true) >= 0)
                    break;
            }

            try
            {
                _window.Cursor = _originalCursor;
            }
            catch
            {
                // Ignore cursor setter failures in edge cases.
            }
        }

        private void OnTimerTick(object? sender, EventArgs e)
        {
            // If the position cannot be read, the tick skips the movement check and goes straight
            // to the time-based idle check.
            if (GetCursorPos(out var now))
            {
                var moved = !_haveSampledCursorScreen ||
                    now.X != _lastSampledCursorScreen.X ||
                    now.Y != _lastSampledCursorScreen.Y;

                if (moved)
                {
                    // A successful read after a failed one only records the position and is not
                    // counted as activity, since there is nothing to compare it with.
                    if (_haveSampledCursorScreen)
                        ResetActivity();

                    _lastSampledCursorScreen = now;
                    _haveSampledCursorScreen = true;
                    return;
                }
            }

            // Once hidden, the tick does nothing more until activity resets the flag.
            if (_actionApplied)
                return;

            var inactiveFor = DateTime.UtcNow - _lastActivityUtc;
            if (inactiveFor < _threshold)
                return;

            if (_mode == InactiveMouseAction.Hide)
            {
                ApplyHideCursor();
            }
            else
            {
                // For any mode other than Hide, nothing is applied and the flag stays false, so
                // the idle check runs again on every tick.
                return;
            }

            _actionApplied = true;
        }

        private void OnClosedCleanup(object? sender, EventArgs e)
        {
            _timer.Stop();
            _timer.Tick -= OnTimerTick;
            _window.PreviewMouseMove -= OnPointerActivity;
            _window.PreviewMouseDown -= OnPointerActivity;
            _window.PreviewMouseWheel -= OnPointerActivity;
            _window.Closed -= OnClosedCleanup;

            // Undoing the hide on close returns the ShowCursor counter to a shown state for the
            // rest of the thread.
            if (_mode == InactiveMouseAction.Hide && _actionApplied)
            {
                UnhideCursor();
            }

            try
            {
                _window.Cursor = _originalCursor;
            }
            catch
            {
                // Ignore cursor setter failures during teardown.
            }
        }
    }
}
