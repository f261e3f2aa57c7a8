using System.IO;
using System.Linq;

namespace Shared.Managers
{
    public static class FileManager
    {
        /// <summary>
        /// Cuts a text file (a log) down to its last lines, the newest ones. A missing file, or one
        /// that is short enough, is left as it is.
        /// </summary>
        public static void CutFile(string path, int lines)
        {
            if (!File.Exists(path))
            {
                return;
            }
            string[] allLines = File.ReadAllLines(path);
            if (allLines.Length > lines)
            {
                File.WriteAllLines(path, allLines.Skip(allLines.Length - lines));
            }
        }
    }
}
