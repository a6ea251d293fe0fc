/*
 * Builds two lists of expression parsers from the module configuration: parsers that run before
 * expansion and parsers that run after it. The constructor fills both lists once, through helpers
 * called in a fixed order, and parsers keep that order in the lists. Each parser is added only
 * when the module-wide Enabled flag is set and the parser's own settings object exists with
 * Enabled true. GetAll merges both lists into one new list for callers that need every parser.
 */
using System.Collections.Generic;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;
using Fenleno.ExtensionKit.Modules.AutoProperties.Parsers;
using Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion;
using Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.BeforeExpansion;
using Fenleno.VaultTranslate.Framework;

namespace Fenleno.ExtensionKit.Modules.AutoProperties
{
    public class AutoPropertiesParsers
    {
        #region Constructors
        public AutoPropertiesParsers(Vault vault, Configuration configuration)
        {
            // With a null vault, configuration or parser settings both lists stay empty rather
            // than throwing, so GetAll then returns an empty list.
            if (vault is null || configuration?.ExpressionParsers is null) return;
            var config = configuration.ExpressionParsers;
            // The date parsers are added first, so they lead the after-expansion list, ahead of
            // Math, TernaryOperator and the parsers added by the later helpers.
            AddDateParsers(vault, configuration, config);

            #region AdvancedModeEnabled
            // When the module is disabled, this block is skipped and each helper below also
            // returns early, so both lists stay empty.
            if (configuration.Enabled)
            {
                // A missing settings object is treated like a disabled one, and the parser is left
                // out.
                if (config.FileMetadataParser != null)
                {
                    if (config.FileMetadataParser.Enabled)
                    {
                        // Only these four lookup and metadata parsers go into the before-expansion
                        // list.
                        BeforeExpansionParsers.Add(new FileMetadataParser());
                    }
                }

                if (config.FilterLookups != null)
                {
                    if (config.FilterLookups.Enabled)
                    {
                        BeforeExpansionParsers.Add(new FilterLookupsParser());
                    }
                }

                if (config.FormatLookups != null)
                {
                    if (config.FormatLookups.Enabled)
                    {
                        BeforeExpansionParsers.Add(new FormatLookupsParser());
                    }
                }

                if (config.IndexLookups != null)
                {
                    if (config.IndexLookups.Enabled)
                    {
                        BeforeExpansionParsers.Add(new IndexLookupsParser());
                    }
                }

                if (config.Math != null)
                {
                    if (config.Math.Enabled)
                    {
                        AfterExpansionParsers.Add(new MathParser());
                    }
                }

                if (configuration.Enabled)
                {
                    if (config.TernaryOperator != null)
                    {
                        if (config.TernaryOperator.Enabled)
                        {
                            AfterExpansionParsers.Add(new TernaryOperatorParser());
                        }
                    }
                }
            }
            #endregion

            // These helpers run after the block above, so the after-expansion list continues with
            // text transform, then regex, then user, then translation.
            AddTextTransformAndRegexParsers(configuration, config);
            AddUserParsers(configuration, config);
            AddTranslateParser(vault, configuration, config);
        }

        private void AddTranslateParser(Vault vault, Configuration configuration, ParsersConfig config)
        {
            // Translation is added only if all three conditions hold; if any one fails, it is left
            // out without a log entry.
            if (!configuration.Enabled || config.Translate == null || !config.Translate.Enabled)
            {
                return;
            }

            // Bad service or storage settings leave the translation parser out; the others still run.
            try
            {
                // Creating the translator and resolving the primary vault language both happen
                // inside the try, so an exception from either one is caught below.
                AfterExpansionParsers.Add(new TranslateParser(
                    VaultTranslateFramework.CreateVautTranslator(new VaultTranslateConfiguration { Service = config.Translate.Service, Storage = config.Translate.Storage }),
                    config.Translate.PrimaryVaultLanguage(vault),
                    config.Translate.VaultLanguage));
            }
            catch (System.Exception e)
            {
                // Only a warning is logged and the exception is not rethrown, so construction
                // finishes with the other parsers in place.
                NLog.LogManager.GetCurrentClassLogger().Warn(e, "Translation expression parser has not been initialized and is disabled.");
            }
        }
        #region Parser Helpers

        private void AddUserParsers(Configuration configuration, ParsersConfig config)
        {
            if (!configuration.Enabled)
            {
                return;
            }

            if (config.User != null && config.User.Enabled)
            {
                AfterExpansionParsers.Add(new UserParser());
            }
        }

        private void AddTextTransformAndRegexParsers(Configuration configuration, ParsersConfig config)
        {
            if (!configuration.Enabled)
            {
                return;
            }

            if (config.TextTransform != null && config.TextTransform.Enabled)
            {
                AfterExpansionParsers.Add(new TextTransformParser());
            }

            if (!configuration.Enabled)
            {
                return;
            }

            if (config.Regex != null && config.Regex.Enabled)
            {
                AfterExpansionParsers.Add(new RegexParser());
            }
        }

        /// <summary>
        /// For example, with Enabled true and only DatePart and DateParser enabled, this method
        /// adds DatePartParser and then DateParser, in that order.
        /// </summary>
        private void AddDateParsers(Vault vault, Configuration configuration, ParsersConfig config)
        {
            if (!configuration.Enabled)
            {
                return;
            }

            if (config.DatePart != null && config.DatePart.Enabled)
            {
                AfterExpansionParsers.Add(new DatePartParser());
            }

            if (configuration.Enabled)
            {
                if (config.DateFormatParser != null)
                {
                    if (config.DateFormatParser.Enabled)
                    {
                        AfterExpansionParsers.Add(new DateFormatParser());
                    }
                }

                if (config.DateDiff != null)
                {
                    if (config.DateDiff.Enabled)
                    {
                        // DateDiffParser and DateAddParser are the only date parsers constructed
                        // with the vault.
                        AfterExpansionParsers.Add(new DateDiffParser(vault));
                    }
                }

                if (config.DateAdd != null)
                {
                    if (config.DateAdd.Enabled)
                    {
                        AfterExpansionParsers.Add(new DateAddParser(vault));
                    }
                }
            }

            if (!configuration.Enabled)
            {
                return;
            }

            if (config.DateParser != null && config.DateParser.Enabled)
            {
                AfterExpansionParsers.Add(new DateParser());
            }
        }
        #endregion Parser Helpers
        #endregion Constructors

        #region Fields
        /// <summary>
        /// readonly stops the field from being replaced, but callers can still add or remove
        /// parsers through the exposed collection after construction.
        /// </summary>
        public readonly ICollection<IAfterExpansionParser> AfterExpansionParsers = new List<IAfterExpansionParser>();
        public readonly ICollection<IBeforeExpansionParser> BeforeExpansionParsers = new List<IBeforeExpansionParser>();
        #endregion Fields

        #region Methods
        /// <summary>Adds all existing parsers to a single list and returns it.</summary>
        /// <returns>List with all parsers.</returns>
        public ICollection<IParser> GetAll()
        {
            // A new list is built on each call, so changing the result does not change either
            // field.
            var allParsers = new List<IParser>();
            // After-expansion parsers come first in the result. For example, with DatePart, Math
            // and FilterLookups enabled, GetAll returns DatePartParser, MathParser,
            // FilterLookupsParser.
            allParsers.AddRange(AfterExpansionParsers);
            allParsers.AddRange(BeforeExpansionParsers);
            return allParsers;
        }
        #endregion Methods
    }
}
