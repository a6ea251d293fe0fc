/*
 * Builds the M-Files PropertyValue that a configured setter writes to a target object, from one or
 * more source objects. CreatePropertyValue checks the property and finds a vault, then
 * SetPropertyValue walks the sources and asks CreateObjPropertyValue for each one's value, made
 * either directly or by the configured function. Text values are appended together. Multi-line
 * text is appended or has lines removed according to MultiSelectLookupBehaviour, and it shares a
 * StringBuilder seeded with the target's current text. For value-list properties, the lookup IDs
 * already on the target and those produced here are handed to ApplyMultiSelectLookupBehaviour to
 * make the final value.
 */
using MFilesAPI;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.VAF.Helpers.Extensions.Sole;
using System.Text;
using System.Text.RegularExpressions;
using static System.Environment;
using Fenleno.VAF.Helpers.Config;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters.Exceptions;

namespace Fenleno.ExtensionKit.Common.Config.Common.PropertySetters
{
    [DataContract]
    public partial class PropertySetter
        : Fenleno.VAF.Helpers.Config.PropertySetter
    {
        #region Constructors
        #endregion Constructors



        #region Serialized fields
        MFIdentifier prop;
        [DataMember(Order = 0, Name = "Property")]
        [MFPropertyDef]
        public sealed override MFIdentifier Property { get { return prop; } set { prop = value; } }

        /// <summary>
        /// Nullable, and it defaults to Value. A null or unknown value makes CreateObjPropertyValue
        /// throw.
        /// </summary>
        private PropertySetterValueType? _valueType = PropertySetterValueType.Value;
        [DataMember(Order = 12, Name = "ValueType")]
        [JsonConfEditor(
            DefaultValue = PropertySetterValueType.Value,
            Label = "Value type")]
        public virtual PropertySetterValueType? Type { get { return _valueType; } set { _valueType = value; } }

        /// <summary>
        /// Shown in the editor only when ValueType is Function, and read only in that mode.
        /// </summary>
        TypedValueFunctionSetter _function;
        [DataMember(Order = 13, Name = "Function")]
        [ValueSetter(
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'ValueType' && .value == 'Function' }"
        )]
        public virtual TypedValueFunctionSetter Function { get { return _function; } set { _function = value; } }

