// Stand-in for the search classes of the M-Files COM API (MFilesAPI): Expression, SearchCondition(s), and their
// evaluation against the in-memory objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MFilesAPI
{
    public enum MFParentChildBehavior { MFParentChildBehaviorNone = 0, MFParentChildBehaviorIncludeChildValues = 1, MFParentChildBehaviorIncludeParentValues = 2 }
    public enum MFValueListItemPropertyDef { MFValueListItemPropertyDefID = 1, MFValueListItemPropertyDefName = 2, MFValueListItemPropertyDefDeleted = 3, MFValueListItemPropertyDefOwner = 4, MFValueListItemPropertyDefParent = 5, MFValueListItemPropertyDefExtID = 6, MFValueListItemPropertyDefItemGUID = 7 }
    public enum MFFullTextSearchFlags { MFFullTextSearchFlagsNone = 0, MFFullTextSearchFlagsLookInMetaData = 1, MFFullTextSearchFlagsLookInFileData = 2, MFFullTextSearchFlagsTypeAnyWords = 4, MFFullTextSearchFlagsTypeAllWords = 8 }

    public partial class DataFunctionCall
    {
        public int DataFunction { get; set; }
        public void SetDataDate() => DataFunction = 1;
    }

    public partial class Expression
    {
        public MFExpressionType Type { get; set; }
        public int DataPropertyValuePropertyDef { get; set; }
        public MFParentChildBehavior DataPropertyValueParentChildBehavior { get; set; }
        public MFStatusType DataStatusValueType { get; set; }
        public MFDataType DataTypedValueDataType { get; set; }
        public int DataTypedValueValueList { get; set; }
        public MFValueListItemPropertyDef DataValueListItemPropertyDef { get; set; }
        public MFFullTextSearchFlags DataAnyFieldFTSFlags { get; set; }
        public int DataObjectIDSegmentSegmentSize { get; set; }
        internal bool AnyField, ObjectIdSegment, ValueListItem;

        /// <summary>
        /// The DataFunctionCall argument is ignored in this stub, whereas in M-Files a data
        /// function is applied to the property value before it is compared.
        /// </summary>
        public void SetPropertyValueExpression(int propertyDef, MFParentChildBehavior behavior = MFParentChildBehavior.MFParentChildBehaviorNone, DataFunctionCall call = null)
        { Reset(); Type = MFExpressionType.MFExpressionTypePropertyValue; DataPropertyValuePropertyDef = propertyDef; DataPropertyValueParentChildBehavior = behavior; }

        public void SetStatusValueExpression(MFStatusType statusType, DataFunctionCall call = null)
        { Reset(); Type = MFExpressionType.MFExpressionTypeStatusValue; DataStatusValueType = statusType; }

        /// <summary>
        /// Both the parent-child behavior and the data function call are ignored here and only the
        /// data type and value list are stored, while M-Files applies both to the expression.
        /// </summary>
        public void SetTypedValueExpression(MFDataType dataType, int valueList, MFParentChildBehavior behavior = MFParentChildBehavior.MFParentChildBehaviorNone, DataFunctionCall call = null)
        { Reset(); Type = MFExpressionType.MFExpressionTypeTypedValue; DataTypedValueDataType = dataType; DataTypedValueValueList = valueList; }

        /// <summary>
        /// The parent-child behavior and data function call are ignored here as well, unlike in
        /// M-Files.
        /// </summary>
        public void SetValueListItemExpression(MFValueListItemPropertyDef property, MFParentChildBehavior behavior = MFParentChildBehavior.MFParentChildBehaviorNone, DataFunctionCall call = null)
        { Reset(); Type = MFExpressionType.MFExpressionTypeTypedValue; ValueListItem = true; DataValueListItemPropertyDef = property; }

        /// <summary>
        /// Type reads as the file-value kind in this stub and the any-field search is marked only
        /// by the internal AnyField flag, whereas in M-Files the expression type becomes the
        /// any-field kind.
        /// </summary>
        public void SetAnyFieldExpression(MFFullTextSearchFlags flags)
        { Reset(); Type = MFExpressionType.MFExpressionTypeFileValue; AnyField = true; DataAnyFieldFTSFlags = flags; }

        /// <summary>
        /// Type reads as the status-value kind here and the segment case is marked only by the
        /// internal flag, unlike M-Files, whose expression type becomes the object-ID-segment kind.
        /// </summary>
        public void SetObjectIDSegmentExpression(int segmentSize)
        { Reset(); Type = MFExpressionType.MFExpressionTypeStatusValue; ObjectIdSegment = true; DataObjectIDSegmentSegmentSize = segmentSize; }

        private void Reset() { AnyField = ObjectIdSegment = ValueListItem = false; }

        public Expression Clone() => (Expression)MemberwiseClone();
    }
    public partial class ExpressionClass : Expression { }

    public partial class SearchCondition
    {
        public Expression Expression { get; set; } = new Expression();
        public MFConditionType ConditionType { get; set; } = MFConditionType.MFConditionTypeEqual;
        public TypedValue TypedValue { get; set; } = new TypedValue();

        public void Set(Expression expression, MFConditionType conditionType, TypedValue typedValue)
        { Expression = expression; ConditionType = conditionType; TypedValue = typedValue; }

        public SearchCondition Clone() => new SearchCondition { Expression = Expression.Clone(), ConditionType = ConditionType, TypedValue = TypedValue?.Clone() };
    }
    public partial class SearchConditionClass : SearchCondition { }

    public partial class SearchConditions : MFCollection<SearchCondition>
    {
        public SearchConditions Clone() { var c = new SearchConditions(); foreach (var x in list) c.list.Add(x.Clone()); return c; }
        /// <summary>
        /// This stub always throws, whereas M-Files parses the exported search string and appends
        /// its conditions to the collection.
        /// </summary>
        public void AppendFromExportedSearchString(string s) => throw Err.Fail("Exported search strings are not supported here.");
    }
    public partial class SearchConditionsClass : SearchConditions { }

    public partial class SearchConditionEx
    {
        public SearchCondition SearchCondition { get; set; } = new SearchCondition();
        public bool Enabled { get; set; } = true;
        public bool Ignored { get; set; }
        public bool SpecialNULL { get; set; }
    }
    public partial class SearchConditionExs : MFCollection<SearchConditionEx> { }

    /// <summary>Evaluates search conditions against in-memory values.</summary>
    internal static partial class ConditionEvaluator
    {
        /// <summary>Compares a found value (null = missing/empty) with the condition's value.</summary>
        public static bool Match(TypedValue actual, MFConditionType type, TypedValue wanted)
        {
            bool actualNull = actual == null || actual.IsNULL();
            bool wantedNull = wanted == null || wanted.IsNULL();
            switch (type)
            {
                case MFConditionType.MFConditionTypeIsNull: return actualNull;
                case MFConditionType.MFConditionTypeIsNotNull: return !actualNull;
            }

            var av = actual?.RawValue;
            var wv = wanted?.RawValue;

            // Lookups: compare by item ids; a multi-select value matches when any of its items matches.
            if (av is Lookup || av is Lookups || wv is Lookup || wv is Lookups)
            {
                var aIds = Ids(av);
                var wIds = Ids(wv);
                switch (type)
                {
                    case MFConditionType.MFConditionTypeEqual:
                        if (wantedNull) return actualNull;
                        return aIds.Any(a => wIds.Contains(a));
                    case MFConditionType.MFConditionTypeNotEqual:
                        if (wantedNull) return !actualNull;
                        return !aIds.Any(a => wIds.Contains(a));
                    case MFConditionType.MFConditionTypeGreaterThan: return aIds.Any(a => wIds.Any(w => a > w));
                    case MFConditionType.MFConditionTypeLessThan: return aIds.Any(a => wIds.Any(w => a < w));
                    case MFConditionType.MFConditionTypeGreaterThanOrEqual: return aIds.Any(a => wIds.Any(w => a >= w));
                    case MFConditionType.MFConditionTypeLessThanOrEqual: return aIds.Any(a => wIds.Any(w => a <= w));
                }
                // Text conditions on lookups apply to the display value.
            }

            string at = actual?.GetValueAsUnlocalizedText() ?? "";
            string wt = wanted?.GetValueAsUnlocalizedText() ?? "";
            switch (type)
            {
                case MFConditionType.MFConditionTypeEqual:
                    if (wantedNull) return actualNull;
                    if (actualNull) return false;
                    return TypedValue.Compare(actual, wanted) == 0;
                case MFConditionType.MFConditionTypeNotEqual:
                    if (wantedNull) return !actualNull;
                    if (actualNull) return true;
                    return TypedValue.Compare(actual, wanted) != 0;
                case MFConditionType.MFConditionTypeGreaterThan: return !actualNull && !wantedNull && TypedValue.Compare(actual, wanted) > 0;
                case MFConditionType.MFConditionTypeLessThan: return !actualNull && !wantedNull && TypedValue.Compare(actual, wanted) < 0;
                case MFConditionType.MFConditionTypeGreaterThanOrEqual: return !actualNull && (wantedNull || TypedValue.Compare(actual, wanted) >= 0);
                case MFConditionType.MFConditionTypeLessThanOrEqual: return !actualNull && !wantedNull && TypedValue.Compare(actual, wanted) <= 0;
                case MFConditionType.MFConditionTypeContains: return at.IndexOf(wt, StringComparison.OrdinalIgnoreCase) >= 0;
                case MFConditionType.MFConditionTypeDoesNotContain: return at.IndexOf(wt, StringComparison.OrdinalIgnoreCase) < 0;
                case MFConditionType.MFConditionTypeStartsWith: return at.StartsWith(wt, StringComparison.OrdinalIgnoreCase);
                case MFConditionType.MFConditionTypeDoesNotStartWith: return !at.StartsWith(wt, StringComparison.OrdinalIgnoreCase);
                case MFConditionType.MFConditionTypeMatchesWildcardPattern: return Wildcard(at, wt);
                case MFConditionType.MFConditionTypeDoesNotMatchWildcardPattern: return !Wildcard(at, wt);
            }
            return false;
        }

        private static List<int> Ids(object v)
        {
            if (v is Lookup l) return new List<int> { l.Item };
            if (v is Lookups ls) return ls.Select(x => x.Item).ToList();
            if (v == null) return new List<int>();
            try { return new List<int> { Convert.ToInt32(v) }; } catch { return new List<int>(); }
        }

        private static bool Wildcard(string text, string pattern)
        {
            var rx = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(text, rx, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
