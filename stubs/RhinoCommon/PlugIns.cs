// Stand-in for RhinoCommon (Rhino 8): Rhino.PlugIns.PlugIn, only the base class a plug-in derives from.

namespace Rhino.PlugIns
{
    /// <summary>Base class of a Rhino plug-in; Rhino creates the instance when it loads the plug-in.</summary>
    public abstract class PlugIn
    {
        /// <summary>Creates the plug-in.</summary>
        protected PlugIn()
        {
        }
    }
}
