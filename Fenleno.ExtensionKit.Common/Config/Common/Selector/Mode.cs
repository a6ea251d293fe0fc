namespace Fenleno.ExtensionKit.Common.Config.Common.Selector
{
    /// <summary>
    /// Represents operation mode for <see cref="SelectorConfig"/>
    /// </summary>
    public enum Mode
    {
        /// <summary>
        /// Specify custom object.
        /// </summary>
        CustomObject = 0,

        /// <summary>
        /// Default calculated object to used - the object on which rule is run.
        /// </summary>
        SourceObject = 1,

        /// <summary>
        /// Specify reference.
        /// </summary>
        Reference = 2,

        /// <summary>
        /// Every object in a view.
        /// </summary>
        AllObjectsInView = 3
    }

    /// <summary>
    /// Represents representation of the given file.
    /// </summary>
    public enum FileRepresentation
    {
        /// <summary>
        /// Base64 encoded string representation.
        /// </summary>
        Base64 = 0,

        /// <summary>
        /// string representation.
        /// </summary>
        String = 1
    }
}
