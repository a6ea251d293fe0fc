/*
 * Names the two Xml file actions that GetActionSettings distinguishes.
 */
namespace Fenleno.ExtensionKit.Modules.XmlProcessing.Enums
{
	public enum XmlActionType
	{
        RemoveElement,
        AddElement
	}
}
