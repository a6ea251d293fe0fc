/*
 * Holds one configured view, edited as an options dropdown filled by VaultViewsProvider and stored
 * as the view ID string.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.ButtonActions
{
    public class ViewSelection
    {
        [DataMember(Order = 0, Name = "View")]
        [JsonConfEditor(Label = "View", TypeEditor = "options")]
        [ValueOptions(typeof(VaultViewsProvider))]
        public string View { get; set; }
    }
}
