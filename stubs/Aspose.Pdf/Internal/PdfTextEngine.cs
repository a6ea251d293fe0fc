// Stand-in for the text layer of Aspose.Pdf (not served here): reads a page's content stream with
// PDFsharp's ContentReader, follows the text state (Tf, Tm, Td, TD, T*, TL, Tc, Tw, Tz, Ts, cm, q/Q)
// and yields the shown glyphs with their positions and Unicode text (ToUnicode CMaps, WinAnsi and
// simple Differences). It can also blank glyphs out of the content stream (replaced by an equal TJ
// shift, so the rest of the line keeps its place). Text inside form XObjects is not read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;

namespace Aspose.Pdf.Internal
{
    internal sealed partial class Glyph
    {
        public string Unicode;
        public double X;          // origin, PDF user space (bottom-left)
        public double Y;          // baseline
        public double Width;      // advance in user space
        public double Height;     // font size in user space
        public GlyphRun Run;
        public int Index;         // index inside the run
    }

    internal sealed partial class GlyphRun
    {
        public COperator Op;
        public int OpIndex;
        public PdfFontInfo Font;
        public double FontSize;
        public double Tc, Tw, Th;
        public List<Glyph> Glyphs = new List<Glyph>();
        public List<byte[]> Codes = new List<byte[]>();
        public string Text => string.Concat(Glyphs.Select(g => g.Unicode));
    }

    internal sealed partial class PageText
    {
        public CSequence Content;
        public List<GlyphRun> Runs = new List<GlyphRun>();
    }

    internal static partial class PdfTextEngine
    {
        private struct M
        {
            public double A, B, C, D, E, F;
            public static M Identity => new M { A = 1, D = 1 };
            public static M operator *(M l, M r) => new M
            {
                A = l.A * r.A + l.B * r.C,
                B = l.A * r.B + l.B * r.D,
                C = l.C * r.A + l.D * r.C,
                D = l.C * r.B + l.D * r.D,
                E = l.E * r.A + l.F * r.C + r.E,
                F = l.E * r.B + l.F * r.D + r.F
            };
            public static M T(double x, double y) => new M { A = 1, D = 1, E = x, F = y };
        }

        private sealed class GState
        {
            public M Ctm = M.Identity;
            public PdfFontInfo Font;
            public double Size = 12, Tc, Tw, Th = 1, TL, Rise;
            public GState Clone() => (GState)MemberwiseClone();
        }

