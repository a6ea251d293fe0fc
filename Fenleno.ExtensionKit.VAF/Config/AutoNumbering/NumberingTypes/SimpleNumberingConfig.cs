/*
 * Works out the next plain integer number for an M-Files object property, with its settings stored
 * as a data contract and edited in the VAF JSON configuration editor. CalculateNextVersion
 * increments an existing SimpleNumbering by the configured increment. Otherwise GetDefaultValue
 * builds a first value, either from DefaultValue or from the highest integer that GetMaxFromVault
 * finds on other objects returned by the inherited grouping search. NumberFormat is not serialized
 * and stays an empty string unless code sets it.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Numbering;
using MFiles.VAF.Common;
using Fenleno.VAF.Helpers.Helpers;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Config.AutoNumbering.NumberingTypes
{
    [DataContract]
    public class SimpleNumberingConfig : AutoNumberingTypeConfig
    {
        /// <summary>
        /// The field initializer and the editor attribute both use this constant, so DefaultValue
        /// is 1 when the configuration leaves it unset.
        /// </summary>
        public const int Default = 1;

        private int defaultValue = Default;
        [DataMember(Order = 1, Name = nameof(DefaultValue))]
        [JsonConfIntegerEditor(Label = "Default value", HelpText = "Default value to use when version is not set.", IsRequired = false, DefaultValue = Default)]
        public int DefaultValue
        {
            get
            {
                return defaultValue;
            }

            set
            {
                defaultValue = value;
            }
        }


        int increment = 1;
        /// <summary>
        /// The field is serialized under the ValueIncrement name at data-contract order 3.
        /// </summary>
        [DataMember(Order = 3, Name = nameof(ValueIncrement))]
        [JsonConfIntegerEditor(Label = "Increment value", HelpText = "Increment that will be used when calculating next value.", IsRequired = false, DefaultValue = 1)]
        public override int ValueIncrement
        {
            get
            {
                return increment;
            }
            set
            {
                increment = value;
            }
        }

        /// <summary>
        /// This is a read-only alias of ValueIncrement, kept out of serialization.
        /// </summary>
        [IgnoreDataMember]
        public int Increment
        {
            get
            {
                return ValueIncrement;
            }
        }

        [IgnoreDataMember]
        public override string NumberFormat { get; set; } = "";
        /// <summary>
        /// A SimpleNumbering is incremented in place and returned. A null value or any other
        /// INumbering type is replaced by a fresh starting value from GetDefaultValue.
        /// </summary>
        protected override INumbering?CalculateNextVersion(INumbering? curr, ObjVerEx obj, MFIdentifier prop)
        {
            switch (curr)
            {
                case SimpleNumbering simpleNumbering:
                    // The increment is handed over as text, so an increment of 5 becomes "5".
                    simpleNumbering?.Increment($"{Increment}");
                    break;
                default:
                    curr = GetDefaultValue(obj, prop);
                    break;
            }

            return curr;
        }

        private SimpleNumbering GetDefaultValue(ObjVerEx obj, MFIdentifier prop)
        {
            // Any StartNumberingFrom value other than DefaultValue continues from the highest
            // number in the vault.
            switch (StartNumberingFrom)
            {
                case Common.Numbering.StartNumberingFrom.DefaultValue:
                    return new SimpleNumbering(DefaultValue, NumberFormat);

                default:
                    var maxNumbering = GetMaxFromVault(obj, prop);

                    // A null here comes from a missing search, no results, or no usable values on
                    // other objects. In each case numbering starts from DefaultValue.
                    if (maxNumbering is null)
                    {
                        return new SimpleNumbering(DefaultValue, NumberFormat);
                    }

                    maxNumbering.Increment($"{Increment}");

                    // GetMaxFromVault only ever builds SimpleNumbering instances, so this cast
                    // returns the incremented maximum.
                    return maxNumbering as SimpleNumbering;
            }
            
        }

        public override INumbering? GetMaxFromVault(ObjVerEx obj, MFIdentifier prop)
        {
            var search = GroupingSearchConditions(obj, prop);

            // The inherited grouping search can come back null, and then there is no maximum to
            // report.
            if (search is null)
            {
                return null;
            }

            var foundObjects = search.FindEx(MFSearchFlags.MFSearchFlagDisableRelevancyRanking, false, 0, SearchTimeout);

            if (foundObjects is null)            
            {
                return null;
            }

            // The current object is dropped only when both its ID and Type match, so its own value
            // never counts toward the maximum.
            var objectProperties = foundObjects
				.Where(o => o?.ID != obj?.ID || o?.Type != obj?.Type)
				.Select(o => o?.GetProperty(prop));

			if (objectProperties is null)
			{
				return null;
			}

            var max = objectProperties
                .Where(p =>
                {
                    if (p is not null
						&& (p.TypedValue is not null)
						&& !p.TypedValue.IsEmpty()
						&& !p.TypedValue.IsNULL()
						&& !p.TypedValue.IsUninitialized())
                    {
                        return true;
                    }

                    return false;
                })
                .Select(p =>
                {
                    // A property that is not numeric is parsed from its unlocalized text. For
                    // example, "42" gives 42, while "A7" gives null and is filtered out below.
                    if (!NumberHelpers.IsNumeric(p))
                    {
                        if (int.TryParse(p?.GetValueAsUnlocalizedText(), out int res))
                        {
                            return res;
                        }
                        return null;
                    }
                    return p?.GetValue<int?>();
                })
                .Where(v => v.HasValue)
                .OrderByDescending(v => v)
                .FirstOrDefault();

            if (max.HasValue)
            {
                return new SimpleNumbering(max.Value, NumberFormat);
            }

            return null;
        }
   }
}
