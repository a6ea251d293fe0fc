/*
 * Calculates auto-property values for objects by evaluating a rule's text expression and
 * converting the result to the target property's data type. The module holds a set of parsers
 * built from the configuration and rebuilds them when the enabled flag or the parser settings
 * change. For each rule, Parse runs the before-expansion parsers on the raw text, then expands
 * property placeholders on the object, then runs the after-expansion parsers without the object,
 * and trims the result. ParseAll repeats ParseOnce until a pass changes nothing, and ParseOnce
 * resolves the innermost delimited expression first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.AppTasks;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Extensions;
using Fenleno.ExtensionKit.Module.Modules.PropertyBased;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;
using Fenleno.ExtensionKit.Modules.AutoProperties.Parsers;
using Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion;
using Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.BeforeExpansion;
using Fenleno.VAF.Helpers.Constants;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using NLog;


namespace Fenleno.ExtensionKit.Modules.AutoProperties
{
    public class AutoPropertiesModule : AutomaticPropertyModule<Configuration, AutoPropertyRule, AdvancedModuleSettings>
    {
        public override ushort EventId => 8050;

        public override string Key => "MacroProperties";

        public override string Name => "Extended Auto Properties";

        public override string Description => "Define rules for advanced auto properties calculation.";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Replaced whenever the configuration update calls for it and read by every calculation; a
        /// null value passes null parser lists to Parse, which then skips both parser stages.
        /// </summary>
        private AutoPropertiesParsers Parsers { get; set; }

        public AutoPropertiesModule(IApplicationLicense license, Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : base(license, 
            config, env, vaultApplicationClassName, permanentVault, taskManager)
        {
            Parsers = new AutoPropertiesParsers(permanentVault, config);
        }

        public override void OnConfigUpdate(Vault vault, Configuration oldConfig, Configuration newConfig, EnvironmentsConfiguration env)
        {
            using (NLog.ScopeContext.PushProperty("ModuleKey", Key))
            using (NLog.ScopeContext.PushProperty("ModuleName", Name))
            {
                // The base update runs first; if rebuilding the parsers then fails, the error is
                // only logged and the previous Parsers instance stays in use.
                base.OnConfigUpdate(vault, oldConfig, newConfig, env);
                try
                {
                    // Rebuilds when the enabled flag toggles or the parser settings differ; with a
                    // null old configuration the comparison yields null, which is not true, so a
                    // rebuild happens.
                    if (oldConfig?.Enabled != newConfig?.Enabled || 
                        oldConfig?.ExpressionParsers?.Equals(newConfig.ExpressionParsers) != true)
                    {
                        Parsers = new AutoPropertiesParsers(vault, newConfig);
                    }
                }
                catch (System.Exception e)
                {
                    Logger.Warn(e, "Error initializing automatic properties parsers.");
                }
            }
        }

        protected override TypedValue CalculateAutoProperty(ObjVerEx obj, AutoPropertyRule rule)
        {
            var propValue = new TypedValue();
            // The scope properties are pushed before the null checks, so they use null-conditional
            // access on the rule.
            using (NLog.ScopeContext.PushProperty("Rules", new string[] { rule?.Name }))
            using (NLog.ScopeContext.PushProperty("BusinessCritical", rule?.BusinessCritical))
            {
                if (rule == null)
                    throw new System.ArgumentNullException(nameof(rule));
                if (obj == null)
                    throw new System.ArgumentNullException(nameof(obj));

                // Complex placeholder expansion is the default when the rule has no advanced
                // settings.
                var value = obj.Parse(rule, rule.Value, rule.AdvancedModuleSettings?.ExpressionType ?? PropertyReferencingType.Complex,
                        Parsers?.BeforeExpansionParsers,
                        Parsers?.AfterExpansionParsers);
                // The property definition supplies the data type and value list that the parsed
                // string must be converted into; an unknown property fails the calculation with an
                // exception.
                var propDef = obj.Vault?.PropertyDefOperations?.GetPropertyDef((int)rule.Property);
                if (propDef == null)
                    throw new Exception($"Unrecognized property: {rule.Property}.");

                // Converts the fully parsed string into a TypedValue that matches the property's
                // data type and value list.
                propValue = value.ConvertTo(propDef.DataType,
                    obj.Vault, true, propDef.ValueList, -1, false, 60, -1,
                    -1, "; ", null, false);
                Logger.Trace("Parsed expression {PropExpression} for property {PropID} on object {Obj}, version {ObjVer}.", rule.Value, propDef.ID, 
                    obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }
            
            return propValue;
        }

        public override IEnumerable<PropertyBasedRule> GetRulesForPeriodicRecalculation()
        {
            // Only rules flagged for daily recalculation whose value contains a date-format
            // expression qualify; a missing configuration or rule list yields an empty list.
            var parser = new DateFormatParser();
            return (this.Config?.Rules?.Where(r => r != null && 
                r.RecalculateDaily && 
                parser.ContainsExpression(r.Value)).ToList()) 
                ?? new System.Collections.Generic.List<AutoPropertyRule>();
        }
    }

    /// <summary>
    /// Extension methods for parsing.
    /// </summary>
    public static class ParsingExtensions
    {
        /// <summary>
        /// Expands macros recursively and expands placeholder text of remaining values.
        /// </summary>
        public static string Parse(this ObjVerEx obj, AutoPropertyRule rule, string input, PropertyReferencingType expressionType,
            IEnumerable<IBeforeExpansionParser> beforeExpansionParsers,
            IEnumerable<IAfterExpansionParser> afterExpansionParsers)
        {
            var vault = obj?.Vault;
            // The thread culture is switched before any parser or expansion runs.
            Culture.SetThreadCultureToUserCulture();
            // With no before-expansion parsers the raw input goes straight to placeholder
            // expansion.
            var outputString = beforeExpansionParsers is null ? input : ParseAll(obj, rule, input, beforeExpansionParsers, vault);
            var output = outputString;

            // Without an object there is nothing to expand against, and any expression type other
            // than Complex or Simple also leaves the text unchanged.
            if (obj != null)
            {
                switch (expressionType)
                {
                    case PropertyReferencingType.Complex:
                        output = obj.ExpandPlaceholderText(outputString, true, false);
                        break;
                    case PropertyReferencingType.Simple:
                        output = obj.ExpandPropertyConcatenation(outputString, null, null);
                        break;
                }
            }
            

            if (afterExpansionParsers is null)
            {
                return output?.Trim();
            }

            // After-expansion parsers receive no object, only the rule and the vault, since
            // placeholders are already expanded.
            var outputAfter = ParseAll(null, rule, output, afterExpansionParsers, vault);

            return outputAfter?.Trim();
        }


        /// <summary>
        /// Finds and replaces every <paramref name="parsers"/> expression contained recursivelly in <paramref name="input"/>.
        /// The first parser to find an expression is used.
        /// The first expressions are the deepest.
        /// </summary>
        private static string ParseAll(ObjVerEx obj, AutoPropertyRule rule, string input, IEnumerable<IParser> parsers, Vault vault)
        {
            // Line breaks are flattened to spaces only when the rule asks for it, before any
            // parsing.
            if (rule?.ReplaceNewLines == true && input.Contains(Environment.NewLine))
            {
                input = input.Replace(Environment.NewLine, " ");
            }

            var outputString = input;

            // The parser list is materialized once so repeated passes do not enumerate the source
            // again.
            var p = parsers is null ? null : parsers.ToList();
            // Each pass replaces at most one expression; for example, text holding two separate
            // expressions takes two changing passes and a third unchanged pass that ends the loop.
            do
            {
                input = outputString;
                outputString = ParseOnce(obj, rule, input, p, vault);
            } while (outputString != input);

            return outputString;
        }

        /// <summary>
        /// Finds and replaces at most one <paramref name="parsers"/> expression contained in <paramref name="input"/>.
        /// The first parser to find an expression is used.
        /// The first expressions are the deepest.
        /// </summary>
        private static string ParseOnce(ObjVerEx obj, AutoPropertyRule rule, string input, IEnumerable<IParser> parsers, Vault vault)
        {
            if (input is null)
                return input;

            // Returns early when the text holds no opening token, which ends recursion on plain
            // text.
            var index = input.IndexOf(Parser.OpeningToken);
            if (index < 0)
                return input;

            var outputString = input;
            // opening is the index just past the first opening token and closing is the index of
            // the last character before the first closing token, so the inner text spans both
            // inclusively; with a one-character opening token at index 0 and the first closing
            // token at index 5, the inner text covers indices 1 to 4.
            var opening = outputString.IndexOf(Parser.OpeningToken) + Parser.OpeningToken.Length;
            var closing = outputString.IndexOf(Parser.ClosingToken) - 1;

            // This also throws when no closing token exists (closing becomes -2) and when the
            // inner text is shorter than two characters.
            if (closing <= opening)
                throw new System.Exception($"Closing token appears before opening token in input string {outputString}.");

            var innerExpression = outputString.Substring(opening, closing - opening + 1);

            // resolve inner macros first
            var p = parsers is null ? null : parsers.ToList();
            // A nested opening token means the first closing token belongs to an inner expression,
            // so the text after the outer opening token is parsed first to reach the deepest
            // expression.
            if (innerExpression.Contains(Parser.OpeningToken))
            {
                var subInput = outputString.Substring(opening);
                var outputSubinput = ParseOnce(obj, rule, subInput, p, vault);
                outputString = outputString.Replace(subInput, outputSubinput);

                // When the nested pass changed something, parsing restarts on the whole string;
                // otherwise the unchanged text is returned.
                return outputString == input ? outputString : ParseOnce(obj, rule, outputString, p, vault);
            }

            // find expression
            var parsedExpression = Parser.OpeningToken + innerExpression + Parser.ClosingToken;

            var outputParsedExpression = ParseExpression(obj, rule, parsedExpression, p, vault);
            // An expression that no parser changes is kept, and parsing continues with the text
            // that follows it.
            if (outputParsedExpression == parsedExpression)
            {
                // end is the index just past the closing token; the unparsed expression is kept
                // verbatim and only the remaining text is parsed further.
                var end = closing + 1 + Parser.ClosingToken.Length;
                return outputString.Substring(0, end) + ParseOnce(obj, rule, outputString.Substring(end), p, vault);
            }
            // String.Replace substitutes every occurrence of the same expression text, not just
            // the first.
            return outputString.Replace(parsedExpression, outputParsedExpression);
        }

        /// <summary>
        /// Parse a input string that is known to be an expression, i.e. starts with the <see cref="Parser.OpeningToken"/> followed by any value
        /// that is then closed with the <see cref="Parser.ClosingToken"/>.
        /// </summary>
        private static string ParseExpression(ObjVerEx obj, AutoPropertyRule rule, string expression, IEnumerable<IParser> parsers, Vault vault)
        {
            var p = parsers is null ? null : parsers.ToList();
            // With no parsers the expression comes back unchanged, which ParseOnce treats as an
            // expression to keep and skip.
            if (p == null || p.Any() != true)
            {
                return expression;
            }

            if (expression is null || expression.StartsWith(Parser.OpeningToken) != true || expression.EndsWith(Parser.ClosingToken) != true)
            {
                throw new ArgumentException($@"String {expression} is not a valid parser expression.");
            }
            var output = expression;
            // The first parser that recognizes the expression handles it, and later parsers are
            // not consulted.
            foreach (var parser in p)
            {
                if (parser.ContainsExpression(expression) == false)
                    continue;

                // A parser type that is neither kind yields null, and String.Replace in ParseOnce
                // then removes the expression text from the string.
                output = parser switch
                {
                    IBeforeExpansionParser beforeParser => beforeParser.ParseExpression(expression, obj),
                    IAfterExpansionParser afterParser => afterParser.ParseExpression(rule, expression, vault),
                    _ => null
                };

                break;
            }
            return output;
        }
    }

}
