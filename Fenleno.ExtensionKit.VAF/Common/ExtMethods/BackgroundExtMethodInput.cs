/*
 * Pairs a method name with its input, both held as strings. The parameterless constructor leaves
 * both null, and the other stores the arguments as given.
 */
namespace Fenleno.ExtensionKit.VAF.Common.ExtMethods
{
    public class BackgroundExtMethodInput
    {
        public string ExtMethodName { get; set; }
        public string ExtMethodInput { get; set; }

        public BackgroundExtMethodInput()
        {

        }

        public BackgroundExtMethodInput(string extMethodName, string extMethodInput)
        {
            ExtMethodName = extMethodName;
            ExtMethodInput = extMethodInput;
        }
    }
}
