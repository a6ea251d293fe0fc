/*
 * Defines the macro-property module's configuration, made up of parser settings and a list of
 * property rules, on top of the base module config whose Enabled flag also takes part in
 * comparison. Equality is by content: Enabled, ExpressionParsers and the rules, with the rules
 * compared one by one in order. GetHashCode folds the same three parts, so equal configurations
 * hash alike.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Common;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Config
{
    [DataContract]
    public class Configuration : Common.AutomaticPropertyModuleConfig<MacroPropertyRule>,
       IEquatable<Configuration>
    {
        /// <summary>
        /// Starts as a new ParsersConfig, so a configuration built in code has parser settings
        /// before any are assigned; the setter can still replace it with null.
        /// </summary>
        private ParsersConfig _expressionParserSetting = new ParsersConfig();

        [DataMember(Name = "ExpressionParsers", Order = 10)]
        [JsonConfEditor(
            Label = "Expression parsers",
            HelpText = "Expression parsers that are being used."
        )]
        public ParsersConfig ExpressionParsers
        {
            get
            {
                return this._expressionParserSetting;
            }
            set
            {
                this._expressionParserSetting = value;
            }
        }

        /// <summary>
        /// Property rules.
        /// </summary>
        [DataMember(Order = 11, Name = "Properties")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Properties",
            ChildName = "Property"
        )]
        public override IEnumerable<MacroPropertyRule> Properties
        {
            get
            {
                return this._properties;
            }
            set
            {
                this._properties = value;
            }
        }

        /// <summary>
        /// Starts null, unlike the parser field, so a rule list that is never set stays null rather
        /// than empty.
        /// </summary>
        IEnumerable<MacroPropertyRule> _properties = null;

        public override bool Equals(object obj)
        {
            return Equals(obj as Configuration);
        }

        public bool Equals(Configuration other)
        {
            // The rule lists match when both are the same reference, which covers both being null,
            // or when both are non-null and SequenceEqual finds equal rules in the same order; a
            // null list and an empty list are therefore unequal.
            return other != null &&
                   Enabled == other.Enabled &&
                   (Properties == other.Properties ||
                    (Properties != null && other.Properties != null && Properties.SequenceEqual(other.Properties))) &&
                      EqualityComparer<ParsersConfig>.Default.Equals(ExpressionParsers, other.ExpressionParsers);
        }

        public override int GetHashCode()
        {
            int hashCode = 1622358611;
            hashCode = hashCode * -1521134295 + Enabled.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<ParsersConfig>.Default.GetHashCode(ExpressionParsers);
            // Order-sensitive fold that mirrors SequenceEqual: for rules hashing to a and then b
            // the result is (17*31+a)*31+b. An empty list gives 17 and null gives 0, so null and
            // empty differ here as they do in Equals.
            hashCode = hashCode * -1521134295 + (Properties == null ? 0 : Properties.Aggregate(17, (h, r) => h * 31 + EqualityComparer<MacroPropertyRule>.Default.GetHashCode(r)));
            return hashCode;
        }

        public static bool operator ==(Configuration left, Configuration right)
        {
            // Handles nulls as the default comparer does: both null are equal, a single null is
            // unequal.
            return EqualityComparer<Configuration>.Default.Equals(left, right);
        }

        public static bool operator !=(Configuration left, Configuration right)
        {
            return !(left == right);
        }
    }
}
