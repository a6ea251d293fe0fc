/*
 * Groups one settings object per macro parser into a single data contract edited through the
 * configuration editor, where each entry's help text documents the macro syntax that parser
 * expands. Every entry starts as a fresh instance, so each parser is enabled unless the stored
 * configuration says otherwise. Equality compares all eleven entries by value, and the == and !=
 * operators route through that comparison.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.MacroProperties
{
    /// <summary>
    /// Only members marked DataMember are serialized, and their Name values rather than the
    /// property names are the keys in stored configuration, so changing a Name means existing
    /// stored settings no longer map to that property.
    /// </summary>
    [DataContract]
    public class ParsersConfig : IEquatable<ParsersConfig>
    {
        /// <summary>
        /// Order values 0 through 10 fix the member sequence when serialized; several stored Names
        /// differ from the property names, e.g. DatePart is stored as DatePartParser.
        /// </summary>
        [DataMember(Order = 0, Name = "DatePartParser")]
        [JsonConfEditor(Label = "Date part parser",
            HelpText = "Expands YEAR, MONTH DAY, HOUR, MINUTE and SECOND keywords to the value of given (or current) date part. \r\n" +
            "Syntax:\r\n\t<<YEAR>> \r\n\t<<MONTH>> \r\n\t<<DAY>> \r\n\t<<HOUR>> \r\n\t<<MINUTE>> \r\n\t<<SECOND>>\r\n" +
            "\t<<YEAR()>> \r\n\t<<MONTH()>> \r\n\t<<DAY()>> \r\n\t<<HOUR()>> \r\n\t<<MINUTE()>> \r\n\t<<SECOND()>>\r\n" +
            "\t<<YEAR(date)>> \r\n\t<<MONTH(date)>> \r\n\t<<DAY(date)>>  \r\n\t<<HOUR(date)>> \r\n\t<<MINUTE(date)>> \r\n\t<<SECOND(date)>>")]
        public ParserConfig DatePart { get; set; } = new ParserConfig();

        /// <summary>
        /// DateFormatParser is the only entry whose property name matches its stored Name.
        /// </summary>
        [DataMember(Order = 1, Name = "DateFormatParser")]
        [JsonConfEditor(Label = "Date format parser",
            HelpText = "Formats the given date. Default C# format specifiers can be used. \r\n" +
            "Syntax:\t<<DATE('property', 'format')>> \r\n\t<<NOW>> \r\n\t<<TODAY>> \r\n\t<<NOW(format)>> \r\n\t<<TODAY(format)>>")]
        public ParserConfig DateFormatParser { get; set; } = new ParserConfig();

        [DataMember(Order = 2, Name = "DateDiffParser")]
        [JsonConfEditor(Label = "Date diff parser",
            HelpText = "Calculates absolute date difference between two dates. \r\n" +
            "Syntax: <<DATEDIFF('date','date','units')>>. \r\n" +
            "Units:\tYEARS \r\n\tMONTHS \r\n\tWEEKS \r\n\tDAYS.")]
        public ParserConfig DateDiff { get; set; } = new ParserConfig();

        [DataMember(Order = 3, Name = "DateAddParser")]
        [JsonConfEditor(Label = "Date add parser",
            HelpText = "Adds unit of time to the specified date. \r\n" +
            "Syntax: <<DATEADD('date','value','units')>>. \r\n" +
            "Value: integer value to add. Can be positive or negative. \r\n" +
            "Units:\tYEARS \r\n\tMONTHS \r\n\tWEEKS \r\n\tDAYS.")]
        public ParserConfig DateAdd { get; set; } = new ParserConfig();

        [DataMember(Order = 4, Name = "FilterLookupsParser")]
        [JsonConfEditor(Label = "Filter lookups parser",
            HelpText = "Filters value from multi select lookup property. \r\n" +
            "Syntax: \r\n\t<<FIRST('property', 'property', ...)>>\r\n\t<<LAST('property', 'property', ...)>>" +
            "\r\nThis macro can have arbitrary number of property placeholder parameters (>0) to resolve.\n" +
            "Instead of specifying multiple property placeholder parameters, a single indirect placeholder parameter can also be used.")]
        public ParserConfig FilterLookups { get; set; } = new ParserConfig();

        [DataMember(Order = 5, Name = "FormatLookupsParser")]
        [JsonConfEditor(Label = "Format lookups parser",
            HelpText = "Formats multi select lookup property. \r\n" +
            "Syntax: <<FORMATLOOKUPS('separator', '%PROPERTY_ID%', ...)>>" +
            "\r\nThis macro can have arbitrary number of property placeholder parameters (>0) to resolve.\n" +
             "Instead of specifying multiple property placeholder parameters, a single indirect placeholder parameter can also be used.")]
        public ParserConfig FormatLookups { get; set; } = new ParserConfig();

        /// <summary>
        /// Inside this class the property name Math hides System.Math, so a call to that static
        /// class here needs its full name.
        /// </summary>
        [DataMember(Order = 6, Name = "MathParser")]
        [JsonConfEditor(Label = "Math Parser",
            HelpText = "Calculate the result of simple math operations on given input(s). \r\n" +
            "Syntax: \r\n\t<<SUM('number', 'number', ...)>>\r\n\t<<SUB('number', 'number', ...)>>\r\n\t<<MUL('number', 'number', ...)>>" +
            "\r\n\t<<DIV('number', 'number', ...)>>\r\n\t<<AVG('number', 'number', ...)>>\r\n\t<<MIN('number', 'number', ...)>>\r\n\t<<MAX('number', 'number', ...)>>")]
        public ParserConfig Math { get; set; } = new ParserConfig();

        [DataMember(Order = 7, Name = "TernaryOperatorParser")]
        [JsonConfEditor(Label = "Ternary operator parser",
            HelpText = "Calculates the value of a given ternary (if-then-else) expression. \r\n" +
            "Syntax: <<'text' operator 'text' ? 'text' : 'text'>>" +
            "\r\nOperators:\t!= \r\n\t>= \r\n\t<= \r\n\t> \r\n\t< \r\n\t=")]
        public ParserConfig TernaryOperator { get; set; } = new ParserConfig();

        [DataMember(Order = 8, Name = "TextTransformParser")]
        [JsonConfEditor(Label = "Text transform parser",
            HelpText = "Transform text value. Start index in SUBSTRING function is zero-based. \r\n" +
            "Syntax: \r\n\t<<TOUPPER('text')>>\r\n\t<<TOLOWER('text')>>" +
            "\r\n\t<<TOUPPERINVARIANT('text')>>\r\n\t<<TOLOWERINVARIANT('text')>>\r\n\t<<CONCATENATE('text1', 'text2', ...)>>\r\n\t<<SUBSTRING('text', 'start', 'length')>>")]
        public ParserConfig TextTransform { get; set; } = new ParserConfig();

        [DataMember(Order = 9, Name = "RegexParser")]
        [JsonConfEditor(Label = "Regex parser",
            HelpText = "Extract value using a given regex pattern. \r\n" +
            "Syntax: <<REGEX('input', 'pattern', 'idx')>>" +
            "\r\nHere, idx should be a positive integer, representing zero based index of matched result group to return.")]
        public ParserConfig Regex { get; set; } = new ParserConfig();

        /// <summary>
        /// Uses the derived TranslateParserConfig so the translation parser carries language,
        /// service and storage settings alongside Enabled; its stored Name is TranslationParser,
        /// not TranslateParser.
        /// </summary>
        [DataMember(Order = 10, Name = "TranslationParser")]
        [JsonConfEditor(Label = "Translation Parser", HelpText = "Translates the given input. \r\n" +
            "Syntax: <<TRANSLATE(text)>>")]
        public TranslateParserConfig Translate { get; set; } = new TranslateParserConfig();


        /// <summary>
        /// The as cast turns any argument that is not a ParsersConfig, including null, into null,
        /// which the typed overload treats as unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as ParsersConfig);
        }

        public bool Equals(ParsersConfig other)
        {
            // A null other stops the chain at once; after that each entry goes through
            // EqualityComparer's default, which treats two nulls as equal and a single null as
            // unequal and otherwise calls the typed Equals of ParserConfig or
            // TranslateParserConfig. The other != null check uses the overloaded operator, whose
            // comparer checks null by reference, so it never recurses back into this method.
            return other != null &&
                   EqualityComparer<ParserConfig>.Default.Equals(DatePart, other.DatePart) &&
                   EqualityComparer<ParserConfig>.Default.Equals(DateFormatParser, other.DateFormatParser) &&
                   EqualityComparer<ParserConfig>.Default.Equals(DateDiff, other.DateDiff) &&
                   EqualityComparer<ParserConfig>.Default.Equals(DateAdd, other.DateAdd) &&
                   EqualityComparer<ParserConfig>.Default.Equals(TernaryOperator, other.TernaryOperator) &&
                   EqualityComparer<ParserConfig>.Default.Equals(FilterLookups, other.FilterLookups) &&
                   EqualityComparer<ParserConfig>.Default.Equals(FormatLookups, other.FormatLookups) &&
                   EqualityComparer<ParserConfig>.Default.Equals(Math, other.Math) &&
                   EqualityComparer<ParserConfig>.Default.Equals(TextTransform, other.TextTransform) &&
                   EqualityComparer<ParserConfig>.Default.Equals(Regex, other.Regex) &&
                   EqualityComparer<TranslateParserConfig>.Default.Equals(Translate, other.Translate);
        }

        /// <summary>
        /// Hashes a subset of the members that Equals compares, so equal configurations always get equal
        /// hashes. These properties are settable, so an instance changed after it was added to a
        /// hash set or used as a dictionary key can no longer be found.
        /// </summary>
        public override int GetHashCode()
        {
            // Starts from a fixed seed and, for each member, multiplies by a fixed factor and adds
            // that member's hash; in an unchecked context the overflow wraps around instead of
            // throwing. DateAdd, TextTransform and Regex are left out, so configurations differing
            // only in those collide while still comparing unequal.
            var hashCode = 553477964;
            // The default comparer gives 0 for a null member, so a configuration with entries set
            // to null still hashes without throwing.
            hashCode = hashCode * -1521134295 + EqualityComparer<ParserConfig>.Default.GetHashCode(DatePart);
            hashCode = hashCode * -1521134295 + EqualityComparer<ParserConfig>.Default.GetHashCode(DateFormatParser);
            hashCode = hashCode * -1521134295 + EqualityComparer<ParserConfig>.Default.GetHashCode(DateDiff);
            hashCode = hashCode * -1521134295 + EqualityComparer<ParserConfig>.Default.GetHashCode(TernaryOperator);
            hashCode = hashCode * -1521134295 + EqualityComparer<ParserConfig>.Default.GetHashCode(FilterLookups);
            hashCode = hashCode * -1521134295 + EqualityComparer<ParserConfig>.Default.GetHashCode(FormatLookups);
            hashCode = hashCode * -1521134295 + EqualityComparer<ParserConfig>.Default.GetHashCode(Math);
            // Hashing Translate through its own comparer calls TranslateParserConfig's override,
            // so its language, service and storage settings affect the result as well as Enabled.
            hashCode = hashCode * -1521134295 + EqualityComparer<TranslateParserConfig>.Default.GetHashCode(Translate);
            return hashCode;
        }

        /// <summary>
        /// Null on either side is handled before Equals runs: two nulls are equal, one null is not.
        /// </summary>
        public static bool operator ==(ParsersConfig left, ParsersConfig right)
        {
            return EqualityComparer<ParsersConfig>.Default.Equals(left, right);
        }

        /// <summary>
        /// Defined as the negation of == so the two operators always agree.
        /// </summary>
        public static bool operator !=(ParsersConfig left, ParsersConfig right)
        {
            return !(left == right);
        }
    }
}
