/*
 * Adds one serialized setting to the shared advanced module settings: the property expression
 * type, which the configuration editor shows as optional with Complex preselected. Its help text
 * links the three choices to how much placeholder expansion an expression needs.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.VAF.Helpers.Common.Extensions;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Config
{
    [DataContract]
    public class AdvancedModuleSettings : Common.Config.Common.AdvancedModuleSettings
    {
        /// <summary>
        /// Backing field with no initializer, so a newly constructed instance holds the enum's
        /// default value. The Complex default is only declared to the configuration editor.
        /// </summary>
        private PropertyReferencingType expressionType;

        /// <summary>
        /// The Name given here, spaces included, is the key under which the value is stored.
        /// Changing it stops existing configurations from loading their value, while renaming the
        /// property does not.
        /// </summary>
        [DataMember(Order = 1, Name = "Property expression type")]
        [JsonConfEditor(Label = "Expression type", 
            IsRequired = false,
            DefaultValue = PropertyReferencingType.Complex,
            HelpText = "Property referencing type can be used to further control expression " +
                "capabilities and expansion. \nSelect Complex property expression type if expression uses " +
                "advanced functionality of placeholder editor (transitive referencing, " +
                "properties from object's history, keywords other than ObjID and ObjVer). " +
                "\nSelect Simple property expression type in order to improve performance when " +
                "using only top-level properties and ObjID or ObjVer keywords in expression. " +
                "\nSelect None property expression type in order to further improve performance if " +
                "not using any properties or placeholders in expression.")]
        public PropertyReferencingType ExpressionType { get => expressionType; set => expressionType = value; }
    }
}
