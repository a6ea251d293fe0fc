using Fenleno.VaultTranslate.Base;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Text
{
    /// <summary>
    /// The concatenate function.
    /// </summary>
    /// <seealso cref="Fenleno.ExtensionKit.VAF.Common.Functions.Text.TextFunction" />
    public class Concatenate : TextFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Concatenate"/> class.
        /// </summary>
        /// <param name="separator">The separator.</param>
        public Concatenate(string separator) : base(separator) { }

        /// <summary>
        /// Modifies the specified input.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>The result.</returns>
        public override string Modify(string input)
        {
            // Null becomes empty text so that joining with the separator never fails on a missing
            // value; all other text is returned unchanged.
            return input ?? string.Empty;
        }
    }
}
