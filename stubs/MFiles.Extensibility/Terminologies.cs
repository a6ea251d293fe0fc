// Stand-in for MFiles.Extensibility (M-Files Intelligence Service SDK, not served here): terminologies -
// the terms a provider can produce, kept in a thesaurus.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MFiles.Extensibility.Terminologies
{
    public interface ITerminology
    {
        string Name { get; }
        IEnumerable<string> Terms { get; }
    }
}

namespace MFiles.Extensibility.Framework.Terminologies
{
    using MFiles.Extensibility.Terminologies;

    /// <summary>A term of the thesaurus; root terms added "as types" are term types.</summary>
    public partial class Term
    {
        public Term(string name, bool isType) { Name = name; IsType = isType; }
        public string Name { get; }
        public bool IsType { get; }
        public List<Term> Children { get; } = new List<Term>();
    }

    public partial class Thesaurus
    {
        private readonly List<Term> _roots = new List<Term>();
        public IReadOnlyList<Term> RootTerms => _roots;

        /// <summary>Adds each distinct, non-blank name as a root term type (names already present are skipped).</summary>
        public void AddRootTermsAsTypes(params string[] names)
        {
            foreach (var name in names ?? Array.Empty<string>())
                if (!string.IsNullOrWhiteSpace(name) && !_roots.Any(t => t.Name == name))
                    _roots.Add(new Term(name, true));
        }
    }

    /// <summary>A terminology built in memory.</summary>
    public partial class TerminologyRaw : ITerminology
    {
        public TerminologyRaw(string name) { Name = name ?? ""; }
        public string Name { get; }
        public Thesaurus Thesaurus { get; } = new Thesaurus();
        public IEnumerable<string> Terms => Thesaurus.RootTerms.Select(t => t.Name);
    }
}
