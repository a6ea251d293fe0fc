/*
 * Describes an object to create: its type, its property values, optional source files, optional
 * creation configuration and the SFD flag.
 */
using System;
using System.Collections.Generic;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.VaultModifications
{
    public partial class ObjectForCreation
    {
        public int Type {get; set;}
        public PropertyValues Properties {get; set;}
        public SourceObjectFiles Files {get; set;}
        public bool SFD {get; set;}
        public object CreationConfiguration {get; set;}

    public ObjectForCreation(int type, PropertyValues properties, SourceObjectFiles files = null, object creationConfiguration = null, bool? sfd = null)
        {
            Type = type;
            Properties = properties ?? throw new ArgumentNullException(nameof(properties), "Properties must be set");
            Files = files;
            CreationConfiguration = creationConfiguration;
            // When no sfd value is given, SFD is true only for a document with exactly one file;
            // for example, type Document with Files.Count 1 gives true, Files.Count 2 or null
            // Files gives false.
            SFD = sfd ?? (Type == (int) MFBuiltInObjectType.MFBuiltInObjectTypeDocument && Files?.Count == 1);
        }
    
        /// <summary>
        /// This overload does not set SFD or CreationConfiguration, so they keep their defaults of
        /// false and null.
        /// </summary>
        public ObjectForCreation(int type, IEnumerable<PropertyValue> properties, SourceObjectFiles files = null)
        {
            Type = type;
            if (properties == null) throw new ArgumentNullException(nameof(properties), "Properties must be set");
            
            var propVals = new PropertyValuesClass();

            foreach (var prop in properties)
            {
                // Index -1 appends each value to the end, so the order of the input sequence is
                // kept.
                propVals.Add(-1, prop);
            }

            Properties = propVals;
            Files = files;

        }
    }
}
