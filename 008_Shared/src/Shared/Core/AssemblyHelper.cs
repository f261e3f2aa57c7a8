using System;
using System.IO;
using System.Reflection;

namespace Shared.Core
{
    public static class AssemblyHelper
    {
        /// <summary>
        /// The folder the assembly was loaded from (the calling assembly when none is given), also
        /// when the host shadow-copies it.
        /// </summary>
        public static string GetAssemblyDirectory(Assembly assembly = null)
        {
            assembly = assembly ?? Assembly.GetCallingAssembly();
            return Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath);
        }

        /// <summary>
        /// Lets System.Data.SQLite load from the application folder when the host (Outlook) runs
        /// from another folder.
        /// </summary>
        public static void HandleSqliteLibraryLoading(string sApplicationFolder)
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string sName = new AssemblyName(args.Name).Name;
                string sPath = Path.Combine(sApplicationFolder, sName + ".dll");
                return sName.StartsWith("System.Data.SQLite", StringComparison.OrdinalIgnoreCase) && File.Exists(sPath)
                    ? Assembly.LoadFrom(sPath)
                    : null;
            };
        }
    }
}