        public static PageText Read(PdfPage page)
        {
            var result = new PageText { Content = ContentReader.ReadContent(page) };
            var fonts = new Dictionary<string, PdfFontInfo>();
            var gs = new GState();
            var stack = new Stack<GState>();
            M tm = M.Identity, tlm = M.Identity;
            var ops = Flatten(result.Content).ToList();
            for (int i = 0; i < ops.Count; i++)
            {
                var op = ops[i];
                var a = op.Operands;
                switch (op.Name)
                {
                    case "q": stack.Push(gs.Clone()); break;
                    case "Q": if (stack.Count > 0) gs = stack.Pop(); break;
                    case "cm": gs.Ctm = Mat(a) * gs.Ctm; break;
                    case "BT": tm = tlm = M.Identity; break;
                    case "Tf":
                        if (a.Count >= 2)
                        {
                            var name = (a[0] as CName)?.Name ?? "";
                            if (!fonts.TryGetValue(name, out var fi)) fonts[name] = fi = PdfFontInfo.Load(page, name);
                            gs.Font = fi;
                            gs.Size = Num(a[1]);
                        }
                        break;
                    case "Tc": gs.Tc = Num(a[0]); break;
                    case "Tw": gs.Tw = Num(a[0]); break;
                    case "Tz": gs.Th = Num(a[0]) / 100.0; break;
                    case "TL": gs.TL = Num(a[0]); break;
                    case "Ts": gs.Rise = Num(a[0]); break;
                    case "Td": tlm = M.T(Num(a[0]), Num(a[1])) * tlm; tm = tlm; break;
                    case "TD": gs.TL = -Num(a[1]); tlm = M.T(Num(a[0]), Num(a[1])) * tlm; tm = tlm; break;
                    case "Tm": tlm = tm = Mat(a); break;
                    case "T*": tlm = M.T(0, -gs.TL) * tlm; tm = tlm; break;
                    case "Tj":
                    case "TJ":
                    case "'":
                    case "\"":
                        if (op.Name == "'" || op.Name == "\"")
                        {
                            if (op.Name == "\"" && a.Count >= 3) { gs.Tw = Num(a[0]); gs.Tc = Num(a[1]); }
                            tlm = M.T(0, -gs.TL) * tlm; tm = tlm;
                        }
                        if (gs.Font == null) gs.Font = PdfFontInfo.Fallback;
                        var run = new GlyphRun { Op = op, OpIndex = i, Font = gs.Font, FontSize = gs.Size, Tc = gs.Tc, Tw = gs.Tw, Th = gs.Th };
                        foreach (var item in a)
                        {
                            if (item is CArray arr)
                            {
                                foreach (var el in arr)
                                {
                                    if (el is CString s) Show(run, s, gs, ref tm);
                                    else if (el is CNumber) tm = M.T(-Num(el) / 1000.0 * gs.Size * gs.Th, 0) * tm;
                                }
                            }
                            else if (item is CString s) Show(run, s, gs, ref tm);
                        }
                        if (run.Glyphs.Count > 0) result.Runs.Add(run);
                        break;
                }
            }
            return result;
        }

        private static void Show(GlyphRun run, CString s, GState gs, ref M tm)
        {
            var bytes = Bytes(s);
            foreach (var code in gs.Font.Split(bytes))
            {
                double w0 = gs.Font.Width(code) / 1000.0;
                double adv = (w0 * gs.Size + gs.Tc + (code.Length == 1 && code[0] == 32 ? gs.Tw : 0)) * gs.Th;
                var trm = new M { A = gs.Size * gs.Th, D = gs.Size, F = gs.Rise } * tm * gs.Ctm;
                var full = tm * gs.Ctm;
                double scaleX = Math.Sqrt(full.A * full.A + full.B * full.B);
                double scaleY = Math.Sqrt(full.C * full.C + full.D * full.D);
                run.Glyphs.Add(new Glyph
                {
                    Unicode = gs.Font.ToUnicode(code),
                    X = trm.E,
                    Y = trm.F,
                    Width = adv * scaleX,
                    Height = gs.Size * scaleY,
                    Run = run,
                    Index = run.Glyphs.Count
                });
                run.Codes.Add(code);
                tm = M.T(adv, 0) * tm;
            }
        }

