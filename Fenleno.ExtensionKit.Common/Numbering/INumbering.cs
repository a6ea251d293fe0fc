using System.Xml.Serialization;

namespace Fenleno.ExtensionKit.Common.Numbering
{
    public interface INumbering
    {
        /// <summary>
        /// An object, because the value's shape differs by numbering type.
        /// </summary>
        object Value { get; }

        /// <summary> Generate an incremented version of this numbering.</summary>
        /// <param name="args">Specific numbering arguments to decide how to increment. Pass 1 for Simple, 1 for Two Part, (0,1 or 2) for Semantic</param>
        void Increment(params string[] args);

        /// <summary> Generate a decremented version of this numbering</summary>
        /// <param name="args">Specific numbering arguments to decide how to decrement. Pass 1 for Simple, 1 for Two Part, (0,1 or 2) for Semantic</param>
        void Decrement(params string[] args);
    }
}
