/*
 * Runs the ghplup command by executing embedded Python code: a Base64 string from the ScriptCode
 * resources is decrypted with 128-bit Rijndael in CBC mode, compiled once with a PythonScript
 * engine, and executed against the current document. The engine and compiled code are cached, so
 * repeat runs only rebind the document and execute.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using System;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

[CommandStyle(Style.ScriptRunner)]
public class Command_ghplup : Command
{
  /// <summary>
  /// Created along with m_compiledCode and reused every run as the execution scope.
  /// </summary>
  PythonScript m_script;
  PythonCompiledCode m_compiledCode;

  public override string EnglishName { get { return "ghplup"; } }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();

    // Only a null m_compiledCode triggers building, so a compile returning null is repeated next
    // run.
    if( m_compiledCode == null )
    {
      ResourceManager mgr = new ResourceManager("ScriptCode", Assembly.GetExecutingAssembly());
      string script = mgr.GetString("ghplup");
      script = DecryptString(script);
      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(script);
    }

    if (m_compiledCode == null)
    {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Nothing;
    }

    // Assigned on each run because the document argument can change between calls.
    m_script.ScriptContextDoc = doc;
    // Setting __name__ to "__main__" makes a Python main-guard block run.
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);
    
    // Success is returned once Execute finishes; its return value is not inspected.
    return Result.Success;
  }

  private string DecryptString(string text)
  {
    if (text == null) throw new ArgumentNullException("text");
    // Empty input returns an empty string, which is compiled as an empty script.
    if (text.Length == 0) return string.Empty;
    byte[] buffer = Convert.FromBase64String(text);
    RijndaelManaged rijndaelManaged = new RijndaelManaged();
    rijndaelManaged.KeySize = 128;
    rijndaelManaged.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    // The same 16 Guid bytes form key and IV, matching the 128-bit key and block sizes.
    rijndaelManaged.Key = guid.ToByteArray();
    rijndaelManaged.IV = guid.ToByteArray();
    rijndaelManaged.Mode = CipherMode.CBC;
    rijndaelManaged.Padding = PaddingMode.PKCS7;
    ICryptoTransform transform = rijndaelManaged.CreateDecryptor();
    byte[] bytes = transform.TransformFinalBlock(buffer, 0, buffer.Length);
    return Encoding.UTF8.GetString(bytes);
  }
} //End of Command class
