// Stand-in for Rhino's plug-in base class (RhinoCommon's Rhino.PlugIns): only what the plug-in uses.
namespace Rhino.PlugIns
{
    public enum LoadReturnCode
    {
        Success
    }

    public abstract class PlugIn
    {
        protected internal virtual LoadReturnCode OnLoad(ref string errorMessage)
        {
            return LoadReturnCode.Success;
        }
    }
}
