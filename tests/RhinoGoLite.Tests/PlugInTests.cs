using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino;
using Rhino.PlugIns;
using Xunit;

namespace RhinoGoLite.Tests
{
    // One class, so that no two tests swap standard output, the command history, at once.
    public class PlugInTests
    {
        static readonly string[] RunScriptCommands =
        {
            "fzpodu", "fzpyi1", "fzpyi2", "fzrxsj", "fzxmu", "hsz1", "hsz2", "lyclosealllayers",
            "lynewdlayer", "lyobjcloselayer", "lyobjlocklayer", "lyopenalllayers"
        };

        static readonly string[] PythonCommands =
        {
            "ghinstall", "ghkeyup", "ghplup", "lymax", "bxcz1", "bxcz2", "fz3ds", "fz3dsall", "fzai",
            "fzcad", "fzdae", "fzdaeall", "fzfbx", "fzfbxall", "fzfenjie", "fzobj", "fzobjall",
            "lyobjsellayer", "rgabout", "rgbrgtempup", "rginstall", "rgkeyup", "rgkeyver",
            "rgtoolbarup", "rhinogo"
        };

        static readonly string PlugInPath =
            Path.Combine(AppContext.BaseDirectory, "RhinoGoLite.rhp");

        static string History(Action action)
        {
            TextWriter standardOutput = Console.Out;
            var history = new StringWriter();
            Console.SetOut(history);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(standardOutput);
            }
            return history.ToString();
        }

        [Fact]
        public void LoadingThePlugInWritesItsLoadLine()
        {
            PlugIn plugIn = null;
            string history = History(() => plugIn = RhinoApp.LoadPlugIn(PlugInPath));

            Assert.Equal("CompilerPlugin", plugIn.GetType().Name);
            Assert.Contains("RhinoGo lite loaded.", history);
        }

        [Fact]
        public void EachCommandRunByItsNameSucceeds()
        {
            History(() => RhinoApp.LoadPlugIn(PlugInPath));

            foreach (string name in RunScriptCommands.Concat(PythonCommands))
            {
                bool succeeded = false;
                string history = History(() => succeeded = RhinoApp.RunScript(name, true));

                Assert.True(succeeded, name);
                Assert.Contains(name + ": Success", history);
                Assert.Equal(RunScriptCommands.Contains(name), history.Contains("-_RunScript (  )"));
            }
        }

        [Theory]
        [InlineData("fzpodu")]
        [InlineData("bxcz1")]
        [InlineData("rgabout")]
        public void DecryptStringRejectsNullAndNonBase64AndKeepsEmpty(string commandName)
        {
            // One command from each of the three forms: src/, src/RhinoGoLite/ and its Commands/.
            Type type = Assembly.LoadFrom(PlugInPath).GetExportedTypes().Single(t => t.Name == "Command_" + commandName);
            object command = Activator.CreateInstance(type);
            MethodInfo decrypt = type.GetMethod("DecryptString", BindingFlags.Instance | BindingFlags.NonPublic);
            Func<string, object> decryptString = text =>
            {
                try
                {
                    return decrypt.Invoke(command, new object[] { text });
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            };

            Assert.Throws<ArgumentNullException>(() => decryptString(null));
            Assert.Equal(string.Empty, decryptString(string.Empty));
            Assert.Throws<FormatException>(() => decryptString("not Base64!"));
        }
    }
}
