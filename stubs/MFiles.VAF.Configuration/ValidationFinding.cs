// Stand-in for MFiles.VAF.Configuration.ValidationFinding: one problem found when a configuration is
// validated (its kind, the element it concerns, the message).
using System;

namespace MFiles.VAF.Configuration
{
	/// <summary>Kinds of validation findings, least severe first.</summary>
	public enum ValidationFindingType
	{
		Info = 0,
		Hint = 1,
		Warning = 2,
		Error = 3,
		RequiredFieldMissing = 4,
		Exception = 5
	}

	/// <summary>One finding of a configuration validation.</summary>
	public partial class ValidationFinding
	{
		public ValidationFinding() { }

		public ValidationFinding(ValidationFindingType problemType, string affectedProperty, string validationErrorMessage)
		{
			Type = problemType;
			Context = affectedProperty;
			Message = validationErrorMessage;
		}

		public ValidationFinding(ValidationFindingType type, string context, string message, object source = null)
			: this(type, context, message)
		{
			Source = source;
		}

		public ValidationFindingType Type { get; set; }
		/// <summary>The element (rule, property, section...) the finding concerns.</summary>
		public string Context { get; set; }
		public string Message { get; set; }
		/// <summary>The object the finding was made on, if any.</summary>
		public object Source { get; set; }
		/// <summary>Path of the element in the configuration, if known.</summary>
		public string Path { get; set; }

		public string Title => Context;
		public string Text => Message;
		public bool IsError => Type == ValidationFindingType.Error || Type == ValidationFindingType.RequiredFieldMissing || Type == ValidationFindingType.Exception;

		public override string ToString() => $"{Type}: {(string.IsNullOrEmpty(Context) ? "" : Context + ": ")}{Message}";
	}
}
