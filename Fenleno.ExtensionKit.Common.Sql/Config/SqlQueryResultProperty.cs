/*
 * Maps one column of a SQL result set to an M-Files property and reads that column's value from
 * every row. The column is picked either by zero-based position or by name, as chosen by
 * ColumnReferenceType. GetValue dispatches to one of two lazy iterators. Each iterator treats a
 * row as an IDictionary<string, object> and skips rows that are not one.
 */
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using System.Linq;
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;
using System.Collections;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    /// <summary>
    /// The configuration editor labels each entry by its Property value.
    /// </summary>
    [DataContract]
    [JsonConfEditor( NameMember = nameof( Property) )]

    public class SqlQueryResultProperty : IntegrationResultProperty
    {
        [DataMember(Order = 18, Name = nameof(ColumnReferenceType))]
        [JsonConfEditor(
            IsRequired = false, DefaultValue = SqlQueryColumnReferenceType.Index, 
            Label = "Reference column by", 
            HelpText = "Property to reference result set column by: zero based column index, or column name.")]
        public SqlQueryColumnReferenceType ColumnReferenceType { get; set; }

        /// <summary>
        /// This field is hidden in the editor when the column is referenced by name.
        /// </summary>
        [DataMember(Order = 19, Name = nameof(ColumnIndex))]
        [JsonConfEditor(
            IsRequired = false, DefaultValue = 0,
            Label = "Column index",
            HelpText = "Zero based index of column from SQL result set.",
            Hidden = false,
            HideWhen = ".parent._children{.key == 'ColumnReferenceType' && .value == 'Name' }")]
        public int ColumnIndex { get; set; }

        /// <summary>
        /// This field is shown only when the column is referenced by name. It shares Order 19 with
        /// ColumnIndex.
        /// </summary>
        [DataMember(Order = 19, Name = nameof(ColumnName))]
        [JsonConfEditor(

            IsRequired = false,  Label = "Column name",
            HelpText = "Column name from SQL result set.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ColumnReferenceType' && .value == 'Name' }")]

        public string ColumnName { get; set; }

        /// <summary>
        /// This value is computed on each read and is not serialized. Name matching uses it instead
        /// of the raw ColumnName.
        /// </summary>
        [IgnoreDataMember]
        public string NormalizedColumnName => ColumnName.NormalizeSqlResultSetColumnName();

        [DataMember(Order = 20, Name = nameof(Property))]
        [JsonConfEditor(           
            Label = "Property",
            HelpText = "M-Files property to set from SQL result set column.")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        public MFIdentifier Property { get;  set; } = new MFIdentifier();


        public IEnumerable<object> GetValue(dynamic resultSet)
        {

            // GetValue is not an iterator, so an undefined enum value throws here at call time.
            switch (ColumnReferenceType)
            {
                case SqlQueryColumnReferenceType.Index:
                    return GetValueByColumnIndex(resultSet);
                case SqlQueryColumnReferenceType.Name:
                    return GetValueByColumnName(resultSet);
                default:
                    throw new InvalidOperationException("Invalid column reference type");
            }
        }

        private IEnumerable<object> GetValueByColumnName(dynamic resultSet)
        {
            // Both helpers contain yield, so this check and the null check run on first
            // enumeration, not when GetValue is called.
            if (string.IsNullOrEmpty(ColumnName))
            {
                throw new InvalidOperationException("Invalid column name in mapping");
            }

            if (resultSet == null)
            {
                yield break;
            }

            foreach (var result in resultSet)
            {
                var dictionary = result as IDictionary<string, object>;
                if( dictionary == null )
                {
                    continue;
                }

                // The match is an exact string comparison against the normalized name. A
                // dictionary cannot hold duplicate keys, so each row yields at most one value.
                foreach (var pair in dictionary)
                {
                    if (pair.Key == NormalizedColumnName)
                    {
                        yield return pair.Value;
                    }
                }

            }
        }

        private IEnumerable<object> GetValueByColumnIndex(dynamic resultSet)
        {

            if (ColumnIndex< 0)
            {
                throw new InvalidOperationException("Invalid column index in mapping");
            }

            if(resultSet == null)
            {
                yield break;
            }

            foreach (var result in resultSet)
            {
                // The counter is reset for each row, so positions are counted within that row
                // only.
                var columnIndex = 0;
                var dictionary = result as IDictionary<string, object>;
                if (dictionary == null)
                {
                    continue;
                }

                foreach (var pair in dictionary)
                {
                    // With ColumnIndex 1 and a row enumerating as {Id: 5, Title: "A"}, "A" is
                    // yielded. A row with fewer columns than that yields nothing.
                    if (columnIndex == ColumnIndex)
                    {
                        yield return pair.Value;
                    }

                    columnIndex++;
                }


            }
        }
    }
}
