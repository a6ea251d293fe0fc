namespace Fenleno.ExtensionKit.VAF.Config.CalculatedProperties
{
    public enum Mode
    {
        /// <summary>
        /// Execute for related parent and children - calculate parent based on child values OR vice versa.
        /// </summary>
        ParentChildren,
        /// <summary>
        /// Executes only for single object and properties on it.
        /// </summary>
        SingleObject
    }
}
