using System.CodeDom.Compiler;
using System.IO;
using Microsoft.CSharp;

namespace ScriptingHandlerSystem
{
    public static class ScriptingHelpers
    {
        /// <summary>
        /// Compiles a user script against the assemblies that hold Common, Common_DataTypes,
        /// CanCommunication and MessageHandlerSystem. Its temporary files go to tempFolder, which
        /// is made when missing; with allowDebug they are kept, with debug information, so that a
        /// debugger can step into the script.
        /// </summary>
        public static CompilerResults CompileScript(string source, bool allowDebug, string tempFolder)
        {
            Directory.CreateDirectory(tempFolder);
            // New parameters every time: a second compile with the same temporary files fails.
            var parameters = new CompilerParameters()
            {
                GenerateInMemory = !allowDebug,
                IncludeDebugInformation = allowDebug,
                TempFiles = new TempFileCollection(tempFolder, allowDebug)
            };
            parameters.ReferencedAssemblies.AddRange(new[]
            {
                "System.dll",
                "System.Core.dll",
                typeof(Common.Utilities).Assembly.Location,
                typeof(Common_DataTypes.MessagePacket).Assembly.Location,
                typeof(CanCommunication.CanBus).Assembly.Location,
                typeof(MessageHandlerSystem.Helpers).Assembly.Location
            });
            using (var provider = new CSharpCodeProvider())
            {
                return provider.CompileAssemblyFromSource(parameters, source);
            }
        }
    }
}
