/*
 * Adds issuer, on-behalf-of party, a Guid string and a user type as serialized data members to the
 * partial License built on the VAF license content base.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common
{
    public partial class License : LicenseContentBase
    {
        [DataMember]
        public string IssuedBy { get; set; }

        [DataMember]
        public string OnBehalfOf { get; set; }

        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public UserType UserType { get; set; }
    }
}
