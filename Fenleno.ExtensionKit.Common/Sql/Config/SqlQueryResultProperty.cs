/*
 * Maps one column of an SQL result set to an M-Files property. The result set arrives as an
 * untyped object that is enumerated row by row, and only rows that are IDictionary<string, object>
 * are read while any others are skipped. GetValue chooses lookup by column position or by column
 * name. It returns a lazily evaluated sequence with one value per matching row, so errors raised
 * inside the private iterators surface only when the caller enumerates that sequence.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = "Property")]
    public class SqlQueryResultProperty : IntegrationResultProperty
    {
        /// <summary>
        /// The column index is zero based, so the first column of the result set is index 0.
        /// </summary>
        [DataMember(Order = 18, Name = "ColumnReferenceType")]
        [JsonConfEditor(IsRequired = false, 
            DefaultValue = SqlQueryColumnReferenceType.Index, 
            Label = "Reference column by", HelpText = "Property to reference result set column by: zero based column index, or column name.")]
        public SqlQueryColumnReferenceType ColumnReferenceType { get; set; }

        [DataMember(Order = 19, Name = "ColumnIndex")]
        [JsonConfEditor(IsRequired = false,
            DefaultValue = 0,
            Label = "Column index",
            HelpText = "Zero based index of column from SQL result set.",
            Hidden = false,
            HideWhen = ".parent._children{.key == 'ColumnReferenceType' && .value == 'Name' }")]
        public int ColumnIndex { get; set; }

        [DataMember(Order = 19, Name = "ColumnName")]
        [JsonConfEditor(IsRequired = false,
            Label = "Column name",
            HelpText = "Column name from SQL result set.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ColumnReferenceType' && .value == 'Name' }")]
        public string ColumnName { get; set; }

        /// <summary>
        /// Evaluated on every access, which in GetValueByColumnName means once for each dictionary
        /// entry of each row.
        /// </summary>
        [IgnoreDataMember]
        public string NormalizedColumnName =>
            StringHelpers.NormalizeSqlResultSetColumnName(ColumnName);

        public IEnumerable<object> GetValue(object resultSet)
        {
            switch (ColumnReferenceType)
            {
                case SqlQueryColumnReferenceType.Index:
                    return GetValueByColumnIndex(resultSet);
                case SqlQueryColumnReferenceType.Name:
                    return GetValueByColumnName(resultSet);
                // Any value other than Index or Name throws at once, because GetValue itself is
                // not an iterator.
                default:
                    throw new System.InvalidOperationException("Invalid column reference type");
            }
        }

        private IEnumerable<object> GetValueByColumnName(object resultSet)
        {
            // This method is an iterator, so this check runs on the first MoveNext and not when
            // GetValue is called.
            if (string.IsNullOrEmpty(ColumnName))
            {
                throw new System.InvalidOperationException("Invalid column name in mapping");
            }

            // A null result set yields an empty sequence instead of throwing.
            if (resultSet is null)
            {
                yield break;
            }

            // For a non-null result set that is not enumerable, this cast throws
            // InvalidCastException during enumeration.
            foreach (var r in (System.Collections.IEnumerable)resultSet)
            {
                if (r is IDictionary<string, object> dict)
                {
                    foreach (var kv in dict)
                    {
                        // Keys are compared exactly and case-sensitively, and a row without the
                        // column contributes nothing, so the sequence can hold fewer items than
                        // there are rows.
                        if (kv.Key == NormalizedColumnName)
                        {
                            yield return kv.Value;
                        }
                    }
                }
            }
        }

        private IEnumerable<object> GetValueByColumnIndex(object resultSet)
        {
            // Negative indexes are rejected. An index past a row's last entry is not rejected and
            // simply yields nothing for that row.
            if (ColumnIndex < 0)
            {
                throw new System.InvalidOperationException("Invalid column index in mapping");
            }

            if (resultSet is null)
            {
                yield break;
            }

            foreach (var r in (System.Collections.IEnumerable)resultSet)
            {
                // The counter restarts for each row, so with index 2 the rows {a,b,c} and {x,y,z}
                // yield c and then z. Positions follow the order in which the dictionary
                // enumerates its entries.
                var curr = 0;
                if (r is IDictionary<string, object> dict)
                {
                    foreach (var kv in dict)
                    {
                        if (curr == ColumnIndex)
                        {
                            yield return kv.Value;
                        }
                        curr++;
                    }
                }
            }
        }


		/// <summary>
		/// Initialized to an empty MFIdentifier, so the property is not null on a newly created
		/// instance.
		/// </summary>
		[DataMember(Order = 20, Name="Property")]
		[JsonConfEditor(Label = "Property", HelpText = "M-Files property to set from SQL result set column.")]
		[MFPropertyDef(Required = false, AllowEmpty = true)]
		public MFIdentifier Property { get; set; } = new MFIdentifier();
    }
}
