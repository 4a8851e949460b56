/*
 * Defines a Rhino command that runs script text kept encrypted under its name in the ScriptCode
 * resources. The first run decrypts the text with DecryptString, wraps it as a -_RunScript command
 * and caches that in m_script; later runs pass the cached string straight to RhinoApp.RunScript
 * without touching the resources.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Rhino.Commands;

namespace RhinoGoLite.Commands
{
    [CommandStyle( Style.ScriptRunner)]
    public class Command_lyopenalllayers : Rhino.Commands.Command
    {
        /// <summary>
        /// Null until a load succeeds, so a missing resource is looked up again on the next run
        /// instead of being remembered as failed.
        /// </summary>
        string m_script = null;
        public override string EnglishName
        {
            get { return "lyopenalllayers"; }
        }

        protected override Rhino.Commands.Result RunCommand( Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode )
        {
            CompilerPlugin.LoadLibraries();
              if (null == m_script)
              {
                ResourceManager rm = new ResourceManager("ScriptCode", Assembly.GetExecutingAssembly());
                string script = rm.GetString("lyopenalllayers");
                if (null == script)
                {
                  Rhino.RhinoApp.WriteLine("The script code for {0} could not be retrieved from the plugin resources.", EnglishName);
                  return Rhino.Commands.Result.Failure;
                }
                script = DecryptString( script );
                m_script = String.Format("-_RunScript ( {0} )", script);
              }
              // A false result from RunScript is reported as Cancel, not Failure.
              return Rhino.RhinoApp.RunScript(m_script, false) ? Rhino.Commands.Result.Success : Rhino.Commands.Result.Cancel;
        }
        
              /// <summary>
              /// Decodes the base64 text, then decrypts it with Rijndael using a 128-bit key and
              /// block, CBC mode and PKCS7 padding. Empty text returns an empty string without
              /// decrypting; null throws.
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
                Guid g = new Guid("c9573e8c-a7ef-ee91-1672-8731741a236b");
                // ToByteArray yields 16 bytes, which serve as both key and IV and match the
                // 128-bit sizes set above.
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
