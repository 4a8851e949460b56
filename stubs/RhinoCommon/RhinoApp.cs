// Stand-in for Rhino's RhinoApp and RhinoDoc (RhinoCommon), plainly: the command history is standard
// output, and the host part loads a plug-in and runs its commands by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Rhino.Commands;
using Rhino.PlugIns;

namespace Rhino
{
    public class RhinoDoc
    {
    }

    public static class RhinoApp
    {
        static readonly Dictionary<string, Command> commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
        static readonly RhinoDoc document = new RhinoDoc();

        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }

        public static void WriteLine(string format, object arg)
        {
            Console.WriteLine(format, arg);
        }

        /// <summary>
        /// Loads a plug-in as Rhino does: creates its PlugIn, calls OnLoad, and creates one instance of
        /// each of its commands.
        /// </summary>
        public static PlugIn LoadPlugIn(string path)
        {
            Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(path));
            PlugIn plugIn = null;
            foreach (Type type in assembly.GetExportedTypes())
            {
                if (type.IsAbstract)
                    continue;
                if (typeof(PlugIn).IsAssignableFrom(type))
                    plugIn = (PlugIn)Activator.CreateInstance(type);
                else if (typeof(Command).IsAssignableFrom(type))
                {
                    var command = (Command)Activator.CreateInstance(type);
                    commands[command.EnglishName] = command;
                }
            }
            string errorMessage = null;
            plugIn.OnLoad(ref errorMessage);
            return plugIn;
        }

        /// <summary>
        /// The macro's first word, less its leading '-' and '_', names the command. A loaded plug-in's
        /// command runs with the document; any other is one of Rhino's own, which the stand-in only
        /// writes to the command history.
        /// </summary>
        public static bool RunScript(string script, bool echo)
        {
            string name = script.Trim().Split(' ')[0].TrimStart('-', '_');
            if (!commands.TryGetValue(name, out Command command))
            {
                WriteLine(script);
                return true;
            }
            Result result = command.RunCommand(document, RunMode.Interactive);
            if (echo)
                WriteLine(command.EnglishName + ": " + result);
            return result == Result.Success;
        }
    }
}
