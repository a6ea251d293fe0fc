/*
 * Expands a TRANSLATE(text) macro by sending the enclosed text to the VaultTranslator, with the
 * source and target languages fixed when the parser is built. If the translation comes back blank,
 * the original text is returned instead.
 */
using System;
using Fenleno.VaultTranslate;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers.AfterExpansion
{
    public class TranslateParser : AfterExpansionParser
    {
        private readonly VaultTranslator _translator;
        private readonly string _srcLang;
        private readonly string _targetLang;

        protected override string Regex => Parser.OpeningToken + @"TRANSLATE\(.*\)" + Parser.ClosingToken;

        public VaultTranslator Translator => _translator;

        public string SrcLang => _srcLang;

        public string TargetLang => _targetLang;

        /// <summary>
        /// All three dependencies are required; rejecting null here lets ParseExpression use them
        /// without checks.
        /// </summary>
        public TranslateParser(VaultTranslator translator, string srcLang, string targetLang)
        {
            _translator = translator ?? throw new ArgumentNullException(nameof(translator));
            _srcLang = srcLang ?? throw new ArgumentNullException(nameof(srcLang));
            _targetLang = targetLang ?? throw new ArgumentNullException(nameof(targetLang));
        }

        public override string ParseExpression(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                expression = null;
            }

            var trimmedExpr = expression?.Trim();
            if (trimmedExpr == null || (!ContainsExpression(trimmedExpr)))
            {
                throw new ArgumentException("String " + expression + " is not a valid " + nameof(TranslateParser) +
                                            " expression.");
            }

            // After RemoveTokens the text must be exactly TRANSLATE(...) with the name in upper
            // case, since StartsWith here is case-sensitive.
            var expr = RemoveTokens(trimmedExpr);
            if (!expr.StartsWith("TRANSLATE(") || !expr.EndsWith(")"))
            {
                throw new ArgumentException("String " + expression + " is not a valid " + nameof(TranslateParser) +
                                            " expression.");
            }

            // "TRANSLATE(" is 10 characters, so this drops it and the final ')'. For example,
            // "TRANSLATE(Hello)" has length 16 and gives Substring(10, 5) = "Hello".
            expr = expr.Substring(10, expr.Length - 11).Trim();
            // Empty or blank parentheses expand to an empty string without calling the translator.
            if (string.IsNullOrWhiteSpace(expr))
            {
                return string.Empty;
            }

            var translation = Translator.Translate(expr, SrcLang, TargetLang, false);
            // A blank translation falls back to the source text, so non-empty input never expands
            // to nothing.
            return string.IsNullOrWhiteSpace(translation) ? expr : translation;
        }
    }
}
