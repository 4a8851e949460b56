// Stand-in for Rhino's command types (RhinoCommon's Rhino.Commands): only what the plug-in uses.
using System;

namespace Rhino.Commands
{
    public enum Result
    {
        Success,
        Cancel,
        Nothing,
        Failure
    }

    public enum RunMode
    {
        Interactive
    }

    public enum Style
    {
        ScriptRunner
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CommandStyleAttribute : Attribute
    {
        /// <summary>
        /// The styles argument is dropped here, unlike RhinoCommon, where the attribute keeps it in
        /// its Styles property.
        /// </summary>
        public CommandStyleAttribute(Style styles)
        {
        }
    }

    public abstract class Command
    {
        public abstract string EnglishName { get; }

        protected internal abstract Result RunCommand(RhinoDoc doc, RunMode mode);
    }
}
