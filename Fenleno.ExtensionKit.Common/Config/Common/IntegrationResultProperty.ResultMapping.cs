// The result-mapping settings that SqlIntegrations (Fenleno.ExtensionKit.Common.Sql), SqlIntegrationModule (Fenleno.ExtensionKit.Modules.SqlIntegration)
// and HttpSettings (Fenleno.ExtensionKit.Modules.HttpIntegration) read from an integration result property.
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Integrations;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    public partial class IntegrationResultProperty
    {
        /// <summary>
        /// Virtual, like the next two members, so derived settings classes can override it while
        /// keeping the serialized name.
        /// </summary>
        [DataMember(Name = "ResultType")]
        public virtual MFilesPropertyType ResultType { get; set; }

        [DataMember(Name = "ResultObjectType")]
        public virtual MFIdentifier ResultObjectType { get; set; }

        [DataMember(Name = "ResultObjectClass")]
        public virtual MFIdentifier ResultObjectClass { get; set; }

        /// <summary>
        /// From here on the members are not virtual.
        /// </summary>
        [DataMember(Name = "ResultObjectProperty")]
        public MFIdentifier ResultObjectProperty { get; set; }

        /// <summary>
        /// The Name values are the serialized keys, so renaming a property alone keeps saved
        /// configuration readable.
        /// </summary>
        [DataMember(Name = "MapObjectLookupBy")]
        public ObjectLookupResultTypeExt MapObjectLookupBy { get; set; }

        [DataMember(Name = "MapValueListLookupBy")]
        public ValueListLookupResultType MapValueListLookupBy { get; set; }

        /// <summary>
        /// Missing from saved configuration, this and CreateIfNotExists read as false.
        /// </summary>
        [DataMember(Name = "ThrowIfAnyItemNotFound")]
        public bool ThrowIfAnyItemNotFound { get; set; }

        /// <summary>
        /// No default is set here, so a configuration without it yields 0.
        /// </summary>
        [DataMember(Name = "SearchTimeout")]
        public int SearchTimeout { get; set; }

        [DataMember(Name = "CreateIfNotExists")]
        public bool CreateIfNotExists { get; set; }
    }
}
