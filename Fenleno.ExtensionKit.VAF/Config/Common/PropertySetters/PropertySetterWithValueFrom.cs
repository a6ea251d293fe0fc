using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Settings;
using Fenleno.ExtensionKit.VAF.Config.Common.TypedValueFunctionSetters;

namespace Fenleno.ExtensionKit.VAF.Config.Common.PropertySetters
{
    /// <summary>
    /// Property setter that is capable of creating new property values from trigger source or object version loaded in vault through configured vault search terms.
    /// </summary>
    [DataContract]
    public class PropertySetterWithValueFrom : PropertySetter
    {
        /// <summary>
        /// Defines whether to get object values from trigger source or from vault search.
        /// </summary>
        [DataMember(Order = 1, Name = "ValueFrom")]
        [JsonConfEditor(Label = "Value from", IsRequired = false, DefaultValue = ValueFrom.Source, HelpText = "Whether to get property value to use in new property dynamic expression from trigger source or from vault search.")]
        public ValueFrom ValueFrom { get => _ValueFrom; set => _ValueFrom = value; }
        /// <summary>
        /// The editor default is Source. Any value other than Source reads from the vault search
        /// result.
        /// </summary>
        private ValueFrom _ValueFrom;



        /// <summary>
        /// Creates new property values array from property setter values.
        /// </summary>
        /// <param name="setters">Setters.</param>
        /// <param name="triggerSource">Trigger source.</param>
        /// <param name="vaultSearchResult">Vault search result.</param>
        /// <param name="target">Target object to get property values.</param>
        /// <returns>Vault property values array.</returns>
        public static IEnumerable<PropertyValue> CreatePropertyValues(IEnumerable<PropertySetterWithValueFrom> setters, ObjVerEx triggerSource, ObjVerEx vaultSearchResult, ObjVerEx target)
        {
            // A null setter list gives null, not an empty sequence, so callers must check for it.
            if (setters == null)
                return null;

            // The sequence is lazy. Each setter is evaluated only when enumerated, so exceptions
            // surface at that point.
            return setters.Select(s => s.CreatePropertyValue(triggerSource, vaultSearchResult, target));
        }


        /// <summary>
        /// Creates new property value from property setter values.
        /// </summary>
        /// <param name="triggerSource">Trigger source.</param>
        /// <param name="vaultSearchResult">Vault search result.</param>
        /// <param name="target">Target object to get property values.</param>
        /// <returns>Vault property value.</returns>
        public PropertyValue CreatePropertyValue(ObjVerEx triggerSource, ObjVerEx vaultSearchResult, ObjVerEx target)
        {
            switch (ValueFrom)
            {
                // Only Source uses the trigger source. Every other value falls to the search
                // result, which the base method rejects when it is null.
                case ValueFrom.Source: return CreatePropertyValue(triggerSource, target);
                default: return CreatePropertyValue(vaultSearchResult, target);
            }
        }
    }
}
