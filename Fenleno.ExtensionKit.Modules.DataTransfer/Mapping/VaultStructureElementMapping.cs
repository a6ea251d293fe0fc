/*
 * Pairs a description of a source element (alias, GUID, ID or name) with a target identifier in
 * the local vault, and finds the matching property in a transferred object. GetProperty tries the
 * description's keys in a fixed order and returns the first match, so an earlier key always wins
 * over a later one.
 */
using MFiles.VAF.Configuration;
using System;
using System.Linq;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Mapping;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Mapping
{  
    public class VaultStructureElementMapping
    {
        /// <summary>
        /// Desscribes atrributes of the object in a remote M-Files vault
        /// Based on these reflects the properties of the lodal vault, that will replace the remote ones
        /// </summary>
        public VaultStructureElementMapping(MappingSource source, MFIdentifier target)
        {
            Source = source;
            Target = target;
        }
        
        /// <summary>
        /// Converts the configuration's source description into the mapping-side MappingSource.
        /// </summary>
        public VaultStructureElementMapping(ExtensionKit.Modules.DataTransfer.Config.Mapping.MappingSource source, MFIdentifier target)
        {
            Source = new MappingSource(source);
            Target = target;
        }

        /// <summary>
        /// A null config still yields a mapping: Target becomes null and a null source is passed to
        /// MappingSource.
        /// </summary>
        public VaultStructureElementMapping(PropertyMapping config)
        {
            Source = new MappingSource(config?.Source);
            Target = config?.Target;
        }

        public MappingSource Source { get; set; }

        public MFIdentifier Target { get; set; }

        public DTProperty GetProperty(DTObject source)
        {
            // Without a source description or a property collection there is nothing to match, so
            // null is returned.
            if (Source == null || source?.Properties == null)
                return null;

            // Alias is tried first. For example, with alias "A" and ID 5 both set, a property
            // whose alias is "A" is returned even if key "5" also exists.
            if (!string.IsNullOrWhiteSpace(Source.Alias))
            {
                var prop = source.Properties.Values.FirstOrDefault(p => p?.Alias == Source.Alias);
                if (prop != null)
                    return prop;
            }
            if (!string.IsNullOrWhiteSpace(Source.Guid))
            {
                var prop = source.Properties.Values.FirstOrDefault(p => p?.Guid == Source.Guid);
                if (prop != null)
                    return prop;
            }
            // The ID step reads the Properties dictionary by key, using the ID as text, so ID 1020
            // finds the entry under key "1020".
            if (Source.Id.HasValue)
            {
                var prop = source.Properties.Values.FirstOrDefault(p => p?.Id == Source.Id);
                if (source.Properties.ContainsKey(Source.Id.ToString()))
                    return source.Properties[Source.Id.ToString()];
            }
            // Name is compared last, by exact, case-sensitive string equality.
            if (!string.IsNullOrWhiteSpace(Source.Name))
            {
                var prop = source.Properties.Values.FirstOrDefault(p => p?.Name == Source.Name);
                if (prop != null)
                    return prop;
            }

            // Null is returned when none of the set keys matched a property.
            return null;
        }
    }
}
