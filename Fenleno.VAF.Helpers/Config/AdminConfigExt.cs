/*
 * Hides AdminConfig.Password behind a new property carrying password-editor and serialization
 * attributes, while every read and write passes straight through to the base property.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.VAF.Helpers.Config
{
    public class AdminConfigExt : AdminConfig
    {
        // Extend the Password property
        [JsonConfEditor(Label = "Password", DefaultValue = null, ClearOnCopy = false)]
        [Security(IsPassword = true)]
        [DataMember(Name = "Password", Order = 4, IsRequired = false)]
        public new string Password
        {
            // Delegating to base keeps a single stored value, so code holding this object as an
            // AdminConfig sees the same password.
            get { return base.Password; }
            set { base.Password = value; }
        }
    }
}
