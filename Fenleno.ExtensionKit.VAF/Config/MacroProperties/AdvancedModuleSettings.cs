/*
 * Extends the common advanced module settings with a property expression type, which the editor
 * defaults to Complex.
 */
using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;

namespace Fenleno.ExtensionKit.VAF.Config.MacroProperties
{
    /// <summary>
    /// The Common. prefix on the base type is required because this class shares its simple name,
    /// AdvancedModuleSettings, with its base.
    /// </summary>
    [DataContract]    
    public class AdvancedModuleSettings : Common.AdvancedModuleSettings
    {
        private PropertyReferencingType expressionType;

        /// <summary>
        /// The DataMember name contains spaces, so the serialized key is "Property expression type"
        /// and stored configuration must use that exact key.
        /// </summary>
        [DataMember(Order = 1, Name = "Property expression type")]
        [JsonConfEditor(Label = "Expression type", IsRequired = false, DefaultValue = PropertyReferencingType.Complex, HelpText = "Property referencing type can be used to further control expression capabilities and expansion. \nSelect Complex property expression type if expression uses advanced functionality of placeholder editor (transitive referencing, properties from object's history, keywords other than ObjID and ObjVer). \nSelect Simple property expression type in order to improve performance when using only top-level properties and ObjID or ObjVer keywords in expression. \nSelect None property expression type in order to further improve performance if not using any properties or placeholders in expression.")]
        public PropertyReferencingType ExpressionType { get => expressionType; set => expressionType = value; }
    }
}