        /// <summary>Removes the given glyphs from their runs, keeping the positions of the others.</summary>
        public static void Erase(PdfPage page, PageText text, IEnumerable<Glyph> glyphs)
        {
            var byRun = glyphs.GroupBy(g => g.Run).ToList();
            if (byRun.Count == 0) return;
            var replace = new Dictionary<COperator, string>();
            foreach (var grp in byRun)
            {
                var run = grp.Key;
                var erased = new HashSet<int>(grp.Select(g => g.Index));
                var sb = new StringBuilder();
                if (run.Op.Name == "'") sb.Append("T* ");
                if (run.Op.Name == "\"" && run.Op.Operands.Count >= 3)
                    sb.Append(Fmt(Num(run.Op.Operands[0]))).Append(" Tw ").Append(Fmt(Num(run.Op.Operands[1]))).Append(" Tc T* ");
                sb.Append('[');
                int gi = 0;
                var cur = new List<byte>();
                double shift = 0;
                void FlushString()
                {
                    if (cur.Count > 0) { sb.Append('<').Append(string.Concat(cur.Select(b => b.ToString("X2")))).Append('>'); cur.Clear(); }
                }
                void FlushShift()
                {
                    if (Math.Abs(shift) > 1e-9) { FlushString(); sb.Append(' ').Append(Fmt(shift)).Append(' '); shift = 0; }
                }
                IEnumerable<CObject> items = run.Op.Operands.OfType<CArray>().Any()
                    ? run.Op.Operands.OfType<CArray>().SelectMany(x => x)
                    : run.Op.Operands.OfType<CString>();
                foreach (var el in items)
                {
                    if (el is CNumber) { shift += Num(el); continue; }
                    if (!(el is CString s)) continue;
                    foreach (var code in run.Font.Split(Bytes(s)))
                    {
                        if (erased.Contains(gi))
                        {
                            double w0 = run.Font.Width(code);
                            double extra = run.Tc + (code.Length == 1 && code[0] == 32 ? run.Tw : 0);
                            shift -= w0 + (run.FontSize != 0 ? extra * 1000.0 / run.FontSize : 0);
                        }
                        else
                        {
                            FlushShift();
                            cur.AddRange(code);
                        }
                        gi++;
                    }
                }
                FlushShift();
                FlushString();
                sb.Append("] TJ");
                replace[run.Op] = sb.ToString();
            }
            var outSb = new StringBuilder();
            foreach (var op in Flatten(text.Content))
            {
                if (replace.TryGetValue(op, out var s)) outSb.Append(s).Append('\n');
                else outSb.Append(Write(op)).Append('\n');
            }
            // The whole content goes into the first content stream; the others are emptied.
            bool first = true;
            foreach (var item in page.Contents.Elements)
            {
                var dict = (item is PdfReference r ? r.Value : item) as PdfDictionary;
                if (dict?.Stream == null) continue;
                dict.Elements.Remove("/Filter");
                dict.Elements.Remove("/DecodeParms");
                dict.Stream.Value = Encoding.GetEncoding(28591).GetBytes(first ? outSb.ToString() : "\n"); // PDFsharp writes an empty stream badly
                dict.Elements.SetInteger("/Length", dict.Stream.Value.Length);
                first = false;
            }
        }

        private static IEnumerable<COperator> Flatten(CSequence seq)
        {
            foreach (var o in seq)
            {
                if (o is COperator op) yield return op;
                else if (o is CSequence inner) foreach (var x in Flatten(inner)) yield return x;
            }
        }

        internal static string Write(COperator op)
        {
            var sb = new StringBuilder();
            foreach (var o in op.Operands) { WriteObj(sb, o); sb.Append(' '); }
            sb.Append(op.Name);
            return sb.ToString();
        }

        private static void WriteObj(StringBuilder sb, CObject o)
        {
            switch (o)
            {
                case CInteger ci: sb.Append(ci.Value.ToString(CultureInfo.InvariantCulture)); break;
                case CReal cr: sb.Append(Fmt(cr.Value)); break;
                case CName cn: sb.Append(cn.Name); break;
                case CString cs:
                    if (cs.CStringType == CStringType.Dictionary) sb.Append(cs.Value);
                    else sb.Append('<').Append(string.Concat(Bytes(cs).Select(b => b.ToString("X2")))).Append('>');
                    break;
                case CArray ca:
                    sb.Append('[');
                    foreach (var x in ca) { WriteObj(sb, x); sb.Append(' '); }
                    sb.Append(']');
                    break;
                case CSequence seq:
                    foreach (var x in seq) { WriteObj(sb, x); sb.Append(' '); }
                    break;
                default: sb.Append(o.ToString()); break;
            }
        }

        internal static string Fmt(double d) => d.ToString("0.####", CultureInfo.InvariantCulture);

        internal static byte[] Bytes(CString s)
        {
            var v = s.Value ?? "";
            if (s.CStringType == CStringType.UnicodeString || s.CStringType == CStringType.UnicodeHexString)
            {
                var b = Encoding.BigEndianUnicode.GetBytes(v);
                return b;
            }
            return v.Select(c => (byte)c).ToArray();
        }

