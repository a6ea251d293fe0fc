using System;
using Fenleno.ExtensionKit.Common.ExtensionMethods;

namespace Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates
{
    /// <summary>
    /// Input for extension method.
    /// </summary>
    public class ExtendedObjectTemplatesModuleExtMethodInput
    {
        /// <summary>
        /// Rule name.
        /// </summary>
        public string Rule { get; set; }

        /// <summary>
        /// Object version.
        /// </summary>
        public ObjectVersion Object { get; set; }

        /// <summary>
        /// User id.
        /// </summary>
        public int UserID { get; set; } = -1;

        /// <summary>
        /// Parameterless constructor kept so the input can be created empty, for example by a
        /// deserializer; UserID then stays -1.
        /// </summary>
        public ExtendedObjectTemplatesModuleExtMethodInput() { }
        public ExtendedObjectTemplatesModuleExtMethodInput(string rule, MFiles.VAF.Common.ObjVerEx @object, int userID)
        {
            this.Rule = rule;
            // The rule name and user id are stored as given, while the object is wrapped in a new
            // ObjectVersion built from the ObjVerEx.
            this.Object = new ObjectVersion(@object);
            this.UserID = userID;
        }
    }
}
