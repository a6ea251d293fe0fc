// Stand-in for the vault structure reference attributes of MFiles.VAF.Configuration ([MFPropertyDef],
// [MFClass], ...): they say which kind of vault element an MFIdentifier member refers to, and whether it
// may be empty. The configuration host resolves the members against the vault using them.
using System;
using MFilesAPI;

namespace MFiles.VAF.Configuration
{
	/// <summary>Common base: the kind of element and whether it may stay empty.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public abstract partial class MFIdentifierAttributeBase : Attribute
	{
		public bool AllowEmpty { get; set; } = true;
		public bool Required { get; set; }
		/// <summary>The element type the identifier refers to.</summary>
	}

	/// <summary>Property definition reference.</summary>
	public partial class MFPropertyDefAttribute : MFIdentifierAttributeBase
	{
		public MFDataType[] Datatypes { get; set; }
		/// <summary>Object type / value list the property must refer to (int, or an MFBuiltIn... value).</summary>
		public object ObjectType { get; set; }
	}

	/// <summary>Class reference.</summary>
	public partial class MFClassAttribute : MFIdentifierAttributeBase
	{
		public object ObjectType { get; set; }
	}

	/// <summary>Object type reference.</summary>
	public partial class MFObjTypeAttribute : MFIdentifierAttributeBase
	{
	}

	/// <summary>Value list reference.</summary>
	public partial class MFValueListAttribute : MFIdentifierAttributeBase
	{
	}

	/// <summary>Workflow reference.</summary>
	public partial class MFWorkflowAttribute : MFIdentifierAttributeBase
	{
		public string RefMember { get; set; }
	}

	/// <summary>Workflow state reference.</summary>
	public partial class MFStateAttribute : MFIdentifierAttributeBase
	{
		public string RefMember { get; set; }
	}

	/// <summary>State transition reference.</summary>
	public partial class MFStateTransitionAttribute : MFIdentifierAttributeBase
	{
		public string RefMember { get; set; }
	}

	/// <summary>Value list item reference; ValueList is the list's id.</summary>
	public partial class MFValueListItemAttribute : MFIdentifierAttributeBase
	{
		public int ValueList { get; set; }
	}

	/// <summary>A sub-structure reference (for instance a workflow's states) filtered by another member.</summary>
	public partial class MFSubstructureReferenceAttribute : JsonConfEditorAttribute
	{
		public string FilterReferencePath { get; set; }
	}

}