        private static double Num(CObject o)
        {
            switch (o)
            {
                case CInteger i: return i.Value;
                case CReal r: return r.Value;
                default: return 0;
            }
        }

        private static M Mat(CSequence a) => a.Count >= 6
            ? new M { A = Num(a[0]), B = Num(a[1]), C = Num(a[2]), D = Num(a[3]), E = Num(a[4]), F = Num(a[5]) }
            : M.Identity;

        /// <summary>Page text in reading order: a line break where the baseline changes, a space at gaps.</summary>
        public static string PlainText(PageText text, Func<Glyph, bool> filter = null)
        {
            var sb = new StringBuilder();
            Glyph prev = null;
            foreach (var g in text.Runs.SelectMany(r => r.Glyphs))
            {
                if (filter != null && !filter(g)) continue;
                if (prev != null)
                {
                    if (Math.Abs(g.Y - prev.Y) > Math.Max(prev.Height, 1) * 0.5) sb.Append(Environment.NewLine);
                    else if (g.X - (prev.X + prev.Width) > Math.Max(prev.Height, 1) * 0.15 && !sb.ToString().EndsWith(" ") && g.Unicode != " ") sb.Append(' ');
                }
                sb.Append(g.Unicode);
                prev = g;
            }
            return sb.ToString();
        }
    }

    /// <summary>Decoding and widths of one font resource.</summary>
    internal sealed partial class PdfFontInfo
    {
        private bool _twoByte;
        private readonly Dictionary<string, string> _toUnicode = new Dictionary<string, string>();
        private readonly Dictionary<int, double> _widths = new Dictionary<int, double>();
        private double _defaultWidth = 500;
        private readonly Dictionary<int, string> _differences = new Dictionary<int, string>();
        private bool _standardHelvetica;

        public static readonly PdfFontInfo Fallback = new PdfFontInfo { _standardHelvetica = true };

        public static PdfFontInfo Load(PdfPage page, string resName)
        {
            var info = new PdfFontInfo();
            try
            {
                var res = Resources(page);
                var font = res?.Elements.GetDictionary("/Font")?.Elements.GetDictionary(resName);
                if (font == null) { info._standardHelvetica = true; return info; }
                var subtype = font.Elements.GetName("/Subtype");
                if (subtype == "/Type0")
                {
                    info._twoByte = true;
                    info._defaultWidth = 1000;
                    var desc = font.Elements.GetArray("/DescendantFonts");
                    var cid = desc != null && desc.Elements.Count > 0 ? Deref(desc.Elements[0]) as PdfDictionary : null;
                    if (cid != null)
                    {
                        if (cid.Elements.ContainsKey("/DW")) info._defaultWidth = cid.Elements.GetReal("/DW");
                        var w = cid.Elements.GetArray("/W");
                        if (w != null) info.ReadCidWidths(w);
                    }
                }
                else
                {
                    int first = font.Elements.GetInteger("/FirstChar");
                    var widths = font.Elements.GetArray("/Widths");
                    if (widths != null)
                    {
                        for (int i = 0; i < widths.Elements.Count; i++)
                            info._widths[first + i] = NumOf(widths.Elements[i]);
                    }
                    else info._standardHelvetica = true;
                    var enc = Deref(font.Elements["/Encoding"]) as PdfDictionary;
                    var diffs = enc?.Elements.GetArray("/Differences");
                    if (diffs != null)
                    {
                        int code = 0;
                        foreach (var item in diffs.Elements)
                        {
                            var x = Deref(item);
                            if (x is PdfInteger pi) code = pi.Value;
                            else if (x is PdfName pn) info._differences[code++] = pn.Value.TrimStart('/');
                        }
                    }
                }
                var tu = Deref(font.Elements["/ToUnicode"]) as PdfDictionary;
                if (tu?.Stream != null) info.ReadCMap(Encoding.GetEncoding(28591).GetString(tu.Stream.UnfilteredValue));
            }
            catch
            {
                // A font that cannot be read falls back to one-byte WinAnsi decoding.
            }
            return info;
        }

