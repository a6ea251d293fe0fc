// Stand-in for Aspose.Words.Replacing (FindReplaceOptions, IReplacingCallback, ReplacingArgs, ReplaceAction):
// find/replace over the runs of each paragraph of the in-memory model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Aspose.Words.Replacing
{
    public enum ReplaceAction { Replace, Skip, Stop }
    public enum FindReplaceDirection { Forward, Backward }

    public interface IReplacingCallback
    {
        ReplaceAction Replacing(ReplacingArgs args);
    }

    public partial class FindReplaceOptions
    {
        public FindReplaceOptions() { }
        public FindReplaceOptions(IReplacingCallback replacingCallback) { ReplacingCallback = replacingCallback; }
        public FindReplaceOptions(FindReplaceDirection direction) { Direction = direction; }
        public FindReplaceDirection Direction { get; set; }
        public bool MatchCase { get; set; }
        public bool FindWholeWordsOnly { get; set; }
        public IReplacingCallback ReplacingCallback { get; set; }
        public bool UseSubstitutions { get; set; }
        /// <summary>
        /// The Replacer in this stub never reads ApplyFont, so replaced text keeps the formatting
        /// of the run it lands in. Aspose.Words formats the new text with this font.
        /// </summary>
        public Font ApplyFont { get; } = new Font(null);
    }

    public partial class ReplacingArgs
    {
        internal ReplacingArgs(Match match, Node matchNode, int matchOffset, string replacement)
        { Match = match; MatchNode = matchNode; MatchOffset = matchOffset; Replacement = replacement; }
        public Match Match { get; }
        public Node MatchNode { get; }
        public int MatchOffset { get; }
        public string Replacement { get; set; }
        /// <summary>
        /// GroupIndex and GroupName are stored but never read, so the whole match is always
        /// replaced. Aspose.Words replaces only the numbered or named group when one is set.
        /// </summary>
        public int GroupIndex { get; set; }
        public string GroupName { get; set; }
    }

    internal static partial class Replacer
    {
        /// <summary>Replaces within each paragraph under root; a match may span runs. Returns the number replaced.</summary>
        public static int Run(Node root, string pattern, Regex regex, string replacement, FindReplaceOptions options)
        {
            if (regex == null)
            {
                if (string.IsNullOrEmpty(pattern)) throw new ArgumentException("The pattern is empty.");
                // The pattern is escaped as literal text, so meta-characters such as &p or &b
                // match themselves here. Aspose.Words reads them as paragraph and other breaks.
                var p = Regex.Escape(pattern);
                if (options.FindWholeWordsOnly) p = @"(?<![\p{L}\p{N}_])" + p + @"(?![\p{L}\p{N}_])";
                regex = new Regex(p, options.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            }
            var paragraphs = root is Paragraph rp ? new List<Paragraph> { rp }
                : root is CompositeNode c ? c.GetChildNodes(NodeType.Paragraph, true).Cast<Paragraph>().ToList() : new List<Paragraph>();
            if (options.Direction == FindReplaceDirection.Backward) paragraphs.Reverse();
            int count = 0;
            foreach (var para in paragraphs)
            {
                var runs = para.Children.OfType<Run>().ToList();
                if (runs.Count == 0) continue;
                // Only adjacent runs are joined; other inline nodes split the text.
                var text = string.Concat(runs.Select(r => r.Text));
                var matches = regex.Matches(text).Cast<Match>().Where(m => m.Length > 0).ToList();
                // Matches are applied from last to first so earlier offsets stay valid.
                var order = matches.AsEnumerable().Reverse().ToList();
                if (options.Direction == FindReplaceDirection.Forward && options.ReplacingCallback != null)
                {
                    // The callback sees matches in document order; positions are recomputed after each.
                    order = matches;
                }
                int shift = 0;
                foreach (var m in order)
                {
                    int start = m.Index + (options.Direction == FindReplaceDirection.Forward && options.ReplacingCallback != null ? shift : 0);
                    runs = para.Children.OfType<Run>().ToList();
                    var (run, offset) = Locate(runs, start);
                    if (run == null) continue;
                    var repl = options.UseSubstitutions ? m.Result(replacement ?? string.Empty) : (replacement ?? string.Empty);
                    var action = ReplaceAction.Replace;
                    if (options.ReplacingCallback != null)
                    {
                        var args = new ReplacingArgs(m, run, offset, repl);
                        action = options.ReplacingCallback.Replacing(args);
                        repl = args.Replacement ?? string.Empty;
                        if (action == ReplaceAction.Stop) return count;
                        if (action == ReplaceAction.Skip) continue;
                        runs = para.Children.OfType<Run>().ToList();
                        (run, offset) = Locate(runs, start);
                        if (run == null) continue;
                    }
                    ReplaceAt(runs, start, m.Length, repl);
                    shift += repl.Length - m.Length;
                    count++;
                }
            }
            return count;
        }

        private static (Run, int) Locate(List<Run> runs, int pos)
        {
            int acc = 0;
            foreach (var r in runs)
            {
                var len = r.Text?.Length ?? 0;
                if (pos < acc + len) return (r, pos - acc);
                acc += len;
            }
            return (null, 0);
        }

        /// <summary>The replacement goes into the run where the match starts; the rest of the match is cut from the following runs.</summary>
        private static void ReplaceAt(List<Run> runs, int start, int length, string replacement)
        {
            int acc = 0; bool placed = false; int remaining = length;
            foreach (var r in runs)
            {
                var t = r.Text ?? string.Empty; int len = t.Length;
                if (!placed && start < acc + len)
                {
                    int off = start - acc;
                    int take = Math.Min(remaining, len - off);
                    r.Text = t.Substring(0, off) + replacement + t.Substring(off + take);
                    remaining -= take; placed = true;
                }
                else if (placed && remaining > 0)
                {
                    int take = Math.Min(remaining, len);
                    r.Text = t.Substring(take);
                    remaining -= take;
                }
                acc += len;
                if (placed && remaining <= 0) break;
            }
        }
    }
}
