// Stand-in for the embedded Myanmar Zawgyi/Unicode converter ("Rabbit") the code calls.
// It is a small, independently written converter: it maps the code points that differ between
// the two encodings and reorders each syllable (Zawgyi stores the vowel ေ and medial ra before the
// consonant and kinzi after it; Unicode stores ေ and ြ after the consonant and kinzi before it).
// It covers common Burmese text, including medial combinations and the usual stacked consonants;
// rare glyph variants and mistyped Zawgyi (e.g. the digit ၀ used for ဝ) are not repaired.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Auth.API.Const;
using Microsoft.AspNetCore.Http;

namespace Auth.API.Helpers
{
    public static class Rabbit
    {
        // The app has no language/font header of its own, so the client states the font it wants
        // in this plain request header; the value is compared with AuthConst.LANG_ZAWGYI.
        public const string FontHeaderName = "Font";

        public static bool IsZawgyi(IHttpContextAccessor httpContextAccessor)
        {
            var request = httpContextAccessor?.HttpContext?.Request;
            if (request == null || string.IsNullOrWhiteSpace(AuthConst.LANG_ZAWGYI)) return false;
            string value = request.Headers[FontHeaderName].ToString();
            return string.Equals(value.Trim(), AuthConst.LANG_ZAWGYI.Trim(), System.StringComparison.OrdinalIgnoreCase);
        }

        // Zawgyi subscript glyph -> consonant it stacks (Unicode writes U+1039 + consonant).
        static readonly Dictionary<char, char> ZgSub = new Dictionary<char, char>
        {
            ['\u1060'] = 'က', ['\u1061'] = 'ခ', ['\u1062'] = 'ဂ', ['\u1063'] = 'ဃ', ['\u1065'] = 'စ',
            ['\u1066'] = 'ဆ', ['\u1067'] = 'ဆ', ['\u1068'] = 'ဇ', ['\u1069'] = 'ဈ', ['\u106C'] = 'ဋ',
            ['\u106D'] = 'ဌ', ['\u1070'] = 'ဏ', ['\u1071'] = 'တ', ['\u1072'] = 'တ', ['\u1073'] = 'ထ',
            ['\u1074'] = 'ထ', ['\u1075'] = 'ဒ', ['\u1076'] = 'ဓ', ['\u1077'] = 'န', ['\u1078'] = 'ပ',
            ['\u1079'] = 'ဖ', ['\u107A'] = 'ဗ', ['\u107B'] = 'ဘ', ['\u107C'] = 'မ', ['\u1085'] = 'လ',
        };
        static readonly Dictionary<char, char> UniSub =
            ZgSub.GroupBy(p => p.Value).ToDictionary(g => g.Key, g => g.First().Key);

        // Zawgyi single glyphs for a consonant with another stacked under it.
        static readonly Dictionary<char, string> ZgLig = new Dictionary<char, string>
        {
            ['\u106E'] = "ဍဍ", ['\u106F'] = "ဍဎ", ['\u1091'] = "ဏဍ", ['\u1092'] = "ဋဌ", ['\u1097'] = "ဋဋ",
        };
        static readonly Dictionary<string, char> UniLig = ZgLig.ToDictionary(p => p.Value, p => p.Key);

