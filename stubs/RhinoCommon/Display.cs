// Stand-in for RhinoCommon (Rhino 8): Rhino.Display, i.e. the view table, one view that the host
// can click on, and a plain parallel viewport (one model unit per pixel).

using System.Drawing;
using Rhino.Geometry;
using Rhino.UI;

namespace Rhino.Display
{
    /// <summary>The views of a document.</summary>
    public class ViewTable
    {
        /// <summary>The active view (the one view of this stand-in).</summary>
        public RhinoView ActiveView { get; } = new RhinoView();

        /// <summary>Redraws all views (does nothing here).</summary>
        public void Redraw()
        {
        }
    }

    /// <summary>A view window.</summary>
    public class RhinoView
    {
        /// <summary>The view's viewport.</summary>
        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();

        /// <summary>Redraws the view (does nothing here).</summary>
        public void Redraw()
        {
        }

        /// <summary>Host use: presses a mouse button on the view, calling every enabled MouseCallback.</summary>
        public void MouseDown(Point point, MouseButton button)
        {
            MouseCallback.RaiseMouseDown(new MouseCallbackEventArgs(this, point, button));
        }

        /// <summary>Host use: releases a mouse button on the view, calling every enabled MouseCallback.</summary>
        public void MouseUp(Point point, MouseButton button)
        {
            MouseCallback.RaiseMouseUp(new MouseCallbackEventArgs(this, point, button));
        }

        /// <summary>Host use: double-clicks on the view, calling every enabled MouseCallback.</summary>
        public void MouseDoubleClick(Point point, MouseButton button)
        {
            MouseCallback.RaiseMouseDoubleClick(new MouseCallbackEventArgs(this, point, button));
        }
    }

    /// <summary>A parallel viewport with one model unit per pixel.</summary>
    public class RhinoViewport
    {
        private readonly Point3d cameraLocation = new Point3d(0, 0, 1000);
        private readonly Vector3d cameraDirection = new Vector3d(0, 0, -1);
        private readonly Vector3d cameraUp = Vector3d.YAxis;

        /// <summary>The viewport size in pixels (default 1000 x 1000).</summary>
        public Size Size { get; set; } = new Size(1000, 1000);

        /// <summary>The camera frame: origin at the camera, Z back towards the viewer, Y up, X to the right.</summary>
        public bool GetCameraFrame(out Plane frame)
        {
            var z = -cameraDirection;
            var y = cameraUp;
            if (!z.Unitize())
            {
                frame = Plane.Unset;
                return false;
            }
            y = y - z * (y * z);
            if (!y.Unitize())
            {
                frame = Plane.Unset;
                return false;
            }
            frame = new Plane(cameraLocation, Vector3d.CrossProduct(y, z), y);
            return true;
        }

        /// <summary>The line through pixel (screenX, screenY) ((0,0) top-left), from the camera frame along the view direction to 1e6 units away.</summary>
        public bool GetFrustumLine(double screenX, double screenY, out Line worldLine)
        {
            GetCameraFrame(out var frame);
            var near = frame.PointAt(screenX - Size.Width / 2.0, Size.Height / 2.0 - screenY);
            worldLine = new Line(near, near - frame.ZAxis * 1e6);
            return true;
        }
    }
}
