/*
 * Extends the VAF license content with three string fields (issuer, the party it was issued on
 * behalf of, and Guid), each marked [DataMember] so they are serialized along with the base
 * content.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF
{
    public class License : LicenseContentBase
    {
        private string _issuedBy;
        private string _onBehalfOf;
        private string _guid;

        [DataMember]
        public string IssuedBy
        {
            get { return this._issuedBy; }
            set { this._issuedBy = value; }
        }

        [DataMember]
        public string OnBehalfOf
        {
            get { return this._onBehalfOf; }
            set { this._onBehalfOf = value; }
        }

        [DataMember]
        public string Guid
        {
            get { return this._guid; }
            set { this._guid = value; }
        }
    }
}
