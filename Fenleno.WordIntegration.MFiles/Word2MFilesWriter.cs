/*
 * Turns values extracted from Word data into M-Files PropertyValue objects, one per extracted
 * value, using the writer's configured mappings against a vault. WriteData is a lazy iterator that
 * walks each mapping and its values, then sends each value down one of two paths. The simple path
 * (WriteSingleValue) converts the value straight to the target property's data type. The lookup
 * path (WriteLookupSingleValue) splits the text on the mapping's separator and builds text,
 * object-lookup or value-list-lookup typed values. Both paths look up the target PropertyDef in
 * the vault first, and any failure surfaces as a PropertyCreationException that ends the
 * enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.WordIntegration.Core.Common;
using Fenleno.WordIntegration.Core;
using Fenleno.WordIntegration.MFiles.Configuration;
using Fenleno.WordIntegration.MFiles.Exceptions;
using Fenleno.WordIntegration.MFiles.Helpers;
using Fenleno.WordIntegration.Core.WordWriter;

namespace Fenleno.WordIntegration.MFiles
{
    /// <summary>
    /// Holds the vault and configuration for its whole lifetime; both are read on every enumeration
    /// of WriteData.
    /// </summary>
    public class Word2MFilesWriter : IWordWriter<WordData, PropertyValue>
    {
        static NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used to resolve target property definitions and passed to the conversion and lookup
        /// helpers.
        /// </summary>
        private Vault Vault { get; }
        private Word2MFilesWriterConfiguration Configuration { get; }
        public Word2MFilesWriter(Vault vault, Word2MFilesWriterConfiguration configuration)
        {
            Vault = vault;
            Configuration = configuration;
        }

        /// <summary>
        /// Runs lazily: nothing is converted until the result is enumerated, and an exception on
        /// any value stops enumeration at that point, so earlier properties are yielded and later
        /// ones are not.
        /// </summary>
        public IEnumerable<PropertyValue> WriteData(WordData data)
        {
            // A missing configuration or mapping list yields an empty sequence rather than
            // failing.
            if(Configuration?.Mappings is null)
                yield break;

            foreach (var mapping in Configuration.Mappings)
            {
                if (mapping is null)
                    continue;
                // A mapping that returns several values produces several PropertyValues for the
                // same target property; a null result produces none.
                foreach (var value in mapping.GetValues(data) ?? Enumerable.Empty<object>())
                {
                    // Because && binds tighter than ||, the simple path is taken only with
                    // SimpleConfiguration set and either Text, or a lookup whose result type is
                    // SingleValue; every other combination goes to the lookup path.
                    if (mapping.ResultType == WordValueType.Text && mapping.SimpleConfiguration || 
                        mapping.ResultType == WordValueType.ObjectLookup && mapping.OlResultType == ObjectLookupResultTypeExt.SingleValue && mapping.SimpleConfiguration ||
                        mapping.ResultType == WordValueType.ValueListLookup && mapping.VlResultType == ValueListLookupResultType.SingleValue && mapping.SimpleConfiguration)
                    {
                        if (TryWriteSingleValue(value, mapping.TargetProperty, mapping.ClassId, mapping.CreateIfDoesNotExist, mapping.ItemsSeparator, out PropertyValue property))
                            yield return property;
                    }
                    else
                    {
                        if (TryWriteLookupSingleValue(value, mapping, out PropertyValue property))
                            yield return property;
                    }
                }

            }
        }
        /// <summary>
        /// Returns true or throws; a failure from WriteLookupSingleValue is wrapped again here, so
        /// the caller sees nested PropertyCreationExceptions.
        /// </summary>
        private bool TryWriteLookupSingleValue(dynamic value, IDataMapping mapping, out PropertyValue property)
        {
            try
            {
                property = WriteLookupSingleValue(value, mapping);
                Logger.Trace("Writing property {Property}", mapping.TargetProperty);
                return true;
            }
            catch (Exception ex)
            {
                throw new PropertyCreationException(mapping.TargetProperty, value, ex);
            }
        }
        private PropertyValue WriteLookupSingleValue(dynamic value, IDataMapping mapping)
        {
            // A null definition means the configured target property does not resolve in this
            // vault.
            PropertyDef? targetPropertyDef = Vault.TryGetPropertyDef(mapping.TargetProperty);
            if(targetPropertyDef is null)
            {
                throw new PropertyNotFoundException(mapping.TargetProperty);
            }
            // When no result object type is set (-1) and the target property is based on a value
            // list, that list's ID is used. The assignment writes back into the mapping object, so
            // later values and later calls see the updated ID.
            mapping.ResultObjectType.ID = mapping.ResultObjectType.ID == -1 && targetPropertyDef.BasedOnValueList
                ? targetPropertyDef.ValueList
                : mapping.ResultObjectType.ID;

            try
            {
                string? stringValue = Convert.ToString(value);

                // Empty input yields an empty typed value of the property's data type, so the
                // property is written as empty instead of being skipped.
                if (stringValue is null || stringValue == "")
                {
                    TypedValue emptyTypedValue = TypedValueCreate.CreateEmptyTypedValue(targetPropertyDef.DataType);
                    return new PropertyValueClass
                    {
                        PropertyDef = targetPropertyDef.ID,
                        TypedValue = emptyTypedValue,
                        Value = emptyTypedValue
                    };                    
                }

               

                // StringSplitOptions.None keeps empty entries: with separator ";" the text "A;;B"
                // gives ["A", "", "B"] and "A" gives ["A"].
                var stringArray = stringValue.Split(new string[] { mapping.ItemsSeparator }, StringSplitOptions.None);
                var listOfString = new List<string>(stringArray);
                TypedValue typedValue = new TypedValueClass();
                switch (mapping.ResultType)
                {
                    case WordValueType.Text:
                        // Reached for Text only when SimpleConfiguration is off; the split items,
                        // format and culture are combined into a value of the property's data
                        // type.
                        typedValue = CreateTypedValue.CreateSimpleValue(targetPropertyDef.DataType, listOfString, mapping.ItemFormat, mapping.Culture, mapping.ItemsSeparator);
                        break;
                    case WordValueType.ObjectLookup:
                        // Null class or property identifiers on the mapping are passed as -1; the
                        // owner and parent items are always -1 here.
                        var resObjOptions = new TypedValueObject()
                        {
                            Items = listOfString,
                            ItemFormat = mapping.ItemFormat,
                            Culture = mapping.Culture,
                            ResultType = mapping.ResultType,
                            VlResultType = mapping.VlResultType,
                            OlResultType = mapping.OlResultType,
                            ResultObjectType = mapping.ResultObjectType ?? -1,
                            ResultObjClass = mapping.ResultObjClass ?? -1,
                            ResultObjProperty = mapping.ResultObjProperty ?? -1,
                            CreateIfNotExist = mapping.CreateIfDoesNotExist,
                            SearchTimeout = mapping.SearchTimeout,
                            ItemsSeparator = mapping.ItemsSeparator,
                            OwnerItem = -1,
                            ParentItem = -1
                        };

                        // Unlike the value-list branch, this call also receives the item format,
                        // culture and separator directly.
                        typedValue = CreateTypedValue.ObjectBasedLookup(Vault, resObjOptions, targetPropertyDef, listOfString, resObjOptions.ItemFormat, resObjOptions.Culture, resObjOptions.ItemsSeparator);
                        break;
                    case WordValueType.ValueListLookup:
                        var vlResObjOptions = new TypedValueObject()
                        {
                            Items = listOfString,
                            ItemFormat = mapping.ItemFormat,
                            Culture = mapping.Culture,
                            ResultType = mapping.ResultType,
                            VlResultType = mapping.VlResultType,
                            OlResultType = mapping.OlResultType,
                            ResultObjectType = mapping.ResultObjectType ?? -1,
                            ResultObjClass = mapping.ResultObjClass ?? -1,
                            ResultObjProperty = mapping.ResultObjProperty ?? -1,
                            CreateIfNotExist = mapping.CreateIfDoesNotExist,
                            SearchTimeout = mapping.SearchTimeout,
                            ItemsSeparator = mapping.ItemsSeparator,
                            OwnerItem = -1,
                            ParentItem = -1
                        };
                        typedValue = CreateTypedValue.ValueListBasedLookup(Vault, vlResObjOptions, targetPropertyDef, listOfString);
                        break;
                    // Any other result type writes an empty value of the property's data type.
                    default:
                        typedValue = TypedValueCreate.CreateEmptyTypedValue(targetPropertyDef.DataType);
                        break;
                }
                // TypedValue and Value are set to the same typed value.
                return new PropertyValueClass
                {
                    PropertyDef = targetPropertyDef.ID,
                    TypedValue = typedValue,
                    Value = typedValue
                };
            }
            catch (Exception ex)
            {
                throw new PropertyCreationException(mapping.TargetProperty, value, ex);
            }
        }
        /// <summary>
        /// Like TryWriteLookupSingleValue, it returns true or throws, wrapping any failure with the
        /// target property and the original value.
        /// </summary>
        private bool TryWriteSingleValue(dynamic value, MFIdentifier targetProperty, int classId, bool createIfNotExists, string itemsSeparator, out PropertyValue property)
        {
            try
            {
                property = WriteSingleValue(value, targetProperty, classId, createIfNotExists, itemsSeparator);
                Logger.Trace("Writing property {Property}", targetProperty);
                return true;
            }
            catch (Exception ex)
            {
                throw new PropertyCreationException(targetProperty, value, ex);
            }
        }
        private PropertyValue WriteSingleValue(dynamic value, MFIdentifier targetProperty, int classId, bool createIfNotExists, string itemsSeparator)
        {
            PropertyDef? targetPropertyDef = Vault.TryGetPropertyDef(targetProperty);

            if (targetPropertyDef is null)
            {
                throw new PropertyNotFoundException(targetProperty);
            }

            try
            {
                // A null value becomes an empty typed value. Otherwise the conversion uses the
                // property's data type and value list together with the mapping's class, create
                // flag and separator.
                TypedValue typedValue = value is null
                    ? TypedValueCreate.CreateEmptyTypedValue(targetPropertyDef.DataType)
                    : ConvertFromNetType.ConvertDynamicTo(value,
                        targetPropertyDef.DataType, Vault, true,
                        targetPropertyDef.ValueList, classId, createIfNotExists,
                        60, -1, -1, itemsSeparator);

                // Non-empty input that converts to a NULL typed value is treated as a failure
                // rather than written as empty, so text that could not be converted is not
                // silently cleared.
                if (!string.IsNullOrEmpty(Convert.ToString((object)value)) && typedValue.IsNULL())
                {
                    throw new PropertyCreationException(targetProperty, value);
                }                

                return PropertyValueCreation.CreateProperty(targetPropertyDef, typedValue);
            }
            catch (Exception ex)
            {
                // Also catches the exception thrown just above and wraps it once more.
                throw new PropertyCreationException(targetProperty, value, ex);
            }
        }
    }
}
