/*
 * Lets the user change the width of a top-level native window by dragging a WPF handle, keeps a
 * hosted view's width in step, and records the width as a preference. Initialize must run first.
 * It stores the window handle, handle control and view, computes the view's DPI scale, hooks mouse
 * events and creates a timed action with a three-second delay that writes preferences. A drag
 * records the offset from the cursor to the window's right edge. On each move it sets the window
 * width so that edge follows the cursor, stores the width in the preferences and triggers the
 * timed save. SetPreferredWindowWidth applies the stored width, or the default when none is
 * stored.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Common.Threading;
using Talrotro.FunctionBuilder.Services.Preferences;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.Util;
using Unity;
using WindowLocation = Talrotro.Util.WindowLocation;

namespace Talrotro.FunctionBuilder.UI.WIndowManagement
{
    public class WidthManager : IInitializable<IntPtr, UserControl, FrameworkElement>, IDisposable
    {
        /// <summary>
        /// Widths below this are not applied by SetTopWindowAndFbViewSize, and WindowManager raises
        /// its resize widths to at least this value.
        /// </summary>
        public const int MinimumWidowWidth = 300;
        public const int DefaultWidowWidth = 910;
        private const int SavePreferencesDelayInSeconds = 3;

        private const uint SwpNoMove = 0x0002;
        private const uint SwpNoActivate = 0x0010;

        [Dependency] public IFbLogger Logger { get; set; }
        [Dependency] public IPreferencesService PreferencesService { get; set; }

        /// <summary>
        /// A stored width of zero or less counts as unset and yields DefaultWidowWidth (910); any
        /// positive value is returned as is, even one below the minimum.
        /// </summary>
        public int PreferredWindowWidth
        {
            get
            {
                if (0 >= PreferencesService.Preferences.WindowWidth)
                {
                    return DefaultWidowWidth;
                }
                return PreferencesService.Preferences.WindowWidth;
            }
        }

        public void SetPreferredWindowWidth()
        {
            // Throws ApplicationException if Initialize has not supplied a window handle, handle
            // and view.
            VerifyIsInitialized();
            SetWindowWidth(PreferredWindowWidth);
        }

        private IntPtr _topWindowHwnd;
        private UserControl _widthHandle;
        private FrameworkElement _functionBuilderView;
        private bool _isDragging;
        /// <summary>
        /// Screen-space offset from the cursor to the window's top-right corner at drag start;
        /// adding its X to the current cursor X gives the new right edge.
        /// </summary>
        private Vector _dragVector;
        /// <summary>
        /// Ratio of WPF units to device pixels per axis; multiplying a pixel width by ScaleX gives
        /// the width in WPF units.
        /// </summary>
        private ScaleTransform _dpiTransform;
        /// <summary>
        /// Created in AttachEventHandlers and disposed and set to null in DetachEventHandlers.
        /// </summary>
        private TimedAction<object> _savePreferencesTimedAction; 

        public void Initialize(IntPtr topWindowHwnd, UserControl widthHandle, FrameworkElement functionBuilderView)
        {
            _topWindowHwnd = topWindowHwnd;
            _widthHandle = widthHandle;
            _functionBuilderView = functionBuilderView;
            // Must follow storing the view, because the scale is read from the view's presentation
            // source; if the view is not yet connected to one, the scale stays 1.
            CalculateDpiTransform();
            AttachEventHandlers();
        }

        public void VerifyIsInitialized()
        {
            if (_topWindowHwnd == IntPtr.Zero || _widthHandle == null || _functionBuilderView == null)
            {
                throw new ApplicationException("WidthManager is not initialized");
            }
        }

        private void AttachEventHandlers()
        {
            _widthHandle.MouseMove += WidthHandleOnMouseMove;
            _widthHandle.MouseUp += WidthHandleOnMouseUp;
            // Dispatcher.CurrentDispatcher ties the preference write to the dispatcher of the
            // thread that calls Initialize.
            _savePreferencesTimedAction = new TimedAction<object>()
            {
                Action = o => PreferencesService.WritePreferences(),
                ActionDispatcher = Dispatcher.CurrentDispatcher,
                Delay = new TimeSpan(0, 0, 0, SavePreferencesDelayInSeconds)
            };
        }

        private void DetachEventHandlers()
        {
            _widthHandle.MouseMove -= WidthHandleOnMouseMove;
            _widthHandle.MouseUp -= WidthHandleOnMouseUp;
            if (null != _savePreferencesTimedAction)
            {
                _savePreferencesTimedAction.Dispose();
                _savePreferencesTimedAction = null;
            }
        }

        private void WidthHandleOnMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Point mousePoint = e.GetPosition(_widthHandle);
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    StartDrag(mousePoint);
                }
                else
                {
                    EndDrag();
                }
                Drag(mousePoint);
            }
            catch (Exception)
            {
                _isDragging = false;
                Mouse.OverrideCursor = null;
                Mouse.Capture(null);
            }
        }

        private void WidthHandleOnMouseUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            try
            {
                EndDrag();
            }
            catch (Exception)
            {
            }
        }

        private void StartDrag(Point mousePoint)
        {
            if (!_isDragging)
            {
                // Capture keeps move events arriving while the cursor leaves the thin handle; if
                // capture fails, the next move with the button down tries again.
                if (Mouse.Capture(_widthHandle))
                {
                    WindowLocation.RECT wr = new WindowLocation.RECT();
                    SmartClientFunctionBuilderHost.Win32.Win32ApiImports.GetWindowRect(_topWindowHwnd, ref wr);
                    Point mousePoint2 = _widthHandle.PointToScreen(mousePoint);
                    Point windowRightUp = new Point(wr.Right, wr.Top);
                    // Example: right edge at x=1200 and cursor at x=1190 give an offset of 10, so
                    // the right edge stays 10 pixels to the right of the cursor during the drag.
                    _dragVector = windowRightUp - mousePoint2;
                    Mouse.OverrideCursor = Cursors.Hand;
                    _isDragging = true;
                }
            }
        }

        private void EndDrag()
        {
            if (_isDragging)
            {
                _isDragging = false;
                Mouse.OverrideCursor = null;
                Mouse.Capture(null);
            }
        }

        private void Drag(Point mousePoint)
        {
            if (_isDragging)
            {
                Point mousePoint2 = _widthHandle.PointToScreen(mousePoint);
                WindowLocation.RECT wr = new WindowLocation.RECT();
                SmartClientFunctionBuilderHost.Win32.Win32ApiImports.GetWindowRect(_topWindowHwnd, ref wr);
                // New width is the right edge implied by the cursor minus the fixed left edge;
                // e.g. cursor 1000, offset 10 and left edge 400 give 610, while the height is
                // kept.
                int windowWidth = (int)mousePoint2.X + (int)_dragVector.X - wr.Left;
                SetTopWindowAndFbViewSize(windowWidth, wr.Height);
                // Updates the in-memory preference on every move; writing it out is left to the
                // timed action.
                PreferencesService.Preferences.WindowWidth = windowWidth;
                if (null != _savePreferencesTimedAction)
                {
                    _savePreferencesTimedAction.DoTimedAction(null);
                }
            }
        }

        private void SetInitialWidth()
        {
            WindowLocation.RECT wr = new WindowLocation.RECT();
            SmartClientFunctionBuilderHost.Win32.Win32ApiImports.GetWindowRect(_topWindowHwnd, ref wr);
            SetTopWindowAndFbViewSize(wr.Width, wr.Height);
        }

        /// <summary>
        /// Keeps the current height and logs the requested width, even when that width is below the
        /// minimum and is therefore not applied.
        /// </summary>
        private void SetWindowWidth(int width)
        {
            WindowLocation.RECT wr = new WindowLocation.RECT();
            SmartClientFunctionBuilderHost.Win32.Win32ApiImports.GetWindowRect(_topWindowHwnd, ref wr);
            SetTopWindowAndFbViewSize(width, wr.Height);
            Logger.GetLogger(this).Info($"SetWindowWidth, width={width} height={wr.Height}");
        }

        private void SetTopWindowAndFbViewSize(int windowWidth, int windowHeight)
        {
            if (MinimumWidowWidth <= windowWidth)
            {
                // SwpNoMove keeps the window's position so only its size changes; the zero
                // coordinates are ignored.
                SmartClientFunctionBuilderHost.Win32.Win32ApiImports.SetWindowPos(_topWindowHwnd, IntPtr.Zero, 0, 0, windowWidth, windowHeight, SwpNoMove | SwpNoActivate);
                // View width is the window width in WPF units minus the handle's width; e.g. 910
                // pixels at ScaleX 0.667 minus a 10-unit handle gives about 597.
                _functionBuilderView.Width = windowWidth*_dpiTransform.ScaleX - _widthHandle.ActualWidth;
            }
        }

        private void CalculateDpiTransform()
        {
            // Any failure leaves the identity scale assigned on the first line in place.
            try
            {
                // Defaults are no transform
                _dpiTransform = new ScaleTransform(1.0, 1.0);
                // Look up the stored PresentationSource from the View
                PresentationSource source = PresentationSource.FromVisual(_functionBuilderView);
                // Without a presentation source or composition target, such as before the view is
                // shown, the identity scale is kept.
                if (null != source && null != source.CompositionTarget)
                {
                    // If it is not null, then it can provide the TransformToDevice    
                    Matrix m = source.CompositionTarget.TransformToDevice;
                    // Store the inverted values
                    _dpiTransform = new ScaleTransform(1.0 / m.M11, 1.0 / m.M22);
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _isDisposed;
        private void Dispose(bool isDisposing)
        {
            // Runs the unhook and disposal of the timed action only once; later calls do nothing.
            if (isDisposing && !_isDisposed)
            {
                DetachEventHandlers();
                _isDisposed = true;
            }
        }
    }
}
