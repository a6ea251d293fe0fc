/*
 * Translates text after placeholders have been expanded, so unlike the lookup parsers it receives
 * only the expression string. It strips the tokens and the TRANSLATE( ) wrapper, sends the inner
 * text from the source language to the target language through the injected translator, and falls
 * back to the untranslated text when the translator returns nothing.
 */
using System;
using System.Text.RegularExpressions;
using Fenleno.VaultTranslate;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Parsers
{
    public class TranslateParser : AfterExpansionParser
    {
        private readonly VaultTranslator _translator;
        private readonly string _srcLang;
        private readonly string _targetLang;

        protected override string Regex => OpeningToken + @"TRANSLATE\(.*\)" + ClosingToken;

        public VaultTranslator Translator => _translator;

        public string SrcLang => _srcLang;

        public string TargetLang => _targetLang;

        /// <summary>
        /// All three arguments are required; a null one throws ArgumentNullException at
        /// construction.
        /// </summary>
        public TranslateParser(VaultTranslator translator, string srcLang, string targetLang)
        {
            _translator = translator ?? throw new ArgumentNullException(nameof(translator));
            _srcLang = srcLang ?? throw new ArgumentNullException(nameof(srcLang));
            _targetLang = targetLang ?? throw new ArgumentNullException(nameof(targetLang));
        }

        public override string ParseExpression(string expression)
        {
            string ExpansionParser = expression?.Trim();
            if (ExpansionParser == null || !ContainsExpression(ExpansionParser))
            {
                throw new ArgumentException($"String {expression} is not a valid TranslateParser experssion.");
            }

            ExpansionParser = RemoveTokens(ExpansionParser);
            
            if (!ExpansionParser.StartsWith("TRANSLATE(") || !ExpansionParser.EndsWith(")"))
            {
                throw new ArgumentException($"String {expression} is not a valid TranslateParser experssion.");
            }

            // Remove TRANSLATE and bracket chars
            ExpansionParser = ExpansionParser.Substring(10, ExpansionParser.Length - 11).Trim();

            if (string.IsNullOrWhiteSpace(ExpansionParser))
                return string.Empty;

            string propValue = Translator.Translate(ExpansionParser, SrcLang, TargetLang, false);

            return string.IsNullOrWhiteSpace(propValue) ? ExpansionParser : propValue;
        }
    }
}
