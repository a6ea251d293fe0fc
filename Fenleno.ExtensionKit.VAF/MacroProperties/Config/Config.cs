/*
 * Holds the settings for the macro parsers. There is one ParserConfig for each macro family: date
 * parts, date formatting, date differences, lookup filtering, lookup formatting, math and ternary
 * expressions. A TranslateParserConfig adds language, service and storage settings. DataMember
 * attributes fix the serialized key names and their order, and JsonConfEditor attributes supply
 * the editor labels and help text. Both classes compare by value across every member, with hash
 * codes and operators to match. PrimaryVaultLanguage takes a language code from the vault and
 * falls back to "en".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF;
using MFiles.VAF.Configuration;
using Serilog;
using MFilesAPI;
using Fenleno.VAF.Helpers;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Config
{
    /// <summary>
    /// Each parser property starts with a new instance, so an object built through its constructor
    /// has no null parser settings.
    /// </summary>
    [DataContract]
    public class ParsersConfig : IEquatable<ParsersConfig>
    {
		/// <summary>
		/// The DataMember Name, not the property name, is the key in stored configuration, so
		/// renaming the property keeps saved settings readable but changing Name does not.
		/// </summary>
		[DataMember(Order = 1, Name = "DatePartParser"), JsonConfEditor(Label = "Date part parser", HelpText = "Expands YEAR, MONTH DAY, HOUR, MINUTE and SECOND keywords to the value of given (or current) date part. \r\nSyntax:\r\n\t<<YEAR>> \r\n\t<<MONTH>> \r\n\t<<DAY>> \r\n\t<<HOUR>> \r\n\t<<MINUTE>> \r\n\t<<SECOND>>\r\n\t<<YEAR()>> \r\n\t<<MONTH()>> \r\n\t<<DAY()>> \r\n\t<<HOUR()>> \r\n\t<<MINUTE()>> \r\n\t<<SECOND()>>\r\n\t<<YEAR(date)>> \r\n\t<<MONTH(date)>> \r\n\t<<DAY(date)>>  \r\n\t<<HOUR(date)>> \r\n\t<<MINUTE(date)>> \r\n\t<<SECOND(date)>>")]
		public ParserConfig DatePart { get; set; } = new ParserConfig();

		[DataMember(Order = 2, Name = "DateFormatParser"), JsonConfEditor(Label = "Date format parser", HelpText = "Frmats the given date. Default C# format specifiers can be used. \r\nSyntax:\t<<DATE('property', 'format')>> \r\n\t<<NOW>> \r\n\t<<TODAY>> \r\n\t<<NOW(format)>> \r\n\t<<TODAY(format)>>")]
		public ParserConfig DateFormatParser { get; set; } = new ParserConfig();

		[DataMember(Order = 3, Name = "DateDiffParser"), JsonConfEditor(Label = "Date diff parser", HelpText = "Calculates absolute date difference between two dates. \r\nSyntax: <<DATEDIFF('date','date','units')>>. \r\nUnits:\tYEARS \r\n\tMONTHS \r\n\tWEEKS \r\n\tDAYS.")]
		public ParserConfig DateDiff { get; set; } = new ParserConfig();

		[DataMember(Order = 4, Name = "FilterLookupsParser"), JsonConfEditor(Label = "Filter lookups parser", HelpText = "Filters value from multiselect lookup property. \r\nSyntax: \r\n\t<<FIRST('property', 'property', ...)>>\r\n\t<<LAST('property', 'property', ...)>>\r\nThis macro can have arbitrary number of property placeholder parameters (>0) to resolve.\nInstead of specifying multiple property placeholder parameters, a single indirect placeholder parameter can also be used.")]
		public ParserConfig FilterLookups { get; set; } = new ParserConfig();

		[DataMember(Order = 5, Name = "FormatLookupsParser"), JsonConfEditor(Label = "Format lookups parser", HelpText = "Formats multi select lookup property. \r\nSyntax: <<FORMATLOOKUPS('separator', '%PROPERTY_ID%', ...)>>\r\nThis macro can have arbitrary number of property placeholder parameters (>0) to resolve.\nInstead of specifying multiple property placeholder parameters, a single indirect placeholder parameter can also be used.")]
		public ParserConfig FormatLookups { get; set; } = new ParserConfig();

        [DataMember(Order = 6, Name = "MathParser"), JsonConfEditor(Label = "Math Parser", HelpText = "Calculate the result of simple math operations on given input(s). \r\nSyntax: \r\n\t<<SUM('number', 'number', ...)>>\r\n\t<<SUB('number', 'number', ...)>>\r\n\t<<MUL('number', 'number', ...)>>\r\n\t<<DIV('number', 'number', ...)>>\r\n\t<<AVG('number', 'number', ...)>>\r\n\t<<MIN('number', 'number', ...)>>\r\n\t<<MAX('number', 'number', ...)>>")]
        public ParserConfig Math { get; set; } = new ParserConfig();

        [DataMember(Order = 7, Name = "TernaryOperatorParser"), JsonConfEditor(Label = "Ternary operator parser", HelpText = "Calculates the value of a given ternary (if-then-else) expression. \r\nSyntax: <<'text' operator 'text' ? 'text' : 'text'>>\r\nOperators:\t!= \r\n\t>= \r\n\t<= \r\n\t> \r\n\t< \r\n\t=")]
        public ParserConfig TernaryOperator { get; set; } = new ParserConfig();

        /// <summary>
        /// This member uses the derived type, so it carries the translation settings on top of the
        /// common parser settings.
        /// </summary>
        [DataMember(Order = 8, Name = "TranslationParser"), JsonConfEditor(Label = "Translation Parser", HelpText = "Translates the given input. \r\nSyntax: <<TRANSLATE(text)>>")]
        public TranslateParserConfig Translate { get; set; } = new TranslateParserConfig();

        public override bool Equals(object obj)
        {
            // The as cast yields null for any object that is not a ParsersConfig, and the typed
            // overload rejects null, so such objects are never equal.
            return Equals(obj as ParsersConfig);
        }

        public bool Equals(ParsersConfig other)
        {
            // The default comparer treats two null members as equal and one null member as
            // unequal; otherwise it uses each member's own Equals. The order of checks differs
            // from the declaration order but does not change the result.
            return other != null &&
                   EqualityComparer<ParserConfig>.Default.Equals(DatePart, other.DatePart) &&
                   EqualityComparer<ParserConfig>.Default.Equals(DateFormatParser, other.DateFormatParser) &&
                   EqualityComparer<ParserConfig>.Default.Equals(DateDiff, other.DateDiff) &&
                   EqualityComparer<ParserConfig>.Default.Equals(TernaryOperator, other.TernaryOperator) &&
                   EqualityComparer<ParserConfig>.Default.Equals(FilterLookups, other.FilterLookups) &&
                   EqualityComparer<ParserConfig>.Default.Equals(FormatLookups, other.FormatLookups) &&
                   EqualityComparer<ParserConfig>.Default.Equals(Math, other.Math) &&
                   EqualityComparer<TranslateParserConfig>.Default.Equals(Translate, other.Translate);
        }

        public override int GetHashCode()
        {
            // The hash starts from a seed and folds in each member by multiply-and-add. It uses
            // the same eight members as Equals, so equal configurations hash alike. A null member
            // contributes 0, and in an unchecked context the overflow simply wraps.
            var hashCode = 553477964;
            hashCode = hashCode * -1521134295 + EqualityComparer<ParserConfig>.Default.GetHashCode(DatePart);
			hashCode = hashCode * -1521134295 + EqualityComparer<ParserConfig>.Default.GetHashCode(DateFormatParser);
			hashCode = hashCode * -1521134295 + EqualityComparer<ParserConfig>.Default.GetHashCode(DateDiff);
			hashCode = hashCode * -1521134295 + EqualityComparer<ParserConfig>.Default.GetHashCode(TernaryOperator);
			hashCode = hashCode * -1521134295 + EqualityComparer<ParserConfig>.Default.GetHashCode(FilterLookups);
			hashCode = hashCode * -1521134295 + EqualityComparer<ParserConfig>.Default.GetHashCode(FormatLookups);
			hashCode = hashCode * -1521134295 + EqualityComparer<ParserConfig>.Default.GetHashCode(Math);
			hashCode = hashCode * -1521134295 + EqualityComparer<TranslateParserConfig>.Default.GetHashCode(Translate);
            return hashCode;
        }

		public static bool operator ==(ParsersConfig left, ParsersConfig right)
		{
			// The default comparer returns true when both sides are null and false when only one
			// is; otherwise it calls the typed Equals, so the operator never throws on null.
			return EqualityComparer<ParsersConfig>.Default.Equals(left, right);
		}

		public static bool operator !=(ParsersConfig left, ParsersConfig right)
		{
			// Defining != through == keeps the two operators consistent.
			return !(left == right);
		}
	}

    [DataContract]
    public class TranslateParserConfig : ParserConfig, IEquatable<TranslateParserConfig>
    {
        /// <summary>
        /// Stored under the key "Translationlanguage". PrimaryVaultLanguage does not read this
        /// value.
        /// </summary>
        [DataMember(Order = 2, Name = "Translationlanguage"), JsonConfEditor(Label = "Translation language", HelpText = "Language to translate into")]
        public string VaultLanguage { get; set; }

        [DataMember(Order = 3, Name = "TranslationService"), JsonConfEditor(Label = "Translation service", IsRequired = false, HelpText = "Translation service to use.")]
        public ServiceConfigurationExt Service { get; set; }

        [DataMember(Order = 4, Name = "TranslationsStorage"), JsonConfEditor(Label = "Translation storage", IsRequired = false, HelpText = "Enable storage for caching and modification of translations.")]
        public StorageConfigurationExt Storage { get; set; }

        public override bool Equals(object obj)
        {
            // Same pattern as ParsersConfig: non-matching types become null and compare unequal.
            return Equals(obj as TranslateParserConfig);
        }

        public bool Equals(TranslateParserConfig other)
        {
            // The inherited members are compared first through ParserConfig's Equals. The language
            // uses string ==, which is ordinal and case-sensitive, so "en" and "EN" count as
            // different.
            return other != null &&
                   base.Equals(other) &&
                   VaultLanguage == other.VaultLanguage &&
                   EqualityComparer<ServiceConfigurationExt>.Default.Equals(Service, other.Service) &&
                   EqualityComparer<StorageConfigurationExt>.Default.Equals(Storage, other.Storage);
        }

        public override int GetHashCode()
        {
            var hashCode = -69497631;
            // The inherited hash is folded in first, so the base members take part in the same way
            // as they do in Equals.
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(VaultLanguage);
            hashCode = hashCode * -1521134295 + EqualityComparer<ServiceConfigurationExt>.Default.GetHashCode(Service);
            hashCode = hashCode * -1521134295 + EqualityComparer<StorageConfigurationExt>.Default.GetHashCode(Storage);
            return hashCode;
        }

        /// <summary>
        /// Returns the code of the first entry in the vault's language list and falls back to "en".
        /// </summary>
        public string PrimaryVaultLanguage(Vault vault)
        {
            string language = null;
            // The null-conditional makes a null vault give null languages instead of throwing.
            var languages = vault?.VaultLanguages;
            if (languages != null)
            {
                // Cast throws InvalidCastException when it is enumerated if an element is not a
                // Language.
                var items = languages.Cast<Language>();
                if (items != null)
                {
                    // FirstOrDefault gives null for an empty list, and ?. keeps language null in
                    // that case.
                    language = items.FirstOrDefault()?.LanguageCode;
                }
            }
            // A null vault, an empty list, or a first code of "" or "  " each leads here and
            // yields "en".
            if (string.IsNullOrWhiteSpace(language))
            {
                language = "en";
            }
            return language;
        }

        public static bool operator ==(TranslateParserConfig left, TranslateParserConfig right)
        {
            // Same null handling as the ParsersConfig operator: two nulls are equal, and one null
            // is unequal.
            return EqualityComparer<TranslateParserConfig>.Default.Equals(left, right);
        }

        public static bool operator !=(TranslateParserConfig left, TranslateParserConfig right)
        {
            // Kept as the negation of == so the two operators cannot disagree.
            return !(left == right);
        }
    }
}
