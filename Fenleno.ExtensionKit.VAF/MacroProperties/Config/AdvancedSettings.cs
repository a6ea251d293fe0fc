/*
 * Holds the serialized expression-type choice for a macro property rule's advanced options and
 * gives it value equality, so two instances are equal exactly when their ExpressionType values
 * match. The JSON configuration editor shows the field with Complex as its default, and the
 * equality members let instances be compared by content rather than by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Config
{
    [DataContract]
    public class AdvancedSettings : IEquatable<AdvancedSettings>
    {
        /// <summary>
        /// The serialized key is the Name with spaces, "Property expression type", so changing Name
        /// changes the key that saved configuration must carry.
        /// </summary>
        [DataMember(Order = 1, Name = "Property expression type")]
        [JsonConfEditor(Label = "Expression type", IsRequired = false, DefaultValue = PropertyReferencingType.Complex, HelpText = "Property referencing type can be used to further control expression capabilities and expansion. \n" +
            "Select Complex property expression type if expression uses advanced functionalities of placeholder editor (transitive referencing, properties from object's history, keywords other than ObjID and ObjVer). \n" +
            "Select Simple property expression type in order to improve performance when using only top-level properties and ObjID or ObjVer keywords in expression. \n" +
            "Select None property expression type in order to further improve performance if not using any properties or placeholders in expression.")]
        public PropertyReferencingType ExpressionType { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as AdvancedSettings);
        }

        /// <summary>
        /// A null other yields false; otherwise ExpressionType alone decides.
        /// </summary>
        public bool Equals(AdvancedSettings other)
        {
            return other != null &&
                   ExpressionType == other.ExpressionType;
        }

        public override int GetHashCode()
        {
            // Adding the enum's hash to a fixed seed gives equal instances, which share an
            // ExpressionType, equal hashes, matching Equals.
            return -28965461 + ExpressionType.GetHashCode();
        }

        public static bool operator ==(AdvancedSettings left, AdvancedSettings right)
        {
            // The default comparer treats two nulls as equal and a single null as unequal before
            // it calls Equals, so either operand may be null.
            return EqualityComparer<AdvancedSettings>.Default.Equals(left, right);
        }

        public static bool operator !=(AdvancedSettings left, AdvancedSettings right)
        {
            return !(left == right);
        }
    }
}
