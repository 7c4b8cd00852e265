using System;
using System.Linq;

namespace Helper.Extension
{
    public static class StringExtension
    {
        // entfernt alle Leerzeichen, auch innerhalb
        public static string TrimAll(this string text)
        {
            return new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        // null, wenn der Text kein Datum ist
        public static DateTime? ToDateTime(this string text)
        {
            DateTime datum;
            if (DateTime.TryParse(text, out datum))
            {
                return datum;
            }
            return null;
        }

        // 0, wenn der Text keine Zahl ist
        public static int ToInt(this string text)
        {
            int zahl;
            return int.TryParse(text, out zahl) ? zahl : 0;
        }

        public static string[] Split(this string text, string trenner)
        {
            return text.Split(new[] { trenner }, StringSplitOptions.None);
        }
    }
}
