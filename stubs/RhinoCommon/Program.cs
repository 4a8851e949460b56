// Stand-in for Rhino itself: loads the plug-in named on the command line, then runs each line of
// standard input as a command, as Rhino's command prompt does.
using System;

namespace Rhino
{
    static class Program
    {
        static void Main(string[] args)
        {
            RhinoApp.LoadPlugIn(args[0]);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    RhinoApp.RunScript(line, true);
                }
                catch (Exception e)
                {
                    RhinoApp.WriteLine(e.GetType().Name + ": " + e.Message);
                }
            }
        }
    }
}
