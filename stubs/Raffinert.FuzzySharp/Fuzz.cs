// Stand-in for Raffinert.FuzzySharp (fuzzy string matching, a fork of FuzzySharp): the Fuzz scorers the
// parts call, handed on to the served FuzzySharp 2.0.2 package which does the scoring.
namespace Raffinert.FuzzySharp
{
    public static partial class Fuzz
    {
        /// <summary>Similarity 0..100 of the two whole strings (Levenshtein based).</summary>
        public static int Ratio(string input1, string input2)
            => global::FuzzySharp.Fuzz.Ratio(input1 ?? string.Empty, input2 ?? string.Empty);

        /// <summary>Similarity 0..100 of the token sets (word order and repeats ignored).</summary>
        public static int TokenSetRatio(string input1, string input2)
            => global::FuzzySharp.Fuzz.TokenSetRatio(input1 ?? string.Empty, input2 ?? string.Empty);
    }
}
