/*
 * Result of an execute-and-commit call. Error is null unless set, and Modifications starts false.
 */
namespace Fenleno.ExtensionKit.Common.ExtensionMethods
{
    public class ExecuteAndCommitExtMethodOutput
    {
        private string error;
        public string Error { get { return this.error; } set { this.error = value; } }

        private bool modifications = false;
        public bool Modifications { get { return this.modifications; } set { this.modifications = value; } }
    }
}