        internal static PdfDictionary Resources(PdfPage page)
        {
            PdfDictionary node = page;
            while (node != null)
            {
                var r = node.Elements.GetDictionary("/Resources");
                if (r != null) return r;
                node = node.Elements.GetDictionary("/Parent");
            }
            return null;
        }

        private static PdfItem Deref(PdfItem i) => i is PdfReference r ? r.Value : i;

        private static double NumOf(PdfItem i)
        {
            i = Deref(i);
            if (i is PdfInteger n) return n.Value;
            if (i is PdfReal r) return r.Value;
            return 0;
        }

        private void ReadCidWidths(PdfArray w)
        {
            var items = w.Elements.Select(Deref).ToList();
            int k = 0;
            while (k < items.Count)
            {
                int c1 = (int)NumOf(items[k]);
                if (k + 1 < items.Count && items[k + 1] is PdfArray arr)
                {
                    for (int j = 0; j < arr.Elements.Count; j++) _widths[c1 + j] = NumOf(arr.Elements[j]);
                    k += 2;
                }
                else if (k + 2 < items.Count)
                {
                    int c2 = (int)NumOf(items[k + 1]);
                    double v = NumOf(items[k + 2]);
                    for (int c = c1; c <= c2 && c - c1 < 65536; c++) _widths[c] = v;
                    k += 3;
                }
                else break;
            }
        }

        private void ReadCMap(string cmap)
        {
            var tokens = Tokenize(cmap);
            for (int i = 0; i < tokens.Count; i++)
            {
                if (tokens[i] == "begincodespacerange" && i + 1 < tokens.Count && tokens[i + 1].StartsWith("<"))
                    _twoByte = Hex(tokens[i + 1]).Length >= 2;
                if (tokens[i] == "beginbfchar")
                {
                    i++;
                    while (i + 1 < tokens.Count && tokens[i] != "endbfchar")
                    {
                        _toUnicode[Key(Hex(tokens[i]))] = Utf16(Hex(tokens[i + 1]));
                        i += 2;
                    }
                }
                else if (tokens[i] == "beginbfrange")
                {
                    i++;
                    while (i + 2 < tokens.Count && tokens[i] != "endbfrange")
                    {
                        var lo = Hex(tokens[i]);
                        var hi = Hex(tokens[i + 1]);
                        long l = ToLong(lo), h = ToLong(hi);
                        if (tokens[i + 2] == "[")
                        {
                            int j = i + 3;
                            long c = l;
                            while (j < tokens.Count && tokens[j] != "]")
                            {
                                _toUnicode[Key(FromLong(c++, lo.Length))] = Utf16(Hex(tokens[j]));
                                j++;
                            }
                            i = j + 1;
                        }
                        else
                        {
                            var dst = Hex(tokens[i + 2]);
                            for (long c = l; c <= h && c - l < 65536; c++)
                            {
                                var d = (byte[])dst.Clone();
                                long add = c - l;
                                for (int b = d.Length - 1; b >= 0 && add > 0; b--)
                                {
                                    long v = d[b] + add;
                                    d[b] = (byte)(v & 0xFF);
                                    add = v >> 8;
                                }
                                _toUnicode[Key(FromLong(c, lo.Length))] = Utf16(d);
                            }
                            i += 3;
                        }
                    }
                }
            }
        }