        // Zawgyi marks whose Unicode form differs; 'K' stands for kinzi (Unicode င်္ before the consonant).
        static readonly Dictionary<char, string> ZgMark = new Dictionary<char, string>
        {
            ['\u1033'] = "\u102F", ['\u1034'] = "\u1030", ['\u1039'] = "\u103A", ['\u103A'] = "\u103B",
            ['\u107D'] = "\u103B", ['\u103C'] = "\u103D", ['\u103D'] = "\u103E", ['\u1087'] = "\u103E",
            ['\u1088'] = "\u103E\u102F", ['\u1089'] = "\u103E\u1030", ['\u108A'] = "\u103D\u103E",
            ['\u108E'] = "\u102D\u1036", ['\u1094'] = "\u1037", ['\u1095'] = "\u1037",
            ['\u1064'] = "K", ['\u108B'] = "K\u102D", ['\u108C'] = "K\u102E",
        };
        const string ZgSameMarks = "\u102B\u102C\u102D\u102E\u102F\u1030\u1032\u1036\u1037\u1038";
        const string ZgRa = "\u103B\u107E\u107F\u1080\u1081\u1082\u1083\u1084"; // medial ra glyph variants
        const string Wide = "ကဃဆဏတထဘယလသဟအ";                           // take the wide ra glyph
        const string Kinzi = "\u1004\u103A\u1039";

        static bool IsBase(char c) => (c >= '\u1000' && c <= '\u1021') || (c >= '\u1023' && c <= '\u102A') || c == '\u103F';
        static bool IsUniMark(char c) => (c >= '\u102B' && c <= '\u1038') || (c >= '\u103A' && c <= '\u103E');

        // Unicode storage order of the marks that follow the medials.
        static int Rank(char c) => c switch
        {
            '\u1031' => 0, '\u102D' or '\u102E' or '\u1032' => 1, '\u102F' or '\u1030' => 2,
            '\u102B' or '\u102C' => 3, '\u1036' => 4, '\u1037' => 5, '\u103A' => 6, _ => 7,
        };

        public static string Zg2Uni(string input)
        {
            if (string.IsNullOrEmpty(input)) return input;
            var sb = new StringBuilder(input.Length + 8);
            int i = 0;
            while (i < input.Length)
            {
                // ေ and medial ra come before the consonant in Zawgyi (in either typing order).
                int start = i;
                while (i < input.Length && (input[i] == '\u1031' || ZgRa.IndexOf(input[i]) >= 0)) i++;
                char b = i < input.Length ? input[i] switch
                {
                    '\u108F' => 'န', '\u1090' => 'ရ', '\u106A' => 'ဉ', '\u106B' => 'ည', '\u1086' => 'ဿ', char x => x,
                } : '\0';
                ZgLig.TryGetValue(i < input.Length ? input[i] : '\0', out string lig);
                if (lig == null && !IsBase(b))
                {   // nothing to attach to: copy what is there, mapped one by one
                    for (int k = start; k < i; k++) sb.Append(input[k] == '\u1031' ? '\u1031' : '\u103C');
                    if (i < input.Length) sb.Append(ZgMark.TryGetValue(b, out var m) ? m.Replace("K", Kinzi)
                        : ZgSub.TryGetValue(b, out var s) ? "\u1039" + s : b.ToString());
                    i++;
                    continue;
                }
                var stacks = new StringBuilder();
                if (lig != null) { b = lig[0]; stacks.Append('\u1039').Append(lig[1]); }
                bool kinzi = false;
                var med = new bool[4];                        // ျ ြ ွ ှ  (U+103B..U+103E)
                var rest = new List<char>();
                for (int k = start; k < i; k++) if (input[k] == '\u1031') rest.Add('\u1031'); else med[1] = true;
                for (i++; i < input.Length; i++)
                {
                    char c = input[i];
                    if (ZgSub.TryGetValue(c, out char sc)) { stacks.Append('\u1039').Append(sc); continue; }
                    string u = ZgMark.TryGetValue(c, out var mm) ? mm : ZgSameMarks.IndexOf(c) >= 0 ? c.ToString() : null;
                    if (u == null) break;
                    foreach (char x in u)
                        if (x == 'K') kinzi = true;
                        else if (x >= '\u103B' && x <= '\u103E') med[x - '\u103B'] = true;
                        else if (!rest.Contains(x)) rest.Add(x);
                }
                if (b == 'ဥ' && rest.Contains('\u103A')) b = 'ဉ';  // Zawgyi ဥ္ is ဉ်
                if (kinzi) sb.Append(Kinzi);
                sb.Append(b).Append(stacks);
                for (int k = 0; k < 4; k++) if (med[k]) sb.Append((char)('\u103B' + k));
                // asat goes before ု/ူ when a syllable has both, as in ကျွန်ုပ်
                bool asatFirst = rest.Contains('\u102F') || rest.Contains('\u1030');
                foreach (char x in rest.OrderBy(x => x == '\u103A' && asatFirst ? 1.5 : Rank(x))) sb.Append(x);
            }
            return sb.Replace("\u1025\u102E", "\u1026").ToString();
        }

