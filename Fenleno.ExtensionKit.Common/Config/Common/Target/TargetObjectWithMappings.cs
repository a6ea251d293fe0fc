/*
 * Extends TargetObject with a list of property setters, serialised under the name "Properties",
 * that state which properties to copy to the located targets. All inherited settings for finding
 * targets stay as they are.
 */
using System.Collections.Generic;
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
using Fenleno.ExtensionKit.Common.Config.Common.Automation;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.SearchOrCondition;
using Fenleno.ExtensionKit.Common.Config.Common.Validation;
using Fenleno.ExtensionKit.Common.Util;
using Fenleno.ExtensionKit.ConfigurationMapper;
using Fenleno.VAF.Helpers.Core;

namespace Fenleno.ExtensionKit.Common.Config.Common.Target
{
    [DataContract]
    public class TargetObjectWithMappings : TargetObject
	{
        /// <summary>
        /// Order 11 places this member after the inherited members, which use orders 0 to 5.
        /// </summary>
        [DataMember(Order = 11, Name = "Properties")]
        [JsonConfEditor(ChildName = "Property setter", HelpText = "Properties to copy.")]
        public virtual IEnumerable<PropertySetterWithUpdateBehavior> Mappings
        {
            get { return _mappings; }
            set { _mappings = value; }
        }
        /// <summary>
        /// Starts as an empty list, so a freshly constructed instance enumerates nothing rather
        /// than null. The setter can still assign null.
        /// </summary>
        private IEnumerable<PropertySetterWithUpdateBehavior> _mappings = new List<PropertySetterWithUpdateBehavior>();
    }

}
