/*
 * Configures the date input of a date function. It is either a date or timestamp property read
 * from the object, or a constant picked in the editor's date editor and parsed into a Date
 * TypedValue. The DateType choice toggles which input the editor shows, and
 * FunctionParameter.GetParameterValue takes the matching path at run time.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Runtime.Serialization;
using Configuration = MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract]
    public class DateParameter : FunctionParameter
    {
        private ParameterType _parameterType;
        private Configuration.MFIdentifier _property;
        private string _constant;

        [DataMember(Name = "DateType", Order = 1)]
        [Configuration.JsonConfEditorAttribute(Label = "Date type", DefaultValue = ParameterType.Property)]
        public override ParameterType ParameterType
        {
            get { return _parameterType; }
            set { _parameterType = value; }
        }

        [DataMember(Name = "DateProperty", Order = 2)]
        [Configuration.MFPropertyDef(
            Datatypes = new MFDataType[] { MFDataType.MFDatatypeDate, MFDataType.MFDatatypeTimestamp },
            AllowEmpty = true)]
        [Configuration.JsonConfEditor(Label = "Date", Hidden = false, HideWhen = ".parent._children{ .key == 'DateType' && .value == 'Constant' }")]
        public sealed override Configuration.MFIdentifier Property
        {
            get { return _property; }
            set { _property = value; }
        }

        [DataMember(Name = "DateConstant", Order = 2)]
        [Configuration.JsonConfEditor(TypeEditor = "date", Label = "Date", Hidden = true, ShowWhen = ".parent._children{ .key == 'DateType' && .value == 'Constant' }")]
        public override string Constant
        {
            get { return _constant; }
            set { _constant = value; }
        }

        /// <summary>
        /// Type of the NULL that GetParameterValue substitutes when the object has no value for the
        /// configured property.
        /// </summary>
        protected override MFDataType DataType => MFDataType.MFDatatypeDate;

        protected override TypedValue ConstantToTypedValue()
        {
            // DateTime.TryParse below uses the thread culture set here, so this call decides the
            // expected day/month order and separators in Constant.
            Fenleno.VAF.Helpers.Culture.SetThreadCultureToUserCulture();
            var v = new TypedValueClass();
            // Blank text and text that DateTime.TryParse rejects both yield a NULL date rather
            // than an exception.
            if (!string.IsNullOrWhiteSpace(Constant))
            {
                if (DateTime.TryParse(Constant, out DateTime d))
                    v.SetValue(MFDataType.MFDatatypeDate, d);
                else
                    v.SetValueToNULL(MFDataType.MFDatatypeDate);
            }
            else
                v.SetValueToNULL(MFDataType.MFDatatypeDate);

            return v;
        }   
    }


}
