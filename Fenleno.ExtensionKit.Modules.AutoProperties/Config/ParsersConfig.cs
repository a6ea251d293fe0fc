/*
 * Holds an on/off switch for each macro parser of the auto property module, with each macro's
 * syntax documented in its editor help text. ParserConfig wraps a single Enabled flag that
 * defaults to true, and ParsersConfig holds one ParserConfig per parser plus a translate setting
 * of another type. Both classes implement value equality, so two loaded configurations can be
 * compared member by member. The operators route through EqualityComparer<T>.Default, which
 * handles null operands before any instance Equals runs.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Config
{
    /// <summary>
    /// Represents one parser's toggle; equality and hashing depend only on Enabled.
    /// </summary>
    [DataContract]
    public class ParserConfig : IEquatable<ParserConfig>
    {
        /// <summary>
        /// The initializer enables the parser for instances built by the constructor, matching the
        /// editor default of true.
        /// </summary>
        [DataMember(Order = 1, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = true)]
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// The as cast turns any object that is not a ParserConfig into null, and the typed
        /// overload then returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as ParserConfig);
        }

        public bool Equals(ParserConfig other)
        {
            // Comparing bool with the bool? from other?.Enabled yields false for a null other,
            // because true == null and false == null are both false.
            return Enabled == other?.Enabled;
        }

        public override int GetHashCode()
        {
            // Boolean.GetHashCode gives 1 for true and 0 for false, so only two hash values exist,
            // and equal instances always share one.
            return -1711725586 + this.Enabled.GetHashCode();
        }

        public static bool operator ==(ParserConfig left, ParserConfig right)
        {
            // EqualityComparer.Default settles null cases first: both null is true and one null is
            // false. Only two non-null instances reach Equals(ParserConfig), which avoids the
            // recursion that writing left == right here would cause.
            return EqualityComparer<ParserConfig>.Default.Equals(left, right);
        }

        public static bool operator !=(ParserConfig left, ParserConfig right)
        {
            // Negating == keeps both operators consistent on null operands.
            return !(left == right);
        }
    }

    /// <summary>
    /// Aggregates the parser toggles; Equals and GetHashCode cover the fourteen ParserConfig
    /// members, so a new parser member must be added to both to keep equal instances hashing alike.
    /// </summary>
    [DataContract]
    public class ParsersConfig : IEquatable<ParsersConfig>
    {
        /// <summary>
        /// Serialized as DatePartParser rather than under the property name; saved settings bind to
        /// that key, so changing it would reset this toggle on load.
        /// </summary>
        [DataMember(Order = 0, Name = "DatePartParser")]
        [JsonConfEditor(
            Label = "Date part parser",
            HelpText = "Expands YEAR, MONTH DAY, HOUR, MINUTE and SECOND keywords to the value of given (or current) date part. \r\nSyntax:\r\n\t<<YEAR>> \r\n\t<<MONTH>> \r\n\t<<DAY>> \r\n\t<<HOUR>> \r\n\t<<MINUTE>> \r\n\t<<SECOND>>\r\n\t<<YEAR()>> \r\n\t<<MONTH()>> \r\n\t<<DAY()>> \r\n\t<<HOUR()>> \r\n\t<<MINUTE()>> \r\n\t<<SECOND()>>\r\n\t<<YEAR(date)>> \r\n\t<<MONTH(date)>> \r\n\t<<DAY(date)>>  \r\n\t<<HOUR(date)>> \r\n\t<<MINUTE(date)>> \r\n\t<<SECOND(date)>>")
        ]
        public ParserConfig DatePart { get; set; } = new ParserConfig();

        /// <summary>
        /// Here the serialized key and the property name match, unlike most neighbours.
        /// </summary>
        [DataMember(Order = 1, Name = "DateFormatParser")]
        [JsonConfEditor(
            Label = "Date format parser",
            HelpText = "Formats the given date. Default C# format specifiers can be used. \r\nSyntax:\t<<DATE('property', 'format')>> \r\n\t<<NOW>> \r\n\t<<TODAY>> \r\n\t<<NOW(format)>> \r\n\t<<TODAY(format)>> \r\nNOWTZ: Parameter 'code' is mandatory (two letter ISO country code) and parameter 'format' is optional. \r\n\t<<NOWTZ('code')>> \r\n\t<<NOWTZ('code','format')>>")]
        public ParserConfig DateFormatParser { get; set; } = new ParserConfig();

        /// <summary>
        /// Serialized as DateDiffParser. The ExcludeNonWorking calendar option on AutoPropertyRule
        /// names this macro and DATEADD as the only ones it affects.
        /// </summary>
        [DataMember(Order = 2, Name = "DateDiffParser")]
        [JsonConfEditor(
            Label = "Date diff parser",
            HelpText = "Calculates absolute date difference between two dates. \r\nSyntax: <<DATEDIFF('date','date','units')>>. \r\nUnits:\tYEARS \r\n\tMONTHS \r\n\tWEEKS \r\n\tDAYS.")
        ]
        public ParserConfig DateDiff { get; set; } = new ParserConfig();

        /// <summary>
        /// Serialized as DateAddParser; the help text allows a negative value to subtract time.
        /// </summary>
        [DataMember(Order = 3, Name = "DateAddParser")]
        [JsonConfEditor(
            Label = "Date add parser",
            HelpText = "Adds unit of time to the specified date. \r\nSyntax: <<DATEADD('date','value','units')>>. \r\nValue: integer value to add. Can be positive or negative. \r\nUnits:\tYEARS \r\n\tMONTHS \r\n\tWEEKS \r\n\tDAYS.")
        ]
        public ParserConfig DateAdd { get; set; } = new ParserConfig();

        [DataMember(Order = 4, Name = "DateParser")]
        [JsonConfEditor(
            Label = "Date Parser",
            HelpText = "Calculate the result of simple math operations on given date input(s). \r\nSyntax: \r\n\t<<MINDATE('date', 'date', ...)>>\r\n\t<<MAXDATE('date', 'date', ...)>>")]
        public ParserConfig DateParser { get; set; } = new ParserConfig();

        /// <summary>
        /// The key matches the property name; per the help text, '*' in the filename wildcard
        /// matches any string.
        /// </summary>
        [DataMember(Order = 5, Name = "FileMetadataParser")]
        [JsonConfEditor(
            Label = "File metadata parser",
            HelpText = "Extracts metadata from object files. \r\nSyntax: \r\n\t<<FILE('filename wildcard')>>\r\n\t<<EXTENSION('filename wildcard')>>\r\n\t<<FILENAMEWITHEXTENSION('filename wildcard')>>\r\nFilename wildcard may contain '*' to represent any possible string.")]
        public ParserConfig FileMetadataParser { get; set; } = new ParserConfig();

        /// <summary>
        /// Serialized as FilterLookupsParser, a key that differs from the property name.
        /// </summary>
        [DataMember(Order = 6, Name = "FilterLookupsParser")]
        [JsonConfEditor(
            Label = "Filter lookups parser",
            HelpText = "Filters value from multi select lookup property. \r\nSyntax: \r\n\t<<FIRST('property expression')>>\r\n\t<<LAST('property expression')>>\r\nFilters lookups from property expression result.")
        ]
        public ParserConfig FilterLookups { get; set; } = new ParserConfig();

        /// <summary>
        /// In FORMATLOOKUPS, the third argument picks a property of each lookup object; when it is
        /// left out, the object name is used.
        /// </summary>
        [DataMember(Order = 7, Name = "FormatLookupsParser")]
        [JsonConfEditor(
            Label = "Format lookups parser",
            HelpText = "Formats multi select lookup property. \r\nSyntax: <<FORMATLOOKUPS('separator', 'lookups property expression', 'property expression')>>\r\nFormats lookups (objects or value list items) with the given separator.\nThird parameter is optional property on object. If not specified, object name will be used.")]
        public ParserConfig FormatLookups { get; set; } = new ParserConfig();

        [DataMember(Order = 8, Name = "IndexLookupsParser")]
        [JsonConfEditor(
            Label = "Index lookups parser",
            HelpText = "Indexes multi select lookup property. \r\nSyntax: <<INDEXLOOKUPS('lookups property expression', 'prefix', 'suffix')>>\r\nPrefix and suffix are optional.\n")]
        public ParserConfig IndexLookups { get; set; } = new ParserConfig();

        /// <summary>
        /// The property name Math shadows System.Math inside this class, so any math call added
        /// here needs the System qualifier.
        /// </summary>
        [DataMember(Order = 9, Name = "MathParser")]
        [JsonConfEditor(
            Label = "Math Parser",
            HelpText = "Calculate the result of simple math operations on given input(s). \r\nSyntax: \r\n\t<<SUM('number', 'number', ...)>>\r\n\t<<SUB('number', 'number', ...)>>\r\n\t<<MUL('number', 'number', ...)>>\r\n\t<<DIV('number', 'number', ...)>>\r\n\t<<AVG('number', 'number', ...)>>\r\n\t<<MIN('number', 'number', ...)>>\r\n\t<<MAX('number', 'number', ...)>>")]
        public ParserConfig Math { get; set; } = new ParserConfig();

        /// <summary>
        /// Serialized as TernaryOperatorParser; the help text lists the comparison operators the
        /// macro accepts.
        /// </summary>
        [DataMember(Order = 10, Name = "TernaryOperatorParser")]
        [JsonConfEditor(
            Label = "Ternary operator parser",
            HelpText = "Calculates the value of a given ternary (if-then-else) expression. \r\nSyntax: <<'text' operator 'text' ? 'text' : 'text'>>\r\nOperators:\t!= \r\n\t>= \r\n\t<= \r\n\t> \r\n\t< \r\n\t=")]
        public ParserConfig TernaryOperator { get; set; } = new ParserConfig();

        [DataMember(Order = 11, Name = "TextTransformParser")]
        [JsonConfEditor(
            Label = "Text transform parser",
            HelpText = "Transform text value. Start index in SUBSTRING function is zero-based. \r\nTransliterate in ToLower and ToUpper functions is optional parameter, when set (0 = false and 1 = true). \r\nSyntax: \r\n\t<<TOUPPER('text', 'transliterate')>>\r\n\t<<TOLOWER('text', 'transliterate')>>\r\n\t<<TOUPPERINVARIANT('text', 'transliterate')>>\r\n\t<<TOLOWERINVARIANT('text', 'transliterate')>>\r\n\t<<CONCATENATE('text1', 'text2', ...)>>\r\n\t<<SUBSTRING('text', 'start', 'length')>>\r\n\t<<REPLACE('text', 'oldChar', 'newChar')>>")]
        public ParserConfig TextTransform { get; set; } = new ParserConfig();

        /// <summary>
        /// The property name Regex shadows the System.Text.RegularExpressions type name inside this
        /// class. Per the help text, match-idx is zero-based and group-idx 0 means the whole match.
        /// </summary>
        [DataMember(Order = 12, Name = "RegexParser")]
        [JsonConfEditor(
            Label = "Regex parser",
            HelpText = "Extract value using a given regex pattern. \r\nSyntax: <<REGEX('input', 'pattern', 'match-idx', 'group-idx')>>\r\nHere, match-idx is zero based index of matched result to return and group-idx is index of matched result group to return (0 = all groups, 1 = first group,...).")]
        public ParserConfig Regex { get; set; } = new ParserConfig();

        /// <summary>
        /// Serialized as UserParser; the key and the property name differ.
        /// </summary>
        [DataMember(Order = 13, Name = "UserParser")]
        [JsonConfEditor(
            Label = "User parser",
            HelpText = "Extracts value from login and user accounts. \r\nSyntax: \r\n\t<<EMAIL('user')>>\r\n\t<<ID('user')>>\r\n\t<<ISEXTERNAL('user')>>\r\n\t<<USERNAME('user')>>")]
        public ParserConfig User { get; set; } = new ParserConfig();

        /// <summary>
        /// This is the only member without an initializer and the only one not of type
        /// ParserConfig, so it can be null after construction.
        /// </summary>
        [DataMember(Order = 14, Name = "TranslationParser")]
        [JsonConfEditor(
            Label = "Translation Parser",
            HelpText = "Translates the given input. \r\nSyntax: <<TRANSLATE(text)>>")]
        public Fenleno.ExtensionKit.VAF.Config.MacroProperties.TranslateParserConfig Translate { get; set; }

        public override bool Equals(object obj)
        {
            // Any argument that is not a ParsersConfig becomes null here and compares unequal.
            return Equals(obj as ParsersConfig);
        }

        public bool Equals(ParsersConfig other)
        {
            // The other != null test goes through the overloaded operator to EqualityComparer,
            // which answers false for a null operand without calling back into this method. Each
            // member comparison treats two null members as equal and stops at the first mismatch.
            return other != null &&
                   EqualityComparer<ParserConfig>.Default.Equals(this.DatePart, other.DatePart) &&
                   EqualityComparer<ParserConfig>.Default.Equals(this.DateFormatParser, other.DateFormatParser) &&
                   EqualityComparer<ParserConfig>.Default.Equals(this.DateDiff, other.DateDiff) &&
                   EqualityComparer<ParserConfig>.Default.Equals(this.DateParser, other.DateParser) &&
                   EqualityComparer<ParserConfig>.Default.Equals(this.TernaryOperator, other.TernaryOperator) &&
                   EqualityComparer<ParserConfig>.Default.Equals(this.FilterLookups, other.FilterLookups) &&
                   EqualityComparer<ParserConfig>.Default.Equals(this.FormatLookups, other.FormatLookups) &&
                   EqualityComparer<ParserConfig>.Default.Equals(this.IndexLookups, other.IndexLookups) &&
                   EqualityComparer<ParserConfig>.Default.Equals(this.Math, other.Math) &&
                   EqualityComparer<ParserConfig>.Default.Equals(this.DateAdd, other.DateAdd) &&
                   EqualityComparer<ParserConfig>.Default.Equals(this.FileMetadataParser, other.FileMetadataParser) &&
                   EqualityComparer<ParserConfig>.Default.Equals(this.TextTransform, other.TextTransform) &&
                   EqualityComparer<ParserConfig>.Default.Equals(this.Regex, other.Regex) &&
                   EqualityComparer<ParserConfig>.Default.Equals(this.User, other.User);
        }

        public override int GetHashCode()
        {
            // The seed is multiplied by the same constant and then has the next member's hash
            // added, once per member in fixed order. The arithmetic relies on unchecked integer
            // overflow wrapping around.
            int hashCode = 553477964;

            // EqualityComparer.Default returns 0 for a null member, so a missing toggle still
            // contributes a defined step instead of throwing.
            hashCode = (hashCode * -1521134295)
                + EqualityComparer<ParserConfig>.Default.GetHashCode(this.DatePart);
            hashCode = (hashCode * -1521134295)
                + EqualityComparer<ParserConfig>.Default.GetHashCode(this.DateFormatParser);
            hashCode = (hashCode * -1521134295)
                + EqualityComparer<ParserConfig>.Default.GetHashCode(this.DateDiff);
            hashCode = (hashCode * -1521134295)
                + EqualityComparer<ParserConfig>.Default.GetHashCode(this.DateParser);
            hashCode = (hashCode * -1521134295)
                + EqualityComparer<ParserConfig>.Default.GetHashCode(this.TernaryOperator);
            hashCode = (hashCode * -1521134295)
                + EqualityComparer<ParserConfig>.Default.GetHashCode(this.FilterLookups);
            hashCode = (hashCode * -1521134295)
                + EqualityComparer<ParserConfig>.Default.GetHashCode(this.FormatLookups);
            hashCode = (hashCode * -1521134295)
                + EqualityComparer<ParserConfig>.Default.GetHashCode(this.IndexLookups);
            hashCode = (hashCode * -1521134295)
                + EqualityComparer<ParserConfig>.Default.GetHashCode(this.Math);
            hashCode = (hashCode * -1521134295)
                + EqualityComparer<ParserConfig>.Default.GetHashCode(this.DateAdd);
            hashCode = (hashCode * -1521134295)
                + EqualityComparer<ParserConfig>.Default.GetHashCode(this.FileMetadataParser);
            hashCode = (hashCode * -1521134295)
                + EqualityComparer<ParserConfig>.Default.GetHashCode(this.TextTransform);
            hashCode = (hashCode * -1521134295)
                + EqualityComparer<ParserConfig>.Default.GetHashCode(this.Regex);
            hashCode = (hashCode * -1521134295)
                + EqualityComparer<ParserConfig>.Default.GetHashCode(this.User);

            // The result depends on member order, so reordering these steps changes hash values
            // without breaking consistency with Equals.
            return hashCode;
        }

        public static bool operator ==(ParsersConfig left, ParsersConfig right)
        {
            // Null handling matches ParserConfig's operator: two nulls are equal, and one null is
            // unequal.
            return EqualityComparer<ParsersConfig>.Default.Equals(left, right);
        }

        public static bool operator !=(ParsersConfig left, ParsersConfig right)
        {
            return !(left == right);
        }
    }
}
