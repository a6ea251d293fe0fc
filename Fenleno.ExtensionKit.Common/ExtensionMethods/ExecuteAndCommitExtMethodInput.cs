/*
 * Plain data holder naming a module and rule, plus two object versions in string form and an
 * execution context.
 */
namespace Fenleno.ExtensionKit.Common.ExtensionMethods
{
    public class ExecuteAndCommitExtMethodInput
    {
        private string moduleName;
        public string ModuleName { get { return this.moduleName; } set { this.moduleName = value; } }

        private string ruleName;
        public string RuleName { get { return this.ruleName; } set { this.ruleName = value; } }

        /// <summary>
        /// Object versions travel here as strings, so the caller formats and parses them; this
        /// class does no conversion.
        /// </summary>
        private string sourceObjVerString;
        public string SourceObjVerString { get { return this.sourceObjVerString; } set { this.sourceObjVerString = value; } }

        private string vaultSearchObjVerString;
        public string VaultSearchObjVerString { get { return this.vaultSearchObjVerString; } set { this.vaultSearchObjVerString = value; } }

        private ExecutionContext executionContext;
        public ExecutionContext ExecutionContext { get { return this.executionContext; } set { this.executionContext = value; } }
    }
}
