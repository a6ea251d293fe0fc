/*
 * Lists the kinds of target a Word integration can use, and M-Files is the only one.
 */
using MFiles.VAF;
using MFiles.VAF.Configuration;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Config
{   
    public enum WordIntegrationTargetType
    {

        /// <summary>
        /// Serializes as the text "MFiles", and being zero it is also the enum's default value.
        /// </summary>
        [EnumMember( Value = "MFiles" )]
        MFiles = 0
    }
}
