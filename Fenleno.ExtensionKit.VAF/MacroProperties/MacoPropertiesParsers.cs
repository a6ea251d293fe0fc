/*
 * Builds, from the macro properties configuration, the expression parsers used when a macro value
 * is expanded. There are two sets: parsers that run on the template before its placeholders are
 * expanded, and parsers that run on the expanded text. A parser is added only when the module and
 * that parser's own settings are enabled. The translation parser also needs a translator to be
 * created, and it is left out if creating it throws. GetAll merges both sets for callers that only
 * need to look for a parser type.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using Serilog;
using System.Collections.Generic;
using System.Dynamic;
using Fenleno.ExtensionKit.VAF.MacroProperties.Parsers;
using Fenleno.ExtensionKit.VAF.MacroProperties.Parsers.AfterExpansion;
using Fenleno.ExtensionKit.VAF.MacroProperties.Parsers.BeforeExpansion;
using Fenleno.VaultTranslate.Framework;

namespace Fenleno.ExtensionKit.VAF.MacroProperties
{
    public class MacoPropertiesParsers
    {
        /// <summary>
        /// Only the constructor fills these lists. The field references are fixed, but the lists
        /// themselves stay open to changes by callers.
        /// </summary>
        public readonly ICollection<IAfterExpansionParser> AfterExpansionParsers = new List<IAfterExpansionParser>();
        public readonly ICollection<IBeforeExpansionParser> BeforeExpansionParsers = new List<IBeforeExpansionParser>();

        public MacoPropertiesParsers(Vault vault, VAF.Config.MacroProperties.Configuration configuration)
        {
            // With a null vault or configuration the object is still created, with both lists
            // empty.
            if (vault == null || configuration == null)
                return;

            // ExpressionParsers is read only when the module is enabled and the settings are
            // present.
            var exprConfig = configuration.ExpressionParsers;
            if (configuration.Enabled && exprConfig != null)
            {
                if (exprConfig.DatePart != null && exprConfig.DatePart.Enabled)
                    AfterExpansionParsers.Add(new DatePartParser());

                if (exprConfig.DateFormatParser != null && exprConfig.DateFormatParser.Enabled)
                    AfterExpansionParsers.Add(new DateFormatParser());

                if (exprConfig.DateDiff != null && exprConfig.DateDiff.Enabled)
                    AfterExpansionParsers.Add(new DateDiffParser());

                if (exprConfig.DateAdd != null && exprConfig.DateAdd.Enabled)
                    AfterExpansionParsers.Add(new DateAddParser());

                // The two lookup parsers are the only ones that go into BeforeExpansionParsers;
                // every other parser is added to AfterExpansionParsers.
                if (exprConfig.FilterLookups != null && exprConfig.FilterLookups.Enabled)
                    BeforeExpansionParsers.Add(new FilterLookupsParser());

                if (exprConfig.FormatLookups != null && exprConfig.FormatLookups.Enabled)
                    BeforeExpansionParsers.Add(new FormatLookupsParser());

                if (exprConfig.Math != null && exprConfig.Math.Enabled)
                    AfterExpansionParsers.Add(new MathParser());

                if (exprConfig.TernaryOperator != null && exprConfig.TernaryOperator.Enabled)
                    AfterExpansionParsers.Add(new TernaryOperatorParser());

                if (exprConfig.TextTransform != null && exprConfig.TextTransform.Enabled)
                    AfterExpansionParsers.Add(new TextTransformParser());

                if (exprConfig.Regex != null && exprConfig.Regex.Enabled)
                    AfterExpansionParsers.Add(new RegexParser());
                // Building the translation parser creates a translator from the configured service
                // and storage and reads the vault's primary language, and any of these may throw.
                // The catch lets the constructor finish with the parsers already added, but no
                // TranslateParser is registered.
                if (configuration.Enabled && exprConfig.Translate != null && exprConfig.Translate.Enabled)
                    try
                    {
                        var translateParser = new TranslateParser(
                            VaultTranslateFramework.CreateVautTranslator(
                                new VaultTranslateConfiguration
                                {
                                    Service = exprConfig.Translate.Service,
                                    Storage = exprConfig.Translate.Storage
                                }),
                            exprConfig.Translate.PrimaryVaultLanguage(vault),
                            exprConfig.Translate.VaultLanguage);

                        AfterExpansionParsers.Add(translateParser);
                    }
                    catch (System.Exception exc)
                    {
                        // This is logged only at Verbose level. MacroPropertiesModule.Validate is
                        // what reports the missing parser as an error.
                        Log.Verbose(exc, "Translation expression parser has not been initialized properly and will be disabled.");
                    }
            }
        }

        /// <summary>
        /// Each call returns a new list, with the after-expansion parsers first and the
        /// before-expansion ones after them. Changing the returned list does not change the two
        /// fields.
        /// </summary>
        public ICollection<IParser> GetAll()
        {
            var allParsers = new List<IParser>();
            allParsers.AddRange(AfterExpansionParsers);
            allParsers.AddRange(BeforeExpansionParsers);

            return allParsers;
        }
    }
}
