/*
 * A number value that can be stepped up or down by string steps.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Numbering
{
    public interface INumbering
    {
        object Value { get; }

        void Increment(params string[] step);

        void Decrement(params string[] step);
    }
}
