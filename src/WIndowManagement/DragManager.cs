/*
 * Lets the user move a top-level native window by dragging a WPF element inside it. The
 * constructor hooks mouse move and mouse up on the handle. A mouse move with the left button down
 * starts a drag if none is active. Starting a drag captures the mouse and records, in screen
 * coordinates, the offset from the window's top-left corner to the cursor. Each later move places
 * the window so that this offset is kept. A mouse up, or a move without the button, ends the drag
 * and releases capture, and Dispose unhooks both handlers once.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Talrotro.Util;


namespace Talrotro.FunctionBuilder.UI.WIndowManagement
{
    public class DragManager : IDisposable
    {
        private const uint SwpNoSize = 0x0001;
        private const uint SwpNoActivate = 0x0010;

        private readonly IntPtr _topWindowHwnd;
        private readonly UIElement _dragHandle;

        private bool _isDragging;
        /// <summary>
        /// Screen-space offset from the window's top-left corner to the cursor at drag start;
        /// subtracting it from the current cursor position gives the new top-left corner.
        /// </summary>
        private Vector _dragVector;


        public DragManager(IntPtr topWindowHwnd, UIElement dragHandle)
        {
            _topWindowHwnd = topWindowHwnd;
            _dragHandle = dragHandle;
            AttachEventHandlers();
        }

        private void AttachEventHandlers()
        {
            _dragHandle.MouseMove += DragHandleOnMouseMove;
            _dragHandle.MouseUp += DragHandleOnMouseUp;
        }

        private void DetachEventHandlers()
        {
            _dragHandle.MouseMove -= DragHandleOnMouseMove;
            _dragHandle.MouseUp -= DragHandleOnMouseUp;
        }

        private void DragHandleOnMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Point mousePoint = e.GetPosition(_dragHandle);
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    StartDrag(mousePoint);
                }
                else
                {
                    EndDrag();
                }
                // Runs after the start or end step, so the move that starts a drag already
                // positions the window; after EndDrag the flag is false and nothing moves.
                Drag(mousePoint);
            }
            catch (Exception)
            {
                // Any failure resets the flag, cursor and capture unconditionally rather than
                // through EndDrag, so the cursor is restored even if the flag was already false.
                _isDragging = false;
                Mouse.OverrideCursor = null;
                Mouse.Capture(null);
            }
        }

        private void DragHandleOnMouseUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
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
                // Capture keeps move events arriving while the cursor is outside the handle; if
                // capture fails no drag starts and the next move with the button down tries again.
                if (Mouse.Capture(_dragHandle))
                {
                    WindowLocation.RECT wr = new WindowLocation.RECT();
                    SmartClientFunctionBuilderHost.Win32.Win32ApiImports.GetWindowRect(_topWindowHwnd, ref wr);
                    Point mousePoint2 = _dragHandle.PointToScreen(mousePoint);
                    Point windowTopLeft = new Point(wr.Left, wr.Top);
                    _dragVector = mousePoint2 - windowTopLeft;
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
                Point mousePoint2 = _dragHandle.PointToScreen(mousePoint);
                Point newWindowLocation = mousePoint2 - _dragVector;
                // Example: cursor at screen (500,300) with an offset of (20,10) puts the window at
                // (480,290); SwpNoSize makes the zero width and height ignored, and SwpNoActivate
                // keeps focus where it is.
                SmartClientFunctionBuilderHost.Win32.Win32ApiImports.SetWindowPos(_topWindowHwnd, IntPtr.Zero, (int)newWindowLocation.X, (int)newWindowLocation.Y, 0, 0, SwpNoSize | SwpNoActivate);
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
            // Runs the unhook only once; later calls do nothing.
            if (isDisposing && !_isDisposed)
            {
                DetachEventHandlers();
                _isDisposed = true;
            }
        }
    }
}
