using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common
{
    // Licence fields the Document AI service factory (038) reads: the cloud service endpoints and
    // keys a licence carries, and the switch that selects the parts' own mock services. Data only;
    // the licence check itself stays in the stand-in, which never accepts a licence.
    public partial class License
    {
        [DataMember]
        public string AzureDocumentIntelligenceEndpoint { get; set; }

        [DataMember]
        public string AzureDocumentIntelligenceApiKey { get; set; }

        [DataMember]
        public string MicrosoftFoundryEndpoint { get; set; }

        [DataMember]
        public string MicrosoftFoundryTenantId { get; set; }

        [DataMember]
        public string MicrosoftFoundryClientId { get; set; }

        [DataMember]
        public string MicrosoftFoundryClientSecret { get; set; }

        [DataMember]
        public bool MockAiServices { get; set; }

        // The application a licence was issued for (041 ImlApplication compares it with
        // AdditionalApplications.ExtensionKitGuid); empty when the licence names none.
        [DataMember]
        public Guid Application { get; set; }
    }
}
