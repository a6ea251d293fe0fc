namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion
{
    using System;

    using Fenleno.ExtensionKit.Modules.AutoProperties.Config;
    using Fenleno.VaultTranslate;

    /// <summary>
    /// Translation parser to parse TRANSLATE(string) function in opening/closing tokens.
    /// </summary>
    public class TranslateParser : AfterExpansionParser
    {
        /// <summary>
        /// The translator.
        /// </summary>
        private readonly VaultTranslator translator;

        /// <summary>
        /// Source language.
        /// </summary>
        private readonly string srcLang;

        /// <summary>
        /// Target language.
        /// </summary>
        private readonly string targetLang;

        /// <summary>
        /// Gets regex pattern.
        /// </summary>
        protected override string Regex
        {
            get
            {
                // The pattern is greedy, so ".*" runs to the last ")" before the closing token and
                // nested parentheses stay inside the argument.
                return Parser.OpeningToken + @"TRANSLATE\(.*\)" + Parser.ClosingToken;
            }
        }

        /// <summary>
        /// Gets the translator.
        /// </summary>
        public VaultTranslator Translator
        {
            get
            {
                return this.translator;
            }
        }

        /// <summary>
        /// Gets source language.
        /// </summary>
        public string SrcLang
        {
            get
            {
                return this.srcLang;
            }
        }

        /// <summary>
        /// Gets target language.
        /// </summary>
        public string TargetLang
        {
            get
            {
                return this.targetLang;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslateParser"/> class.
        /// </summary>
        /// <param name="translator">
        /// The translator.
        /// </param>
        /// <param name="srcLang">
        /// Source language.
        /// </param>
        /// <param name="targetLang">
        /// Target language.
        /// </param>
        public TranslateParser(VaultTranslator translator, string srcLang, string targetLang)
        {
            // All three arguments are required, so a parser can never be built without a
            // translator or a language pair.
            this.translator = translator ?? throw new ArgumentNullException(nameof(translator));
            this.srcLang = srcLang ?? throw new ArgumentNullException(nameof(srcLang));
            this.targetLang = targetLang ?? throw new ArgumentNullException(nameof(targetLang));
        }

        /// <summary>
        /// Parse TRANSLATE(str) opening/closing token function, and call translator service to translate string.
        /// </summary>
        /// <param name="rule">
        /// The rule.
        /// </param>
        /// <param name="expression">
        /// The expression to parse.
        /// </param>
        /// <returns>
        /// The Translated string within TRANSLATE function, or in case of empty translation, returns 
        /// the original string within TRANSLATE function.
        /// </returns>
        public override string ParseExpression(AutoPropertyRule rule, string expression, MFilesAPI.Vault vault = null)
        {
            // Surrounding whitespace is trimmed before matching, so padded expressions are still
            // accepted.
            string e = expression != null ? expression.Trim() : null;
            if (e == null || this.ContainsExpression(e) == false)
            {
                throw new ArgumentException($"String {expression} is not a valid TranslateParser expression.");
            }

            // After the tokens are removed, the remaining text must be exactly TRANSLATE(...) with
            // nothing before or after.
            e = RemoveTokens(e);
            if (e.StartsWith("TRANSLATE(") == false || e.EndsWith(")") == false)
            {
                throw new ArgumentException($"String {expression} is not a valid TranslateParser expression.");
            }

            // Strips the 10-character "TRANSLATE(" prefix and the trailing ")": for
            // "TRANSLATE(Hello)", length 16, this takes Substring(10, 5), which is "Hello".
            e = e.Substring(10, e.Length - 11).Trim();
            // An empty or blank argument returns an empty string without calling the translator.
            if (string.IsNullOrWhiteSpace(e))
            {
                return string.Empty;
            }

            // The fourth argument is passed as false on every call.
            string s = Translator.Translate(e, SrcLang, TargetLang, false);

            // A blank translation result falls back to the untranslated argument, so the property
            // value is never emptied by a failed translation.
            if (string.IsNullOrWhiteSpace(s) == false)
            {
                return s;
            }

            return e;
        }
    }
}
