/*
 * Extends a property setter with a choice of which object supplies the values used to build the
 * new property value. That object is either the trigger source or a result found by a vault
 * search. The static helper applies every setter in a list to the same three objects.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Configuration = MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract]
    public class PropertySetterWithValueFrom
        : PropertySetter
    {
        [DataMember(Name = "ValueFrom", Order = 2)]
        [Configuration.JsonConfEditor(Label = "Value from", IsRequired = false, DefaultValue = Config.ValueFrom.Source, HelpText = "Whether to get property value to use in new property dynamic expression from trigger source or from vault search.")]
        public ValueFrom ValueFrom { get; set; }

        public static IEnumerable<PropertyValue> CreatePropertyValues(IEnumerable<PropertySetterWithValueFrom> setters, ObjVerEx triggerSource, ObjVerEx vaultSearchResult, ObjVerEx target)
        {
            // Null setters yield null. Otherwise the result is lazy, and each enumeration builds
            // the property values again.
            if (setters == null)
                return null;

            return setters.Select(s => s.CreatePropertyValue(triggerSource, vaultSearchResult, target));
        }

        public PropertyValue CreatePropertyValue(ObjVerEx triggerSource, ObjVerEx vaultSearchResult, ObjVerEx target)
        {
            switch (ValueFrom)
            {
                case ValueFrom.Source:
                    // Passes the trigger object to the two-argument CreatePropertyValue as the
                    // value source.
                    return CreatePropertyValue(triggerSource, target);

                // Any value other than Source, including undefined enum numbers, reads from the
                // vault search result.
                case ValueFrom.VaultSearch:
                default:
                    return CreatePropertyValue(vaultSearchResult, target);
            }
        }
    }
}
