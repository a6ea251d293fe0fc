/*
 * Holds the two inputs a date function takes, a date and an amount to add, and turns them into
 * typed values for one object. TypedValueFunctionSetter reads this set when the Date group is
 * selected and passes the resulting pair to the chosen date-adding function.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Functions.Text;
using Fenleno.ExtensionKit.VAF.Common.TypedValues;

namespace Fenleno.ExtensionKit.VAF.Config.Common.TypedValueFunctionSetters
{

    [DataContract]
    public class DateFunctionParameters : FunctionParameters
    {
        [DataMember(Order = 1, Name = "Date")]
        [JsonConfEditor(Label = "Date")]
        public DateParameter Date
        {
            get
            {
                return date;
            }
            set
            {
                date = value;
            }
        }

        /// <summary>
        /// Starts with a new parameter instance, so a newly constructed object has a Date to read.
        /// </summary>
        private DateParameter date = new DateParameter();

        [DataMember(Order = 2, Name = "ValueToAdd")]
        [JsonConfEditor(Label = "Value to add")]
        public AdditionValueParameter ValueToAdd
        {
            get
            {
                return valueToAdd;
            }
            set
            {
                valueToAdd = value;
            }
        }

        private AdditionValueParameter valueToAdd = new AdditionValueParameter();

        /// <summary>
        /// The order matters: the date comes first and the amount second, and Calculate takes the
        /// first value's data type as the source type.
        /// </summary>
        public override IEnumerable<TypedValue> GetParameterValues(ObjVerEx obj)
        {
            return new TypedValue[]
            {
                this.Date.GetParameterValue(obj),
                this.ValueToAdd.GetParameterValue(obj)
            };
        }
    }
}
