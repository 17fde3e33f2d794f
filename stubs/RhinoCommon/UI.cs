// Stand-in for RhinoCommon (Rhino 8): Rhino.UI mouse callbacks, i.e. MouseButton,
// MouseCallbackEventArgs and MouseCallback with a static registry that RhinoView's mouse methods call.

using System.Drawing;
using Rhino.Display;

namespace Rhino.UI
{
    /// <summary>A mouse button.</summary>
    public enum MouseButton
    {
        /// <summary>No button.</summary>
        None,

        /// <summary>The left button.</summary>
        Left,

        /// <summary>The right button.</summary>
        Right,

        /// <summary>The middle button.</summary>
        Middle,
    }

    /// <summary>Data of a mouse event on a view.</summary>
    public class MouseCallbackEventArgs : EventArgs
    {
        internal MouseCallbackEventArgs(RhinoView view, Point viewportPoint, MouseButton mouseButton)
        {
            View = view;
            ViewportPoint = viewportPoint;
            MouseButton = mouseButton;
        }

        /// <summary>The mouse position in viewport pixels.</summary>
        public Point ViewportPoint { get; }

        /// <summary>The button involved.</summary>
        public MouseButton MouseButton { get; }

        /// <summary>The view the event happened on.</summary>
        public RhinoView View { get; }
    }

    /// <summary>Base class for receiving mouse events of all views while enabled.</summary>
    public abstract class MouseCallback
    {
        private static readonly List<MouseCallback> enabledCallbacks = new List<MouseCallback>();

        /// <summary>Whether this callback receives mouse events.</summary>
        public bool Enabled
        {
            get
            {
                lock (enabledCallbacks)
                {
                    return enabledCallbacks.Contains(this);
                }
            }
            set
            {
                lock (enabledCallbacks)
                {
                    if (!value)
                    {
                        enabledCallbacks.Remove(this);
                    }
                    else if (!enabledCallbacks.Contains(this))
                    {
                        enabledCallbacks.Add(this);
                    }
                }
            }
        }

        /// <summary>Called when a mouse button is pressed.</summary>
        protected virtual void OnMouseDown(MouseCallbackEventArgs e)
        {
        }

        /// <summary>Called when a mouse button is released.</summary>
        protected virtual void OnMouseUp(MouseCallbackEventArgs e)
        {
        }

        /// <summary>Called on a double click.</summary>
        protected virtual void OnMouseDoubleClick(MouseCallbackEventArgs e)
        {
        }

        internal static void RaiseMouseDown(MouseCallbackEventArgs e)
        {
            foreach (var callback in Snapshot())
            {
                callback.OnMouseDown(e);
            }
        }

        internal static void RaiseMouseUp(MouseCallbackEventArgs e)
        {
            foreach (var callback in Snapshot())
            {
                callback.OnMouseUp(e);
            }
        }

        internal static void RaiseMouseDoubleClick(MouseCallbackEventArgs e)
        {
            foreach (var callback in Snapshot())
            {
                callback.OnMouseDoubleClick(e);
            }
        }

        private static MouseCallback[] Snapshot()
        {
            lock (enabledCallbacks)
            {
                return enabledCallbacks.ToArray();
            }
        }
    }
}
