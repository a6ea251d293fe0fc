/*
 * Carries a rule name and a string payload as input to an import extension method; the constructor
 * stores both unchanged.
 */
namespace Fenleno.ExtensionKit.Modules.DataTransfer.ExtMethods
{
    public class ImportExtMethodInput
    {
        public string Rule { get; set; }

        public string Data { get; set; }

        public ImportExtMethodInput()
        {
        }

        public ImportExtMethodInput(string rule, string data)
        {
            Rule = rule;

            Data = data;
        }
    }
}
