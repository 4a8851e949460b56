using System.Resources;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;

namespace RhinoGoLite
{
    public class CompilerPlugin : PlugIn
    {
        static bool librariesLoaded = false;
        /// <summary>
        /// Guarded by a static flag, so only the first call from any command gets past the check.
        /// </summary>
        internal static void LoadLibraries()
        {
            if (librariesLoaded)
                return;
            librariesLoaded = true;
        }

        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            var rc = base.OnLoad(ref errorMessage);
            RhinoApp.WriteLine("RhinoGo lite loaded.");
            return rc;
        }
    }
}
