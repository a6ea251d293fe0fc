/*
 * Groups the two inputs of a date function, a date and a number to add. Both are evaluated against
 * the same object version and returned as a two-element sequence.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Configuration = MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract()]
    public class DateFunctionParameters : FunctionParameters
    {
        /// <summary>
        /// Both parameters are created up front, so a new configuration can be evaluated before
        /// either one is edited.
        /// </summary>
        private DateParameter _date = new DateParameter();
        private AdditionValueParameter _valueToAdd = new AdditionValueParameter();

        [DataMember(Name = "Date", Order = 1)]
        [Configuration.JsonConfEditorAttribute(Label = "Date")]
        public DateParameter Date
        {
            get { return _date; }
            set { _date = value; }
        }

        [DataMember(Name = "ValueToAdd", Order = 2)]
        [Configuration.JsonConfEditorAttribute(Label = "Value to add")]
        public AdditionValueParameter ValueToAdd
        {
            get { return _valueToAdd; }
            set { _valueToAdd = value; }
        }

        public override IEnumerable<TypedValue> GetParameterValues(ObjVerEx obj)
        {
            // Order is fixed: index 0 is the date and index 1 the value to add. Each is resolved
            // independently through FunctionParameter.GetParameterValue.
            return new TypedValue[] {
                Date.GetParameterValue(obj),
                ValueToAdd.GetParameterValue(obj)
            };
        }
    }
}
