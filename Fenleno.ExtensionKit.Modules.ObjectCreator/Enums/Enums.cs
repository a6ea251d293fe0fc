namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Enums
{
    /// <summary>
    /// Kind of action the ObjectCreator module runs; Delete is configured by DeleteObject.
    /// </summary>
    public enum ActionType
    {
        Create,
        Duplicate,
        Delete
    }
    
    public enum CreateType
    {
        Manual,
        FromTemplate
    }

    /// <summary>
    /// Determines what objects should be deleted.
    /// </summary>
    public enum DeletionType
    {
        /// <summary>
        /// Delete the source object. Allowed only if ExecutionMode is Background or BackgroundTransaction.
        /// </summary>
        Source,

        /// <summary>
        /// Objects referenced by a property on source object.
        /// </summary>
        Reference,

        /// <summary>
        /// Outcome whom referenced to the source object. Can consist of multiple objects.
        /// </summary>
        VaultSearch,
        
        /// <summary>
        /// <see cref="Reference"/> but with static object.
        /// </summary>
        StaticObject,
        
        /// <summary>
        /// Delete result(s) of vault search.
        /// </summary>
        SearchResult        
    }

    /// <summary>
    /// Separate from DuplicateAction.IteratorType despite the similar name.
    /// </summary>
    public enum IteratorTypeExt
    {
        Property,
        File
    }

	/// <summary>
	/// The first copies every property except excluded ones; the second copies only the selected
	/// ones.
	/// </summary>
	public enum TemplatePropertyTransferBehaviour
	{
		CopyAllExceptExcluded,
		CopyNoneExceptSelected
	}
}
