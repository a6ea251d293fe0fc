/*
 * Carries a success flag and error text, and a new instance starts as successful with no error.
 */
namespace Fenleno.ExtensionKit.Common.Bindings
{
    public class OutputBinding
    {
        public bool Success { get; set; }
        public string Error { get; set; }

        public OutputBinding()
        {
            Success = true;
            Error = null;
        }
    }
}
