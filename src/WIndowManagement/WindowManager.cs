/*
 * Prepares and maintains a borderless top-level native window that hosts a WPF view, and keeps the
 * window's height in step with the view. Initialize stores the handles and computes the DPI scale.
 * It then changes the window chrome through one of two setups, chosen from the OS version and a
 * registry setting. When no theme name is reported or desktop composition is off, it also hooks
 * window messages so that paints trigger a delayed redraw. Activate hooks the view's SizeChanged
 * event and creates two timed actions: one applies height changes after 100 ms, and one publishes
 * WindowSizeStableEvent 500 ms after a resize. The first height adjustment after each activation
 * publishes PositionAndShowFunctionBuilderEvent, and Deactivate tears down the timed actions and
 * handler and clears keyboard focus.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Talrotro.FunctionBuilder.Common.ApiSettings;
using Talrotro.FunctionBuilder.Common.Helpers;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Common.Logging;
using Talrotro.FunctionBuilder.Common.Threading;
using Talrotro.FunctionBuilder.SmartClientFunctionBuilderHost.Win32;
using Talrotro.FunctionBuilder.Services.Preferences;
using Talrotro.FunctionBuilder.UI.Events;
using Talrotro.FunctionBuilder.UI.Interfaces;
using Talrotro.Util;
using Microsoft.Practices.Prism.Events;
using Unity;

namespace Talrotro.FunctionBuilder.UI.WIndowManagement
{
    public class WindowManager : IInitializable<HwndSource, IntPtr, IntPtr, UserControl>, IDisposable
    {
        [Dependency] public IFbLogger Logger { get; set; }
        [Dependency] public IEventAggregator EventAggregator { get; set; }
        [Dependency] public IPreferencesService PreferencesService { get; set; }
        [Dependency] public IHost Host { get; set; }

        /// <summary>
        /// Used both as the delay before WindowSizeStableEvent is published and as the delay of the
        /// fallback timer in Activate.
        /// </summary>
        private const int WindowSizeStableDelayInMs = 500;

        private const int WM_PAINT = 0x000F;
        /// <summary>
        /// DWMWA_NCRENDERING_POLICY, the attribute index passed to DwmSetWindowAttribute for the
        /// non-client rendering policy.
        /// </summary>
        private const uint DwmwaNcRenderingPolicy = 2;
        private const uint RdwInvalidate = 0x0001;
        private const uint SwpNoSize = 0x0001;
        private const uint SwpNoMove = 0x0002;
        private const uint SwpNoActivate = 0x0010;
        private const uint SwpFrameChanged = 0x0020;
        /// <summary>
        /// SwpFrameChanged makes Windows recompute the frame after a style change; SwpHideWindow
        /// hides the window.
        /// </summary>
        private const uint SwpHideWindow = 0x0080;

        private HwndSource _presentationSource;
        private IntPtr _hostApplicationWindowHwnd;
        private IntPtr _topWindowHwnd;
        private UserControl _functionBuilderView;
        private ScaleTransform _dpiTransform;

        /// <summary>
        /// Both timed actions exist only between Activate and Deactivate, which creates and
        /// disposes them respectively.
        /// </summary>
        private TimedAction<Object> _windowSizeStableTimedAction;
        private TimedAction<double> _setWindowHeightTimedAction;

        /// <summary>
        /// The redraw action is created here because the message hook that uses it can be added by
        /// Initialize, before Activate runs; it lives as long as the object.
        /// </summary>
        public WindowManager()
        {
            _redrawUiTimedAction = new TimedAction<object>
            {
                Action = RedrawFunctionBuilderUiNow,
                ActionDispatcher = Dispatcher.CurrentDispatcher,
                Delay = new TimeSpan(0, 0, 0, 0, 300)
            };
        }

        public void Initialize(HwndSource presentationSource, IntPtr hostApplicationWindowHwnd, IntPtr topWindowHwnd, UserControl functionBuilderView)
        {
            _presentationSource = presentationSource;
            _hostApplicationWindowHwnd = hostApplicationWindowHwnd;
            _topWindowHwnd = topWindowHwnd;
            _functionBuilderView = functionBuilderView;
            // Order matters: the setup methods call VerifyIsInitialized, which requires the DPI
            // transform, so CalculateDpiTransform must run before SetupMainWindow.
            CalculateDpiTransform();
            SetupMainWindow();

            // The paint hook is added only when the theme check reports a need for redraws;
            // otherwise paints get only WPF's own handling.
            if (GetIsUiThemeThatNeedsRedraw())
            {
                _presentationSource.AddHook(HandleWindowsMessage);
            }
        }

        /// <summary>
        /// Set by the first SetMainWindowHeight after activation, once
        /// PositionAndShowFunctionBuilderEvent is published, and cleared by Deactivate so the next
        /// activation publishes it again.
        /// </summary>
        private bool _havePositionedAndShownWindow;

        public void VerifyIsInitialized()
        {
            if (_topWindowHwnd == IntPtr.Zero || _functionBuilderView == null || _dpiTransform == null)
            {
                throw new ApplicationException("WindowManager is not initialized");
            }
        }

        public void Activate()
        {
            VerifyIsInitialized();
            Logger.GetLogger(this).Info("Activate.");
            AttachEventHandlers();
            // Timed actions are created only if absent, so a second Activate keeps the existing
            // ones.
            if (_setWindowHeightTimedAction == null)
            {
                _setWindowHeightTimedAction = new TimedAction<double>
                {
                    Action = SetMainWindowHeight,
                    ActionDispatcher = Dispatcher.CurrentDispatcher,
                    Delay = new TimeSpan(0, 0, 0, 0, 100)
                };
            }
            if (_windowSizeStableTimedAction == null)
            {
                _windowSizeStableTimedAction = new TimedAction<Object>
                {
                    Action = o => EventAggregator.GetEvent<WindowSizeStableEvent>().Publish(null),
                    ActionDispatcher = Dispatcher.CurrentDispatcher,
                    Delay = new TimeSpan(0, 0, 0, 0, WindowSizeStableDelayInMs)
                };
            }

            // Fallback: if no height change has reached SetMainWindowHeight within 500 ms, the
            // current client height is re-applied, which still publishes the show event; the timer
            // stops itself, so it fires only once.
            new DispatcherTimer(new TimeSpan(0, 0, 0, 0, WindowSizeStableDelayInMs),
                DispatcherPriority.Normal,
                (sender, e) =>
                {
                    ((DispatcherTimer)sender).Stop();
                    Logger.GetLogger(this).Info("Activate RedrawFunctionBuilderUiNow Timer expired. MWH=" + GetMainWindowHeight());
                    if (!_havePositionedAndShownWindow)
                    {
                        SetMainWindowHeight(GetMainWindowHeight());
                        Logger.GetLogger(this).Info("Activate RedrawFunctionBuilderUiNow DONE.");
                    }
                },
                Dispatcher.CurrentDispatcher).Start();
        }

        public void Deactivate()
        {
            VerifyIsInitialized();
            // The logger is null-checked here because Deactivate may run where dependency
            // injection has not filled it.
            if (null != Logger)
            {
                Logger.GetLogger(this).Info("Deactivate.");
            }

            // Reset before teardown so that the next Activate treats its first height adjustment
            // as the one that positions and shows the window.
            _havePositionedAndShownWindow = false;

            if (_setWindowHeightTimedAction != null)
            {
                _setWindowHeightTimedAction.Dispose();
                _setWindowHeightTimedAction = null;
            }
            if (_windowSizeStableTimedAction != null)
            {
                _windowSizeStableTimedAction.Dispose();
                _windowSizeStableTimedAction = null;
            }
            DetachEventHandlers();
            // Keyboard focus is cleared only when a host application window handle was given to
            // Initialize.
            if (_hostApplicationWindowHwnd.ToInt64() != 0)
            {
                IInputElement focussedElement = Keyboard.FocusedElement;
                if (null != focussedElement)
                {
                    Logger.GetLogger(this).Info($"Deactivate de-focus focussed element ({focussedElement.GetType().Name})");
                    Keyboard.ClearFocus();
                }
            }
        }

        private void SetupMainWindow()
        {
            // The Windows 10 setup is used only when both the OS check and the registry setting
            // agree; otherwise the default setup removes the window's chrome entirely.
            if (OSVersionFromRegistryHelper.IsWindows10() &&
                ApiRegistrySettings.IsEnabledForW10Chrome())
            {
                SetupMainWindowWindows10();
            }
            else
            {
                SetupMainWindowDefault();
            }
        }

        private void SetupMainWindowDefault()
        {
            VerifyIsInitialized();
            try
            {
                if (null != Logger)
                {
                    Logger.GetLogger(this).Info("SetupMainWindowDefault START.");
                }
                // The setup needs an HwndSource; if the view has none, every step below is
                // skipped.
                HwndSource source = PresentationSource.FromVisual(_functionBuilderView) as HwndSource;
                if (null != source)
                {
                    // SizeToContent.Height makes the source's window follow the view's desired
                    // height.
                    source.SizeToContent = SizeToContent.Height;
                    if (Win32ApiImports.SetWindowText(_topWindowHwnd, "Talrotro FunctionBuilder") && null != Logger)
                    {
                        Logger.GetLogger(this).Info("SetupMainWindowDefault SetWindowText ok.");
                    }
                    // The value 2 enables non-client rendering so that the frame extension below
                    // takes effect.
                    int renderOptions = 2;
                    Win32ApiImports.DwmSetWindowAttribute(_topWindowHwnd, DwmwaNcRenderingPolicy, ref renderOptions, 4);
                    // Remove window border
                    Win32ApiImports.MARGINS margins = new Win32ApiImports.MARGINS
                    {
                        cxLeftWidth = -1,
                        cxRightWidth = -1,
                        cyBottomHeight = -1,
                        cyTopHeight = -1
                    };
                    // Margins of -1 on every side extend the DWM frame over the whole client area.
                    Win32ApiImports.DwmExtendFrameIntoClientArea(_topWindowHwnd, ref margins);
                    // Remove window caption and border and sizing box
                    Win32ApiImports.SetWindowLong(_topWindowHwnd, Win32ApiImports.GWL_STYLE, 0u);
                    // SwpFrameChanged applies the cleared style; the zero position and size are
                    // ignored because of SwpNoMove and SwpNoSize, and SwpHideWindow hides the
                    // window.
                    Win32ApiImports.SetWindowPos(_topWindowHwnd, IntPtr.Zero, 0, 0, 0, 0, SwpNoMove | SwpNoSize | SwpNoActivate | SwpFrameChanged | SwpHideWindow);
                    if (null != Logger)
                    {
                        Logger.GetLogger(this).Info("SetupMainWindowDefault DONE.");
                    }
                }
            }
            catch (Exception ex)
            {
                if (null != Logger)
                {
                    Logger.GetLogger(this).ErrorException("Exception in SetupMainWindowDefault", ex);
                }
            }
        }

        private void SetupMainWindowWindows10()
        {
            VerifyIsInitialized();
            try
            {
                if (null != Logger)
                {
                    Logger.GetLogger(this).Info("SetupMainWindowWindows10 START.");
                }
                HwndSource source = PresentationSource.FromVisual(_functionBuilderView) as HwndSource;
                if (null != source)
                {
                    source.SizeToContent = SizeToContent.Height;
                    if (Win32ApiImports.SetWindowText(_topWindowHwnd, "Talrotro FunctionBuilder") && null != Logger)
                    {
                        Logger.GetLogger(this).Info("SetupMainWindowWindows10 SetWindowText ok.");
                    }
                    // Here non-client rendering is disabled (value 1), and the window style, frame
                    // and visibility are left as they are.
                    int renderOptions = 0x01;
                    Win32ApiImports.DwmSetWindowAttribute(_topWindowHwnd, DwmwaNcRenderingPolicy, ref renderOptions, 4);
                    Win32ApiImports.MARGINS Margins = new Win32ApiImports.MARGINS
                    {
                        cxLeftWidth = -1,
                        cxRightWidth = -1,
                        cyBottomHeight = -1,
                        cyTopHeight = -1
                    };
                    if (null != Logger)
                    {
                        Logger.GetLogger(this).Info("SetupMainWindowWindows10 DONE.");
                    }
                }
            }
            catch (Exception ex)
            {
                if (null != Logger)
                {
                    Logger.GetLogger(this).ErrorException("Exception in SetupMainWindowWindows10", ex);
                }
            }
        }

        private void AttachEventHandlers()
        {
            // Attached by Activate, which also creates the timed action that the handler uses.
            _functionBuilderView.SizeChanged += FunctionBuilderViewOnSizeChanged;
        }

        private void DetachEventHandlers()
        {
            _functionBuilderView.SizeChanged -= FunctionBuilderViewOnSizeChanged;
        }

        private void CalculateDpiTransform()
        {
            try
            {
                if (null != Logger)
                {
                    Logger.GetLogger(this).Info("CalculateDpiTransform START.");
                }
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
                if (null != Logger)
                {
                    Logger.GetLogger(this).Info(
                        $"CalculateDpiTransform DONE. TRANSFORM = {_dpiTransform.ScaleX},{_dpiTransform.ScaleY}");
                }
            }
            catch (Exception ex)
            {
                if (null != Logger)
                {
                    Logger.GetLogger(this).ErrorException("Exception in CalculateDpiTransform", ex);
                }
            }
        }

        private void FunctionBuilderViewOnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            try
            {
                // Width changes are ignored here; only a new height is passed on.
                if (sizeChangedEventArgs.HeightChanged)
                {
                    double desiredMainWindowHeight = sizeChangedEventArgs.NewSize.Height;
                    // The new height is in WPF units; SetMainWindowHeight converts it to pixels
                    // when the timed action fires.
                    _setWindowHeightTimedAction.DoTimedAction(desiredMainWindowHeight);
                }
            }
            catch (Exception ex)
            {
                if (null != Logger)
                {
                    Logger.GetLogger(this).ErrorException("Exception in FunctionBuilderViewOnSizeChanged", ex);
                }
            }
        }

        /// <summary>
        /// windowHeight minus borderHeight equals the client height, so this returns the client
        /// height in WPF units; e.g. a 600-pixel client at ScaleY 0.8 gives 480.
        /// </summary>
        private double GetMainWindowHeight()
        {
            WindowLocation.RECT wr = new WindowLocation.RECT();
            SmartClientFunctionBuilderHost.Win32.Win32ApiImports.GetWindowRect(_topWindowHwnd, ref wr);
            int windowHeight = wr.Height;
            WindowLocation.RECT cr = new WindowLocation.RECT();
            SmartClientFunctionBuilderHost.Win32.Win32ApiImports.GetClientRect(_topWindowHwnd, ref cr);
            int clientHeight = cr.Height;
            int borderHeight = (windowHeight - clientHeight);
            return ((windowHeight - borderHeight) * _dpiTransform.ScaleY);
        }

        private void SetMainWindowHeight(double height)
        {
            WindowLocation.RECT wr = new WindowLocation.RECT();
            SmartClientFunctionBuilderHost.Win32.Win32ApiImports.GetWindowRect(_topWindowHwnd, ref wr);
            int windowHeight = wr.Height;
            WindowLocation.RECT cr = new WindowLocation.RECT();
            SmartClientFunctionBuilderHost.Win32.Win32ApiImports.GetClientRect(_topWindowHwnd, ref cr);
            int clientHeight = cr.Height;
            int borderHeight = (windowHeight - clientHeight);
            // Converts the WPF height to pixels, rounding up, and adds the frame; e.g. height 480
            // at ScaleY 0.8 gives 600 pixels, and a 30-pixel border makes 630.
            int newWindowHeight = ((int)Math.Ceiling((height / _dpiTransform.ScaleY))) + borderHeight;
            // The current width is kept, except that ResizeTopWindowTo raises it to at least 300.
            ResizeTopWindowTo(wr.Width, newWindowHeight);
            // The size counts as stable once no resize has followed for the delay.
            _windowSizeStableTimedAction?.DoTimedAction(null);
            // Only the first call after activation publishes the show event.
            if (!_havePositionedAndShownWindow)
            {
                _havePositionedAndShownWindow = true;
                EventAggregator.GetEvent<PositionAndShowFunctionBuilderEvent>().Publish(null);
                Logger.GetLogger("WindowManager").Info("Published PositionAndShowFunctionBuilderEvent");
            }
        }

        private void ResizeTopWindowTo(int width, int height)
        {
            // Widths below the minimum are raised to it rather than skipped, unlike WidthManager,
            // which ignores such widths.
            if (width < WidthManager.MinimumWidowWidth)
            {
                width = WidthManager.MinimumWidowWidth;
            }
            // SwpNoMove keeps the window's position so only its size changes.
            SmartClientFunctionBuilderHost.Win32.Win32ApiImports.SetWindowPos(_topWindowHwnd, IntPtr.Zero, 0, 0, width, height, SwpNoMove | SwpNoActivate);
            var logMsg = $"WINDOW RESIZED to width={width}, height={height} DONE";
            Logger.GetLogger(this).Info(logMsg);
        }

        private Object _syncObject = new object();
        /// <summary>
        /// Created in the constructor and used by the paint hook, with a 300 ms delay before
        /// RedrawFunctionBuilderUiNow runs.
        /// </summary>
        private readonly TimedAction<Object> _redrawUiTimedAction;

        /// <summary>
        /// Returns true when no theme file name is reported; otherwise returns true only when
        /// desktop composition is off.
        /// </summary>
        private bool GetIsUiThemeThatNeedsRedraw()
        {
            // Each 2000-character buffer receives one of the theme file, colour and size names,
            // and its capacity is passed as its length.
            StringBuilder themeFileName = new StringBuilder(2000);
            StringBuilder colorBuff = new StringBuilder(2000);
            StringBuilder sizeBuff = new StringBuilder(2000);
            Win32ApiImports.GetCurrentThemeName(themeFileName, themeFileName.Capacity, colorBuff, colorBuff.Capacity, sizeBuff, sizeBuff.Capacity);
            string logMsg = $"WindowManager UI themeFileName={themeFileName}";
            Logger.GetLogger(this).Info(logMsg);
            if (string.IsNullOrWhiteSpace(themeFileName.ToString()))
            {
                return true;
            }

            bool isCompositionEnabled = true;
            Win32ApiImports.DwmIsCompositionEnabled(out isCompositionEnabled);
            logMsg = $"WindowManager UI isCompositionEnabled={isCompositionEnabled}";
            Logger.GetLogger(this).Info(logMsg);
            return !isCompositionEnabled;
        }

        private IntPtr HandleWindowsMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                // Only paints with a non-empty update region schedule a redraw; handled is never
                // set and zero is returned, so WPF still processes every message.
                if (msg == WM_PAINT)
                {
                    WindowLocation.RECT rect = new WindowLocation.RECT();
                    if (Win32ApiImports.GetUpdateRect(hwnd, ref rect, 0) != 0)
                    {
                        _redrawUiTimedAction.DoTimedAction(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.GetLogger(this).ErrorException("HandleWindowsMessage error", ex);
            }
            return IntPtr.Zero;
        }

        private void RedrawFunctionBuilderUiNow(object o)
        {
            // A null rectangle and region invalidate the whole client area, which makes the window
            // repaint fully.
            Win32ApiImports.RedrawWindow(_topWindowHwnd, IntPtr.Zero, IntPtr.Zero, RdwInvalidate);
        }

        /// <summary>
        /// Redraws once after 50 ms on the calling thread's dispatcher; each call creates its own
        /// timer, which stops itself after firing.
        /// </summary>
        public void RedrawFunctionBuilderUiDelayed()
        {
            new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 50),
                DispatcherPriority.Normal,
                (sender, e) =>
                {
                    ((DispatcherTimer)sender).Stop();
                    RedrawFunctionBuilderUiNow(null);
                    Logger.GetLogger(this).Info("RedrawFunctionBuilderUiDelayed DONE.");
                },
                Dispatcher.CurrentDispatcher).Start();
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _isDisposed;
        private void Dispose(bool isDisposing)
        {
            // Detaches only the SizeChanged handler, and only once; the timed actions are released
            // by Deactivate.
            if (isDisposing && !_isDisposed)
            {
                DetachEventHandlers();
                _isDisposed = true;
            }
        }

        #endregion
    }
}
