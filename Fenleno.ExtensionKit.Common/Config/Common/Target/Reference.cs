/*
 * Holds a serialisable configuration pair: an optional lookup or multi-select lookup property, and
 * the behaviour to use when that property is a multi-select lookup and gets updated. Both members
 * are plain get/set wrappers over backing fields with no checks, and the behaviour falls back to
 * Append.
 */
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Core;
using MFiles.VAF.Extensions;
using MFiles.VAF.Extensions.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Fenleno.ExtensionKit.Common.Actions.ModifyMetadata;
using Fenleno.ExtensionKit.Common.Util;
using Fenleno.ExtensionKit.ConfigurationMapper;
using Fenleno.VAF.Helpers.Core;

namespace Fenleno.ExtensionKit.Common.Config.Common.Target
{
    [DataContract]
    public class Reference
    {
        /// <summary>
        /// Backing field for Property. The setter stores whatever it is given, including null,
        /// which the editor permits since the property is neither required nor non-empty.
        /// </summary>
        private MFIdentifier _property;
        [DataMember(Order = 1, Name = "Property")]
        [MFPropertyDef(Datatypes = new[] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup }, AllowEmpty = true, Required = false)]
        public MFIdentifier Property
        {
            get 
            { 
                return _property; 
            }
            set 
            { 
                _property = value; 
            }
        }
        [DataMember(Order = 2, Name = "MultiSelectLookupBehaviour")]
        [JsonConfEditor(Label = "Multi select lookup behaviour", HelpText = "If property is multi select lookup, defines how it is updated.", IsRequired = false, DefaultValue = MultiSelectLookupAndTextBehaviour.Append)]
        public MultiSelectLookupAndTextBehaviour MultiSelectLookupBehaviour
        {
            get { return _multiSelectLookupBehaviour; }
            set { _multiSelectLookupBehaviour = value; }
        }

        /// <summary>
        /// The initialiser gives Append to objects built through the constructor. The editor's
        /// DefaultValue names the same value, so both paths start out alike.
        /// </summary>
        private MultiSelectLookupAndTextBehaviour _multiSelectLookupBehaviour = MultiSelectLookupAndTextBehaviour.Append;
    }
}
