/*
 * Runs the fzpyi1 command: it loads a Base64 string from the ScriptCode resources, decrypts it
 * with 128-bit Rijndael in CBC mode, and hands it to Rhino inside a -_RunScript macro. The macro
 * is built once on the first successful run and cached for every later call.
 */
using Rhino;
using Rhino.Commands;
using System;
using System.Resources;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

[CommandStyle(Style.ScriptRunner)]
public class Command_fzpyi1 : Command
{
  /// <summary>
  /// Stays null until the resource has been found and decrypted; then holds the whole macro.
  /// </summary>
  string m_script;

  public override string EnglishName { get { return "fzpyi1"; } }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();

    if( m_script == null )
    {
      ResourceManager mgr = new ResourceManager("ScriptCode", Assembly.GetExecutingAssembly());
      string script = mgr.GetString("fzpyi1");
      // Returning here without setting m_script means the next run repeats the resource lookup.
      if (script == null)
      {
        RhinoApp.WriteLine("The script code for {0} could not be retrieved from the plugin resources.", EnglishName);
        return Result.Nothing;
      }

      script = DecryptString(script);
      m_script = string.Format("-_RunScript ( {0} )", script);
    }

	// The false argument turns echo off; Success or Failure follows RunScript's bool.
	if (RhinoApp.RunScript(m_script, false))
		return Result.Success;

	return Result.Failure;
  }

  private string DecryptString(string text)
  {
    if (text == null) throw new ArgumentNullException("text");
    // Empty input returns an empty string, giving the macro -_RunScript (  ).
    if (text.Length == 0) return string.Empty;
    byte[] buffer = Convert.FromBase64String(text);
    RijndaelManaged rijndaelManaged = new RijndaelManaged();
    rijndaelManaged.KeySize = 128;
    rijndaelManaged.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    // The same 16 Guid bytes serve as key and IV, matching the 128-bit key and block sizes.
    rijndaelManaged.Key = guid.ToByteArray();
    rijndaelManaged.IV = guid.ToByteArray();
    rijndaelManaged.Mode = CipherMode.CBC;
    rijndaelManaged.Padding = PaddingMode.PKCS7;
    ICryptoTransform transform = rijndaelManaged.CreateDecryptor();
    byte[] bytes = transform.TransformFinalBlock(buffer, 0, buffer.Length);
    return Encoding.UTF8.GetString(bytes);
  }
}