        /// <summary>
        /// Hidden in the editor when ValueType is Function. In Value mode it is passed in, through
        /// this setter, to PropertyValueCreation.
        /// </summary>
        TypedValueSetter _value = new TypedValueSetter() { Mode = TypedValueSettingMode.Default };
        [DataMember(Order = 13, Name = "Value")]
        [ValueSetter(
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'ValueType' && .value == 'Function' }",
            AllowedModes = new[] { TypedValueSettingMode.Default, TypedValueSettingMode.Append, TypedValueSettingMode.Literal},
            IsRequired = false,
            DefaultValue = null,
            PropertyDefReferencePath = ".parent._children{.key == 'Property' }"
        )]
        public override TypedValueSetter Value { get { return _value; } set { _value = value; } }

        /// <summary>
        /// Chooses how multi-line text and value-list lookups are combined with what the target
        /// already holds. The editor's default is Overwrite.
        /// </summary>
        MultiSelectLookupAndTextBehaviour _multiSelectLookupBehaviour;
        [DataMember(Order = 15, Name = "MultiSelectLookupBehaviour")]
        [JsonConfEditor(
            Label = "Multi select lookup & multi line text behaviour",
            HelpText = "- If property is multi select lookup or multi line text, defines how it is updated.",
            IsRequired = false,
            DefaultValue = MultiSelectLookupAndTextBehaviour.Overwrite,
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'ValueType' && .value == 'Function' }"
        )]
        public virtual MultiSelectLookupAndTextBehaviour MultiSelectLookupBehaviour { get { return _multiSelectLookupBehaviour; } set { _multiSelectLookupBehaviour = value; } }
        #endregion Serialized fields



        #region Public methods
        public virtual PropertyValue CreatePropertyValue(IEnumerable<ObjVerEx> sources, ObjVerEx target)
        {
            MultiSelectLookupAndTextBehaviour multiSelectLookupBehaviour;

            // Checks for null before IsIDAvailable, so that an unset property throws this
            // exception rather than a null reference error.
            if (Property == null)
                throw new PropertySetterException($"Property {Property} not resolved.");
            if (!Property.IsIDAvailable)
                throw new PropertySetterException($"Property {Property} not resolved.");

            // Takes the vault from the first non-null source, or from the target when there are no
            // usable sources.
            Vault vault = sources?.FirstOrDefault(s => s != null)?.Vault;

            if (vault == null)
                vault = target?.Vault;

            if (vault == null)
                throw new PropertySetterException("Vault reference not set.");

            PropertyDef propertyDef = vault?.PropertyDefOperations?.GetPropertyDef(Property);

            // Gives the result an empty starting value of the property's type, which text sources
            // append to.
            PropertyValue currPropVal = PropertyValueCreation.CreateEmptyPropertyValue(propertyDef);


            // Seeded with the target's current text, so that appended lines follow the existing
            // ones. For example, "a" plus source "b" gives "a", a newline, then "b".
            StringBuilder sb = new StringBuilder(target?.GetPropertyText(Property) ?? "");

            currPropVal = SetPropertyValue(sources, target, currPropVal, sb);


            // In Append mode the joined text is placed on a copy of the target's value, which is
            // then appended to the result. SetPropertyValue has only added lines to sb.
            if (propertyDef?.DataType == MFDataType.MFDatatypeMultiLineText)
            {
                multiSelectLookupBehaviour = MultiSelectLookupBehaviour;

                if (multiSelectLookupBehaviour.Equals(MultiSelectLookupAndTextBehaviour.Append))
                {
                    // Uses an empty multi-line value when the target is missing or lacks the
                    // property.
                    PropertyValue currObjPropVal = target?.Properties?.GetProperty(Property) ?? CreateEmptyPropertyValue(MFDataType.MFDatatypeMultiLineText);

                    currObjPropVal.TypedValue.SetValue(MFDataType.MFDatatypeMultiLineText, sb.ToString());

                    currPropVal.Append(currObjPropVal);
                }
            }

            // Only properties based on a value list go on to lookup merging. All other results are
            // returned as built.
            if (propertyDef == null || !propertyDef.BasedOnValueList)
                return currPropVal;

            PropertyValue currValue = target?.GetProperty(Property) ?? PropertyValueCreation.CreateEmptyPropertyValue(Property.ID, vault);

            // Null lookups are dropped, so only item IDs are compared. The same is done for the
            // newly made value below.
            IEnumerable<int> currVals = currValue?.TypedValue?.GetValueAsLookups()?.Cast<MFilesAPI.Lookup>().Where(l => l != null).Select(l => l.Item);

            IEnumerable<int> incrementVals = currPropVal?.TypedValue?.GetValueAsLookups()?.Cast<MFilesAPI.Lookup>().Where(l => l != null).Select(l => l.Item);

            return MultiSelectLookupBehaviour.ApplyMultiSelectLookupBehaviour(propertyDef, vault, currVals, incrementVals);
        }


        private PropertyValue SetPropertyValue(IEnumerable<ObjVerEx> sources, ObjVerEx target, PropertyValue currPropVal, StringBuilder sb)
        {
            MultiSelectLookupAndTextBehaviour multiSelectLookupBehaviour;

            // A null source list acts as an empty one, and the result then stays the empty
            // starting value.
            if (sources == null)
                sources = new List<ObjVerEx>();

            foreach (ObjVerEx source in sources)
            {
                if (source == null)
                    continue;

                PropertyValue objPropVal = CreateObjPropertyValue(source);

                if (objPropVal != null)
                {
                    // Plain text from every source is appended to the result, whatever
                    // MultiSelectLookupBehaviour says.
                    if (objPropVal?.TypedValue?.DataType == MFDataType.MFDatatypeText)
                    {
                        currPropVal.Append(objPropVal);
                        continue;
                    }

                    if (objPropVal.TypedValue.DataType == MFDataType.MFDatatypeMultiLineText)
                    {
                        multiSelectLookupBehaviour = MultiSelectLookupBehaviour;

                        switch (multiSelectLookupBehaviour)
                        {
                            // Only Append is handled here. Other behaviours fall through to the
                            // Remove check below.
                            case MultiSelectLookupAndTextBehaviour behav when behav.Equals(MultiSelectLookupAndTextBehaviour.Append):
                                AppendMultilineTextProperty(sb, objPropVal);
                                continue;
                        }
                    }
                }

                if (objPropVal != null)
                {
                    if (objPropVal.TypedValue.DataType == MFDataType.MFDatatypeMultiLineText)
                    {
                        multiSelectLookupBehaviour = MultiSelectLookupBehaviour;

                        if (multiSelectLookupBehaviour.Equals(MultiSelectLookupAndTextBehaviour.Remove))
                        {
                            RemoveMultilineTextProperty(target, currPropVal, objPropVal);
                            continue;
                        }
                    }
                }

                // Any other value, such as a lookup, a number or Overwrite text, becomes the
                // result. The loop stops there, so the first such source wins and later sources
                // are ignored.
                currPropVal = objPropVal;
                break;
            }

            return currPropVal;
        }


        /// <summary>
        /// Removes from the target's text every line that exactly equals the source's display
        /// value.
        /// </summary>
        private void RemoveMultilineTextProperty(ObjVerEx target, PropertyValue currPropVal, PropertyValue currObjPropVal)
        {
            PropertyValue currValue = target?.Properties?.GetProperty(Property) ?? CreateEmptyPropertyValue(MFDataType.MFDatatypeMultiLineText);

            string targetText = target?.GetPropertyText(Property) ?? "";

            // Splits on Environment.NewLine. For example, "a", "b", "a" on separate lines with
            // source "a" leaves only "b".
            List<string> results = new List<string>(Regex.Split(targetText, NewLine));

            List<string> keptLines = new List<string>();

            foreach (string item in results)
            {
                if (item != currObjPropVal.Value.DisplayValue)
                    keptLines.Add(item);
            }

            string val = String.Join(NewLine, keptLines) ?? "";

            switch (currValue?.TypedValue?.DataType)
            {
                // If the target holds single-line text, its value is appended to the result
                // unchanged and no line is removed.
                case MFDataType dataType when dataType == MFDataType.MFDatatypeText:
                    currPropVal.Append(currValue);
                    return;
                // currValue is the target's own value, so the next source removes its line from
                // the text left here, and the result is that text rather than one copy per source.
                case MFDataType dataType when dataType == MFDataType.MFDatatypeMultiLineText:
                    currValue.TypedValue.SetValue(MFDataType.MFDatatypeMultiLineText, val);
                    currPropVal.TypedValue.SetValue(MFDataType.MFDatatypeMultiLineText, val);
                    break;
            }
        }
        #endregion Public methods


        #region Private methods
        /// <summary>
        /// Adds the value's display text to sb, putting a newline before it only when sb already
        /// has content. Empty values add nothing.
        /// </summary>
        private static void AppendMultilineTextProperty(
            StringBuilder sb,
            PropertyValue currObjPropVal)
        {
            string separator = String.IsNullOrEmpty(sb.ToString()) ? "" : NewLine;

            if (!currObjPropVal.IsEmpty())
                sb.Append(separator + currObjPropVal.Value.DisplayValue);
        }

        private PropertyValue CreateObjPropertyValue(ObjVerEx source)
        {
            // Value mode builds the value from the source and this setter's configuration.
            // Function mode calls the function, which gives null when no function is set.
            switch (Type)
            {
                case PropertySetterValueType.Value:
                    return PropertyValueCreation.CreatePropertyValue(source, this, source.Vault, true);
                case PropertySetterValueType.Function:
                    return Function?.CreatePropertyValue(source, Property);
                default:
                    throw new PropertySetterException($"Unrecognized property setter type {Type}.");
            }
        }

        /// <summary>
        /// Makes a value for this setter's property with its typed value set to NULL of the given
        /// type. It is used where the target has no value to copy.
        /// </summary>
        private PropertyValue CreateEmptyPropertyValue(MFDataType dataType)
        {
            // Uses MFIdentifier's conversion to int, so the property must already be resolved, as
            // CreatePropertyValue checks.
            PropertyValue pv = new PropertyValue() { PropertyDef = (int)Property };

            TypedValue tv = pv.TypedValue;

            if (tv == null)
                return pv;

            tv.SetValueToNULL(dataType);

            return pv;
        }
        #endregion Private methods

    }
}