        public static string Uni2Zg(string input)
        {
            if (string.IsNullOrEmpty(input)) return input;
            string text = input.Replace("\u1026", "\u1025\u102E");
            var sb = new StringBuilder(text.Length + 8);
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (!IsBase(c))
                {   // a mark with no consonant before it: map the code point only
                    sb.Append(c >= '\u103A' && c <= '\u103E' ? (char)(c - 1) : c);
                    i++;
                    continue;
                }
                bool kinzi = false;
                if (c == 'င' && i + 3 < text.Length && text[i + 1] == '\u103A' && text[i + 2] == '\u1039' && IsBase(text[i + 3]))
                {
                    kinzi = true;
                    i += 3;
                    c = text[i];
                }
                var stacks = new List<char>();
                for (i++; i + 1 < text.Length && text[i] == '\u1039' && IsBase(text[i + 1]); i += 2) stacks.Add(text[i + 1]);
                var med = new bool[4];                        // ျ ြ ွ ှ
                var rest = new List<char>();
                for (; i < text.Length && IsUniMark(text[i]); i++)
                    if (text[i] >= '\u103B') med[text[i] - '\u103B'] = true; else rest.Add(text[i]);

                bool lower = rest.Contains('\u102F') || rest.Contains('\u1030');
                bool upper = kinzi || rest.Exists(m => m == '\u102D' || m == '\u102E' || m == '\u1032' || m == '\u1036');
                bool wide = Wide.IndexOf(c) >= 0;
                if (rest.Remove('\u1031')) sb.Append('\u1031');
                if (med[1]) sb.Append(wide ? (upper ? '\u1080' : '\u107E') : (upper ? '\u107F' : '\u103B'));
                // short-tailed na / ra when something hangs below them
                if (stacks.Count > 0 && UniLig.TryGetValue($"{c}{stacks[0]}", out char lg)) { sb.Append(lg); stacks.RemoveAt(0); }
                else if (c == 'န' && (lower || med[2] || med[3] || stacks.Count > 0)) sb.Append('\u108F');
                else if (c == 'ရ' && lower) sb.Append('\u1090');
                else sb.Append(c);
                foreach (char s in stacks) sb.Append(UniSub.TryGetValue(s, out char z) ? z : s);
                if (kinzi) sb.Append(rest.Remove('\u102D') ? '\u108B' : rest.Remove('\u102E') ? '\u108C' : '\u1064');
                if (med[0]) sb.Append(med[2] || med[3] ? '\u107D' : '\u103A');
                if (med[2] && med[3]) sb.Append('\u108A');
                else if (med[2]) sb.Append('\u103C');
                else if (med[3]) sb.Append(rest.Remove('\u102F') ? '\u1088' : rest.Remove('\u1030') ? '\u1089' : '\u103D');
                bool tall = med[0] || med[1] || stacks.Count > 0;  // long ု ူ glyphs under ျ ြ and stacks
                foreach (char m in rest)
                    sb.Append(m switch
                    {
                        '\u102F' => tall ? '\u1033' : '\u102F',
                        '\u1030' => tall ? '\u1034' : '\u1030',
                        '\u1037' => lower ? '\u1094' : med[2] || med[3] ? '\u1095' : '\u1037',
                        '\u103A' => '\u1039',
                        char x => x,
                    });
            }
            return sb.ToString();
        }
    }
}
