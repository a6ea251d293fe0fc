/*
 * Describes one classification target: the M-Files class whose name is sent to the model as a
 * label, paired with a description the model uses to recognise documents of that class.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config.Services
{
	[DataContract]
	[JsonConfEditor(NameMember = "Class")]
	public class FoundryImlClassDefinition
	{
		/// <summary>
		/// AllowEmpty lets an entry be saved with no class chosen. NameMember on the type titles
		/// each list entry by this class.
		/// </summary>
		[DataMember(Order = 0, Name = "Class")]
		[JsonConfEditor(Label = "M-Files class",
			IsRequired = false,
			HelpText = "The M-Files class that documents of this type will be assigned to.\nThe class name is used as the label sent to the LLM for classification.")]
		[MFClass(AllowEmpty = true)]
		public MFIdentifier Class {
			get;
			set;
		}

		/// <summary>
		/// The default is a fill-in template with bracketed placeholders. It is set both as the
		/// editor default and as the initializer, so either path starts with the template text.
		/// </summary>
		[DataMember(Order=1, Name = "Description")]
		[JsonConfEditor(Label = "Description", IsRequired = false,
			HelpText = "Describe what documents of this type look like — key characteristics, content, layout, or purpose.\nUsed for zero-shot classification: the model uses this description to identify the class even without example documents.\nMore specific descriptions improve accuracy.\nExample: 'Financial invoices received from vendors. Typically contains line items with quantities and prices, total amount due, payment terms, and supplier contact details.'",
			DefaultValue = "[Document purpose]. Typically contains [key fields/sections]. Often includes [distinguishing elements such as signatures, tables, logos, legal terms].")]
		public string Description
		{
			get;
			set;
		} = "[Document purpose]. Typically contains [key fields/sections]. Often includes [distinguishing elements such as signatures, tables, logos, legal terms].";
	}
}
