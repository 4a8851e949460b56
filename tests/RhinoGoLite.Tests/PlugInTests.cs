using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Resources;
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
            // Console.Out is put back in finally, so an action that throws does not leave later
            // tests writing into this history.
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
            // The plug-in is only reachable through the lambda's assignment, because History
            // returns the captured text.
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
                // Comparing the two booleans checks both ways: RunScript commands must echo the
                // macro line and Python commands must not.
                Assert.Equal(RunScriptCommands.Contains(name), history.Contains("-_RunScript (  )"));
            }
        }

        /// <summary>
        /// Writes RhinoGoLite's satellite for a culture beside the plug-in, holding the given ScriptCode
        /// entries, so that the commands read them while that culture is the UI culture.
        /// </summary>
        static void WriteScriptCodeSatellite(string culture, params (string Name, string Value)[] entries)
        {
            var resources = new MemoryStream();
            // The writer is disposed before ToArray so that the resource table is flushed; ToArray
            // still works on a closed MemoryStream.
            using (var writer = new ResourceWriter(resources))
            {
                foreach (var entry in entries)
                    writer.AddResource(entry.Name, entry.Value);
            }
            byte[] bytes = resources.ToArray();

            // The satellite must carry the plug-in's version, or the resource lookup will not
            // accept it for this culture.
            var name = new AssemblyName("RhinoGoLite.resources")
            {
                CultureName = culture,
                Version = AssemblyName.GetAssemblyName(PlugInPath).Version
            };
            var assembly = new PersistedAssemblyBuilder(name, typeof(object).Assembly);
            assembly.DefineDynamicModule(name.Name);
            MetadataBuilder metadata = assembly.GenerateMetadata(out BlobBuilder il, out BlobBuilder fieldData);
            metadata.AddManifestResource(ManifestResourceAttributes.Public,
                metadata.GetOrAddString("ScriptCode." + culture + ".resources"), default(EntityHandle), 0);
            var managedResources = new BlobBuilder();
            // Each entry in the managed resources section starts with its length as a 4-byte
            // integer.
            managedResources.WriteInt32(bytes.Length);
            managedResources.WriteBytes(bytes);
            var image = new BlobBuilder();
            new ManagedPEBuilder(PEHeaderBuilder.CreateLibraryHeader(), new MetadataRootBuilder(metadata), il,
                fieldData, managedResources).Serialize(image);

            // The culture subfolder next to the plug-in, holding RhinoGoLite.resources.dll, is
            // where satellites are probed.
            string directory = Path.Combine(AppContext.BaseDirectory, culture);
            Directory.CreateDirectory(directory);
            using (FileStream file = File.Create(Path.Combine(directory, name.Name + ".dll")))
                image.WriteContentTo(file);
        }

        [Fact]
        public void ARunScriptCommandWhoseScriptDoesNotDecryptRunsNoMacroLater()
        {
            // One command from each of the two RunScript forms: src/ and src/RhinoGoLite/Commands/.
            string[] names = { "fzpodu", "lyobjlocklayer" };
            // The space and '!' are not Base64 characters, so every entry fails to decode.
            WriteScriptCodeSatellite("fr", names.Select(name => (name, "not Base64!")).ToArray());
            CultureInfo uiCulture = CultureInfo.CurrentUICulture;
            // The previous UI culture is restored in finally so that later tests read the neutral
            // scripts.
            CultureInfo.CurrentUICulture = new CultureInfo("fr");
            try
            {
                History(() => RhinoApp.LoadPlugIn(PlugInPath));
                foreach (string name in names)
                {
                    // The second run must not take the undecrypted text for the macro.
                    Assert.Throws<FormatException>(() => History(() => RhinoApp.RunScript(name, true)));
                    Assert.Throws<FormatException>(() => History(() => RhinoApp.RunScript(name, true)));
                }
            }
            finally
            {
                CultureInfo.CurrentUICulture = uiCulture;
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
            // DecryptString is an instance method that is not public, so it is reached by
            // reflection.
            MethodInfo decrypt = type.GetMethod("DecryptString", BindingFlags.Instance | BindingFlags.NonPublic);
            Func<string, object> decryptString = text =>
            {
                try
                {
                    return decrypt.Invoke(command, new object[] { text });
                }
                catch (TargetInvocationException e)
                {
                    // Unwrapping lets Assert.Throws see the method's own exception instead of
                    // TargetInvocationException.
                    throw e.InnerException;
                }
            };

            Assert.Throws<ArgumentNullException>(() => decryptString(null));
            Assert.Equal(string.Empty, decryptString(string.Empty));
            Assert.Throws<FormatException>(() => decryptString("not Base64!"));
        }
    }
}
