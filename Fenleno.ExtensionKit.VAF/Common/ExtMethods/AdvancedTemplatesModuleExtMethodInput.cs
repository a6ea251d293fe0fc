/*
 * Carries a rule name, an object version and a user ID. The full constructor always creates
 * Object, even from a null object. The parameterless constructor leaves UserID at -1.
 */
using MFiles.VAF.Common;
using System;

namespace Fenleno.ExtensionKit.VAF.Common.ExtMethods
{
    public class AdvancedTemplatesModuleExtMethodInput
    {
        public string Rule { get; set; }
        public ObjectVersion Object { get; set; }
        public int UserID { get; set; } = -1;

        public AdvancedTemplatesModuleExtMethodInput()
        {
        }

        public AdvancedTemplatesModuleExtMethodInput(string rule, ObjVerEx @object, int userID)
        {
            Rule = rule;
            Object = new ObjectVersion(@object);
            UserID = userID;
        }
    }
}
