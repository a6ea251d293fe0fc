/*
 * Carries a method name and its input string as two settable properties, filled either one by one
 * or through the two-argument constructor.
 */
namespace Fenleno.ExtensionKit.Common.ExtMethods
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
