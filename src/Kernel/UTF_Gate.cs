using System.Linq;
using System.Text.RegularExpressions;

namespace LegoPod.Misc
{
    /// <summary>
    /// Revises text written in the enhanced unicode form (resource t_Enhanced_Unicode): sections
    /// joined by "-", each a JSON element {"Str":"\uXXXX…","Int":n}. The escapes of Str become their
    /// characters and $k stands for the character k positions after code n, so
    /// {"Str":"A$1","Int":65} gives "AB". Text in any other form passes unchanged.
    /// </summary>
    public static class UTF_Gate
    {
        private static readonly Regex Element = new Regex(@"\{""Str"":""(?<s>(?:[^""\\]|\\.)*)""(?:,""Int"":(?<n>-?\d+))?\}");
        private static readonly Regex Place = new Regex(@"\$(\d+)");

        public static string Revise(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var sections = Element.Matches(text).Cast<Match>().ToList();
            if (sections.Count == 0 || string.Join("-", sections.Select(m => m.Value)) != text) return text;
            return string.Concat(sections.Select(m =>
            {
                int n = m.Groups["n"].Success ? int.Parse(m.Groups["n"].Value) : 0;
                var str = Regex.Unescape(m.Groups["s"].Value);
                return Place.Replace(str, p => ((char)(n + int.Parse(p.Groups[1].Value))).ToString());
            }));
        }
    }
}
