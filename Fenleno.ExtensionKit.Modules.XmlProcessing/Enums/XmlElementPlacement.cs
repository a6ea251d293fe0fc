namespace Fenleno.ExtensionKit.Modules.XmlProcessing.Enums
{

	/// <summary>
	/// Where to insert the new element in the target Xml file.
    ///
    /// - AddAfterElement: New element will be added after the specified element.
    /// - AddBeforeElement: New element will be added before the specified element.
	/// - AddAsChildElement: New element will be added as a child element of the specified element.
	/// 
	/// </summary>
	public enum XmlElementPlacement
	{

        /// <summary>
        /// AddAfterElement is the first member and the editor default; the names are stored in
        /// configuration, so order and names must stay stable.
        /// </summary>
        AddAfterElement,
        AddBeforeElement,
		AddAsChildElement
	}
}
