using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common.Calendar;
using Fenleno.ExtensionKit.Common.Config.Common.Numbering;
using Fenleno.ExtensionKit.Common.Numbering;


namespace Fenleno.ExtensionKit.Common.Config.AutoNumbering.NumberingTypes
{
	/// <summary>
	/// Represents numbering configuration for auto-number used in vault extensions.
	/// </summary>
	[DataContract]
	public abstract class AutoNumberingTypeConfig : NumberingConfig
	{
        /// <summary>
        /// Value increment of numbering.
        /// </summary>
        public abstract int ValueIncrement { get; set; }

        /// <summary>
        /// Start numbering from specified value.
        /// </summary>
		[DataMember(Order = 0, Name = "StartNumberingFrom")]
		[JsonConfEditor(Label = "Start numbering from",
			HelpText = "Value numbering should start from. \n- DefaultValue - start numbering from specified static default value \n- Vault - search for objects in vault that match specified grouping conditions and contain this numbering property and start numbering from biggest found value of property.",
			IsRequired = false,
			DefaultValue = Fenleno.ExtensionKit.Common.Config.Common.Numbering.StartNumberingFrom.DefaultValue)]
		public StartNumberingFrom StartNumberingFrom { get; set; }

		/// <summary>
		/// Only shown in the editor when StartNumberingFrom is Vault; the editor limits it to 1 to
		/// 90 seconds.
		/// </summary>
		private int _searchTimeout = 60;

		/// <summary>
		/// When StartNumberingValue - Search for highest value of property that matches grouping conditions.
		/// </summary>
		[DataMember(Order = 1, Name = "SearchTimeout")]
		[JsonConfIntegerEditor(Label = "Search timeout (sec)",
			DefaultValue = 60,
			Min = 1,
			Max = 90,
			IsRequired = false,
			HelpText = "Search timeout in seconds. Value should always be between 1 and 90 seconds. \nThis timeout is applied to search operation that retrieves max value of property from vault.",
			Hidden = true,
			ShowWhen = ".parent { ._children{.key == 'StartNumberingFrom' && .value == 'Vault'} }")]
		public int SearchTimeout { get => _searchTimeout; set => _searchTimeout = value; }

		
		/// <summary>
		/// Always search
		/// </summary>
		[DataMember(Order = 2, Name = "AlwaysSearch")]
		[JsonConfEditor(Label = "Always search",
			DefaultValue = false,
			IsRequired = false, HelpText = "Always search objects in vault when calculating value.")]
		public bool AlwaysSearch { get; set; } = false;


		/// <summary>
		/// See <see cref="NumberingConfig.IncludeDeleted" />.
		/// </summary>
		[DataMember(Order = 3, Name = "IncludeDeleted")]
		[JsonConfEditor(Label = "Include deleted objects",
			DefaultValue = false,
			IsRequired = false,
			HelpText = "Include deleted objects when searching in vault.",
			Hidden = true,
			ShowWhen = ".parent { ._children{.key == 'StartNumberingFrom' && .value == 'Vault'} }")]
		public override bool IncludeDeleted { get; set; } = false;

		/// <summary>
		/// Null when no grouping is configured; consumers must treat null and empty alike or guard
		/// against null.
		/// </summary>
		private IEnumerable<Grouping> _groupBy;

		/// <summary>
		/// Grouping conditions.
		/// </summary>
		[DataMember(Order = 9, Name = "GroupBy")]
		[JsonConfEditor(IsRequired = false, ChildName = "Grouping", Label = "Grouping", HelpText = "Grouping conditions for numbering.")]
		public override IEnumerable<Grouping> GroupBy { get => _groupBy; set => _groupBy = value; }


		/// <summary>
		/// Calculate next version number of <see cref="INumbering" />.
		/// </summary>
		/// <param name="curr"><see cref="INumbering" />-class containing current value of version.</param>
		/// <param name="obj"><see cref="ObjVerEx" />-class containing object that should be numbered.</param>
		/// <param name="prop">Numbering prop ID.</param>
		/// <returns>Returns new <see cref="INumbering" />-class.</returns>
		public virtual INumbering CalculateVersionNumber(INumbering curr, ObjVerEx obj, MFIdentifier prop)
		{
            // Public entry point; derived types change the result through CalculateNextVersion, or
            // override this to wrap it.
            return CalculateNextVersion(curr, obj, prop);
		}

        /// <summary>
        /// Calculate next version of <see cref="INumbering"/>.
        /// </summary>
        /// <param name="curr">Current value.</param>
        /// <param name="obj">Object that is being checked out.</param>
        /// <param name="prop">Numbering property.</param>
        /// <returns></returns>
		protected abstract INumbering CalculateNextVersion(INumbering curr, ObjVerEx obj, MFIdentifier prop);
	}
}