        private static List<string> Tokenize(string s)
        {
            var list = new List<string>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '%') { while (i < s.Length && s[i] != '\n' && s[i] != '\r') i++; continue; }
                if (c == '<' && i + 1 < s.Length && s[i + 1] == '<') { list.Add("<<"); i += 2; continue; }
                if (c == '>' && i + 1 < s.Length && s[i + 1] == '>') { list.Add(">>"); i += 2; continue; }
                if (c == '<') { int e = s.IndexOf('>', i); if (e < 0) break; list.Add(s.Substring(i, e - i + 1)); i = e + 1; continue; }
                if (c == '[' || c == ']') { list.Add(c.ToString()); i++; continue; }
                int st = i;
                while (i < s.Length && !char.IsWhiteSpace(s[i]) && "<>[]%".IndexOf(s[i]) < 0) i++;
                if (i == st) i++;
                list.Add(s.Substring(st, i - st));
            }
            return list;
        }

        private static byte[] Hex(string token)
        {
            var h = new string(token.Where(Uri.IsHexDigit).ToArray());
            if (h.Length % 2 == 1) h += "0";
            var b = new byte[h.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(h.Substring(i * 2, 2), 16);
            return b;
        }

        private static long ToLong(byte[] b) { long v = 0; foreach (var x in b) v = (v << 8) | x; return v; }

        private static byte[] FromLong(long v, int len)
        {
            var b = new byte[len];
            for (int i = len - 1; i >= 0; i--) { b[i] = (byte)(v & 0xFF); v >>= 8; }
            return b;
        }

        private static string Key(byte[] b) => BitConverter.ToString(b);

        private static string Utf16(byte[] b) => b.Length % 2 == 0 ? Encoding.BigEndianUnicode.GetString(b) : Encoding.GetEncoding(1252).GetString(b);

        public IEnumerable<byte[]> Split(byte[] bytes)
        {
            if (_twoByte)
            {
                for (int i = 0; i + 1 < bytes.Length; i += 2) yield return new[] { bytes[i], bytes[i + 1] };
            }
            else
            {
                foreach (var b in bytes) yield return new[] { b };
            }
        }

        public string ToUnicode(byte[] code)
        {
            if (_toUnicode.TryGetValue(Key(code), out var u)) return u;
            if (_twoByte) return ((char)((code[0] << 8) | code[1])).ToString();
            if (_differences.TryGetValue(code[0], out var glyphName))
            {
                if (glyphName.Length == 1) return glyphName;
                if (glyphName.StartsWith("uni") && glyphName.Length >= 7 && int.TryParse(glyphName.Substring(3, 4), NumberStyles.HexNumber, null, out var cp)) return ((char)cp).ToString();
                if (glyphName == "space") return " ";
            }
            return Encoding.GetEncoding(1252).GetString(code);
        }

        public double Width(byte[] code)
        {
            int c = code.Length == 2 ? (code[0] << 8) | code[1] : code[0];
            if (_widths.TryGetValue(c, out var w)) return w;
            // A simple font with no /Widths gets Helvetica widths here whatever its /BaseFont
            // names, so text in Times or Courier is placed and sized by other advances than that
            // font's own standard metrics, which Aspose.Pdf uses.
            if (_standardHelvetica && code.Length == 1) return HelveticaWidth(code[0]);
            return _defaultWidth;
        }

        // Advance widths of the standard Helvetica font (thousandths of the font size) for the
        // printable ASCII range; other codes use 556.
        private static readonly int[] Helvetica =
        {
            278,278,355,556,556,889,667,191,333,333,389,584,278,333,278,278,
            556,556,556,556,556,556,556,556,556,556,278,278,584,584,584,556,
            1015,667,667,722,722,667,611,778,722,278,500,667,556,833,722,778,
            667,778,722,667,611,722,667,944,667,667,611,278,278,278,469,556,
            333,556,556,500,556,556,278,556,556,222,222,500,222,833,556,556,
            556,556,333,500,278,556,500,722,500,500,500,334,260,334,584
        };

        internal static double HelveticaWidth(int c) => c >= 32 && c <= 126 ? Helvetica[c - 32] : 556;
    }
}
