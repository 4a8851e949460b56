// Stand-in for Rhino's Python host (RhinoCommon's Rhino.Runtime.PythonScript): hands the scripts on
// to IronPython, with this assembly loaded so that a script can import Rhino.
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace Rhino.Runtime
{
    public class PythonScript
    {
        readonly ScriptEngine engine = Python.CreateEngine();
        internal readonly ScriptScope Scope;

        PythonScript()
        {
            engine.Runtime.LoadAssembly(typeof(PythonScript).Assembly);
            Scope = engine.CreateScope();
        }

        public RhinoDoc ScriptContextDoc { get; set; }

        public static PythonScript Create()
        {
            return new PythonScript();
        }

        /// <summary>
        /// Null when the code does not compile, after writing why to the command history.
        /// </summary>
        public PythonCompiledCode Compile(string script)
        {
            // Statements, unlike the default kind, keep the __name__ that the scope is given.
            ScriptSource source = engine.CreateScriptSourceFromString(script, SourceCodeKind.Statements);
            try
            {
                return new PythonCompiledCode(source.Compile());
            }
            catch (SyntaxErrorException e)
            {
                RhinoApp.WriteLine(e.Message);
                return null;
            }
        }

        public void SetVariable(string name, object value)
        {
            Scope.SetVariable(name, value);
        }
    }

    public class PythonCompiledCode
    {
        readonly CompiledCode code;

        internal PythonCompiledCode(CompiledCode code)
        {
            this.code = code;
        }

        public void Execute(PythonScript script)
        {
            code.Execute(script.Scope);
        }
    }
}
