/*
 * Path-string helpers that treat both backslash and slash as separators on any platform;
 * FileNameOhne builds on FileName, while IsFile and IsDir only ask the file system.
 */
using System.IO;

namespace Helper.Utils
{
    public static class StringUtils
    {
        private static readonly char[] Trenner = { '\\', '/' };

        // Verzeichnis mit genau einem Trenner am Ende
        public static string FullPath(this string pfad)
        {
            // An empty path stays empty instead of becoming a lone separator.
            if (pfad.Length == 0)
            {
                return pfad;
            }
            // Example: "a/b//" loses both trailing slashes, then gets exactly one
            // Path.DirectorySeparatorChar.
            return pfad.TrimEnd(Trenner) + Path.DirectorySeparatorChar;
        }

        // Dateiname, bei einem Verzeichnis der letzte Ordner
        public static string FileName(this string pfad)
        {
            string name = pfad.TrimEnd(Trenner);
            // With no separator left, LastIndexOfAny gives -1, so the whole name is returned;
            // "a/b/" yields "b".
            return name.Substring(name.LastIndexOfAny(Trenner) + 1);
        }

        public static string FileNameOhne(this string pfad)
        {
            return Path.GetFileNameWithoutExtension(pfad.FileName());
        }

        public static bool IsFile(this string pfad)
        {
            return File.Exists(pfad);
        }

        public static bool IsDir(this string pfad)
        {
            return Directory.Exists(pfad);
        }
    }
}
