/*
 * Defines a Rhino command that runs a Python script kept encrypted under its name in the
 * ScriptCode resources. The first run decrypts the text with DecryptString and compiles it in a
 * new PythonScript engine, caching both. Once compiled code exists, each run binds the current
 * document, sets __name__ and executes the cached code.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Rhino.Commands;
using Rhino.Runtime;

namespace RhinoGoLite.Commands
{
    [CommandStyle( Style.ScriptRunner)]
    public class Command_rgkeyver : Rhino.Commands.Command
    {
        PythonScript    m_script = null;
        /// <summary>
        /// Null until compilation succeeds. The check in RunCommand uses it both to trigger loading
        /// and to block execution, so a failed compile is tried again on the next run.
        /// </summary>
        PythonCompiledCode m_compiledCode = null;
        public override string EnglishName
        {
            get { return "rgkeyver"; }
        }

        protected override Rhino.Commands.Result RunCommand( Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode )
        {
            CompilerPlugin.LoadLibraries();
              if (null == m_compiledCode)
              {
                ResourceManager rm = new ResourceManager("ScriptCode", Assembly.GetExecutingAssembly());
                string script = rm.GetString("rgkeyver");
                script = DecryptString( script );
                m_script = PythonScript.Create();
                m_compiledCode = m_script.Compile(script);
                }
              if( null == m_compiledCode)
              {
                Rhino.RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
                  return Rhino.Commands.Result.Failure;
                }
              m_script.ScriptContextDoc = doc;
              // Script code under the usual if __name__ == "__main__" guard runs only with this
              // value set.
              m_script.SetVariable("__name__", "__main__");
              m_compiledCode.Execute( m_script );
                // Reached after Execute returns; only the null compile check yields Failure.
                return Rhino.Commands.Result.Success;
        }
        
              /// <summary>
              /// Decodes the base64 text, then decrypts it with Rijndael using a 128-bit key and
              /// block, CBC and PKCS7. Empty text returns empty; null throws.
              /// </summary>
              string DecryptString( string text )
              {
                if (null == text)
                  throw new ArgumentNullException("text");
              
                if (0 == text.Length)
                  return String.Empty;
              
                byte[] encrypted = Convert.FromBase64String( text );
              
                var csp = new RijndaelManaged();
                csp.KeySize   = 128;
                csp.BlockSize = 128;
                Guid g = new Guid("538b0777-a88e-1326-696f-842113c4f207");
                csp.Key = g.ToByteArray();
                csp.IV  = g.ToByteArray();
                csp.Mode    = CipherMode.CBC;
                csp.Padding = PaddingMode.PKCS7;

                ICryptoTransform decryptor = csp.CreateDecryptor();
                byte[] decrypted = decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);
                return Encoding.UTF8.GetString(decrypted);
              }
    }
}
