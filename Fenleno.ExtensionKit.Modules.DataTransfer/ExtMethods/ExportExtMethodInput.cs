/*
 * Carries a rule name and an object version as input to an export extension method.
 */
using Fenleno.ExtensionKit.Common.ExtMethods;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.ExtMethods
{
    public class ExportExtMethodInput
    {
        public string Rule { get; set; }

        public ObjectVersion Data { get; set; }

        public ExportExtMethodInput()
        {
        }

        public ExportExtMethodInput(string rule, ObjVerEx data)
        {
            Rule = rule;

            // A null ObjVerEx leaves Data null instead of being converted.
            Data = data is null ? null : new ObjectVersion(data);
        }
    }
}
