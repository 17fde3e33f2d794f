/*
 * Relays Rhino viewport mouse callbacks to assignable delegates. The down, up and double-click
 * overrides of MouseCallback each pass their event args to the matching Action field and do
 * nothing when that field is null.
 */
using System;
using Rhino.UI;

namespace CollabFabGH
{

    // inherits MouseCallback and defines proper events
    public class RhinoMouse : MouseCallback

    {
        public RhinoMouse() : base()
        {

        }
        /// <summary>
        /// These are plain public fields, not events, so assigning one replaces any handler set
        /// before.
        /// </summary>
        public Action<MouseCallbackEventArgs> OnMousePointerDown;
        public Action<MouseCallbackEventArgs> OnMousePointerUp;
        public Action<MouseCallbackEventArgs> OnMousePointerDoubleClick;
  

        protected override void OnMouseDown(MouseCallbackEventArgs e)
        {
            OnMousePointerDown?.Invoke(e);
        }

        protected override void OnMouseUp(MouseCallbackEventArgs e)
        {
            OnMousePointerUp?.Invoke(e);
        }
        protected override void OnMouseDoubleClick(MouseCallbackEventArgs e)
        {
            OnMousePointerDoubleClick?.Invoke(e);
        }
    }
}
