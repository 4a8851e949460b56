using System;
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using System.Resources;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace RhinoGoLite
{
  [CommandStyle(Style.ScriptRunner)]
	public class Command_fzai : Command
	{
		public override string EnglishName {get{ return "fzai"; } }
		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			CompilerPlugin.LoadLibraries();
			// Only the first run loads, decrypts and compiles; later runs reuse the cached code.
			if (m_compiledCode == null)
			{
				var resmgr = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
				// The resource key must equal the command name; a missing entry yields null and
				// DecryptString throws.
				string src = resmgr.GetString("fzai");
				src = DecryptString(src);
				m_script = PythonScript.Create();
				m_compiledCode = m_script.Compile(src);
			}
			if (m_compiledCode == null)
			{
      	RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      	return Result.Failure;
			}
			// Set on every run, since the cached script may later run against another document.
			m_script.ScriptContextDoc = doc;
			m_script.SetVariable("__name__", "__main__");
			m_compiledCode.Execute(m_script);
			return Result.Success;
		}

		string DecryptString(string text)
		{
			if (text == null)
				throw new ArgumentNullException("text");
			if (text.Length == 0)
				return String.Empty;

			var textBytes = Convert.FromBase64String (text);

			var provider = new System.Security.Cryptography.RijndaelManaged() { KeySize = 128, BlockSize = 128 };
			var guid = new Guid ("f5a84327-e260-23f3-fa8a-2f4f23236f5c");
			// ToByteArray gives 16 bytes, first three fields little-endian, matching the 128-bit
			// key and block size.
			provider.Key = guid.ToByteArray ();
			provider.IV = guid.ToByteArray ();
			provider.Mode = System.Security.Cryptography.CipherMode.CBC;
			provider.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

			var transform = provider.CreateDecryptor ();
      var buffer = transform.TransformFinalBlock(textBytes, 0, textBytes.Length);
			return Encoding.UTF8.GetString (buffer);
		}

		PythonScript m_script;
		PythonCompiledCode m_compiledCode;
	}
}
