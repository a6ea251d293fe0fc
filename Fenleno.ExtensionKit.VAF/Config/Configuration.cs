/*
 * Holds the vault application's whole configuration as one data-contract object, with one property
 * for each feature module's settings section, plus the application mode, environments, advanced
 * settings and logging. Each property is a plain get/set over a backing field. Most sections start
 * as fresh instances, so a new object exposes empty sections rather than nulls; the mode and
 * environments sections do not. The DataMember names and orders fix the keys and sequence under
 * which sections are stored, and the JsonConfEditor labels fix what the configuration editor
 * shows. The logging section is also handed out through IConfigurationWithLoggingConfiguration, so
 * code holding the configuration through that interface can reach it.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonEditor;
using MFiles.VAF.Extensions.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties.Config;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Config;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.EmailNotifications.Config;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config;
using Fenleno.ExtensionKit.Modules.ExtendedAssignments.Config;
using Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates.Config;
using Fenleno.ExtensionKit.Modules.ExtendedPermissions.Config;
using Fenleno.ExtensionKit.VAF.Config.ExtensionMethods;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Config;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Config;
using Fenleno.ExtensionKit.Modules.Orchestrator.Config;
using Fenleno.ExtensionKit.Modules.PropertyBuilder.Config;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Config;
using Fenleno.ExtensionKit.Modules.PropertyOperations.Config;
using Fenleno.ExtensionKit.Modules.Reporting.Config;
using Fenleno.ExtensionKit.Modules.SqlIntegration.Config;
using Fenleno.ExtensionKit.Modules.Validator.Config;
using Fenleno.ExtensionKit.Modules.Versioning.Config;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config;
using Fenleno.ExtensionKit.Modules.WordWriter.Config;
using Fenleno.ExtensionKit.VAF.Config.Connections;
using Fenleno.ExtensionKit.VAF.Orchestrator.Configuration;
using Fenleno.VAF.Logging.Configuration;

namespace Fenleno.ExtensionKit.VAF.Config
{
	/// <summary>
	/// Configuration for the application extension.
	/// </summary>
	[DataContract]
	public class Configuration : IConfigurationWithLoggingConfiguration
	{
		/// <summary>
		/// Backing field for the application mode; unlike most sections it has no initializer, so
		/// it holds its type's default value until it is set or loaded from stored settings.
		/// </summary>
		private UserType _userType;
		/// <summary>
		/// Stored under the key "ApplicationMode" rather than the property name. It shares Order 0
		/// with Environments, and the data contract convention sorts members of equal order by
		/// name, so ApplicationMode comes first. Hidden keeps it out of the editor, but it is still
		/// stored and loaded.
		/// </summary>
		[DataMember(Order = 0, Name = "ApplicationMode")]
		[JsonConfEditor(Label = "ApplicationMode", IsRequired = false, Hidden = true)]
		public UserType UserType
		{
			get { return _userType; }
			set { _userType = value; }
		}

		/// <summary>
		/// No initializer here, so Environments is null on a new instance until it is assigned or
		/// loaded; code reading it must allow for null, unlike the module sections below.
		/// </summary>
		private EnvironmentsConfiguration _environments;

		[DataMember( Order = 0, Name = "Environments" )]
		[JsonConfEditor( Label = "Environments", IsRequired = false )]
		public EnvironmentsConfiguration Environments
		{
			get { return _environments; }
			set { _environments = value; }
		}

		/// <summary>
		/// The orchestrator section is the generic module configuration closed over the VAF-layer
		/// OrchestratedRule type, so rules stored here are read as that type. Names are written in
		/// full because this class is itself called Configuration, and an unqualified Configuration
		/// would bind to it.
		/// </summary>
		private Fenleno.ExtensionKit.Modules.Orchestrator.Config.Configuration<Fenleno.ExtensionKit.VAF.Orchestrator.Configuration.OrchestratedRule> _orchestrator = new Fenleno.ExtensionKit.Modules.Orchestrator.Config.Configuration<Fenleno.ExtensionKit.VAF.Orchestrator.Configuration.OrchestratedRule>();

		/// <summary>
		/// Order 1 places the orchestrator directly after the two Order-0 members and before every
		/// module section.
		/// </summary>
		[DataMember(Order = 1, Name = "Orchestrator")]
		[JsonConfEditor(Label = "Orchestrator", IsRequired = false)]
		public Fenleno.ExtensionKit.Modules.Orchestrator.Config.Configuration<Fenleno.ExtensionKit.VAF.Orchestrator.Configuration.OrchestratedRule> Orchestrator
		{
			get { return _orchestrator; }
			set { _orchestrator = value; }
		}

		/// <summary>
		/// The shorter Modules.X forms resolve by searching outward from this namespace to
		/// Fenleno.ExtensionKit.Modules. Adding a namespace named Modules under
		/// Fenleno.ExtensionKit.VAF or its Config namespace would make them bind there first.
		/// </summary>
		private Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates.Config.Configuration _extendedObjectTemplates = new Modules.ExtendedObjectTemplates.Config.Configuration();

		/// <summary>
		/// The key "AdvancedTemplates" differs from both the property name and the label. Stored
		/// settings are matched by this key, so renaming it would stop existing saved values from
		/// loading into this property. The Label only affects the editor and can change freely.
		/// </summary>
		[DataMember( Order = 2, Name = "AdvancedTemplates" )]
		[JsonConfEditor( IsRequired = false, Label = "Object Templates" )]
		public Modules.ExtendedObjectTemplates.Config.Configuration ExtendedObjectTemplates
		{
			get { return _extendedObjectTemplates; }
			set { _extendedObjectTemplates = value; }
		}

		/// <summary>
		/// Field names like this one are never stored, because only members marked DataMember are
		/// serialized, so fields can be renamed without touching saved settings.
		/// </summary>
		private Fenleno.ExtensionKit.Modules.PropertyCalculations.Config.Configuration _calculatedProperties = new Modules.PropertyCalculations.Config.Configuration();

		/// <summary>
		/// Stored as "CalculatedProperties" though exposed as PropertyCalculations. Orders rise in
		/// steps of ten, so a new section can take an unused number between neighbours without
		/// renumbering the rest, as AutoStateTransition does with 31 between 30 and 40.
		/// </summary>
		[DataMember( Order = 10, Name = "CalculatedProperties" )]
		[JsonConfEditor( Label = "Property Calculations", IsRequired = false )]
		public Modules.PropertyCalculations.Config.Configuration PropertyCalculations
		{
			get { return _calculatedProperties; }
			set { _calculatedProperties = value; }
		}

		private Fenleno.ExtensionKit.Modules.PropertyOperations.Config.Configuration _copyProperties = new Modules.PropertyOperations.Config.Configuration();

		/// <summary>
		/// Stored as "CopyProperties", the key to keep if the PropertyOperations property is
		/// renamed.
		/// </summary>
		[DataMember( Order = 20, Name = "CopyProperties" )]
		[JsonConfEditor( Label = "Property Operations", IsRequired = false )]
		public Modules.PropertyOperations.Config.Configuration PropertyOperations
		{
			get { return _copyProperties; }
			set { _copyProperties = value; }
		}

		private Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.Configuration _documentApproval = new Modules.DocumentProcessing.Config.Configuration();

		/// <summary>
		/// Stored as "DocumentApproval" while labelled Document Processing; saved settings depend
		/// on the key, not the label.
		/// </summary>
		[DataMember( Order = 30, Name = "DocumentApproval" )]
		[JsonConfEditor( Label = "Document Processing", IsRequired = false )]
		public Modules.DocumentProcessing.Config.Configuration DocumentProcessing
		{
			get { return _documentApproval; }
			set { _documentApproval = value; }
		}

		private Fenleno.ExtensionKit.Modules.AutoStateTransition.Config.Configuration _autoStateTransition = new Modules.AutoStateTransition.Config.Configuration();

		[DataMember(Order = 31, Name = "AutoStateTransition")]
		[JsonConfEditor(Label = "Auto State Transition", IsRequired = false)]
		public Modules.AutoStateTransition.Config.Configuration AutoStateTransition
		{
			get { return _autoStateTransition; }
			set { _autoStateTransition = value; }
		}

		private Fenleno.ExtensionKit.Modules.EmailNotifications.Config.Configuration _enhancedEmailNotifications = new Modules.EmailNotifications.Config.Configuration();

		[DataMember( Order = 40, Name = "EmailNotifications" )]
		[JsonConfEditor( Label = "E-mail Notifications", IsRequired = false )]
		public Modules.EmailNotifications.Config.Configuration EmailNotifications
		{
			get { return _enhancedEmailNotifications; }
			set { _enhancedEmailNotifications = value; }
		}

		private Fenleno.ExtensionKit.Modules.ExtendedAssignments.Config.Configuration _extendedAssignments = new Modules.ExtendedAssignments.Config.Configuration();

		[DataMember( Order = 50, Name = "ExtendedAssignments" )]
		[JsonConfEditor( Label = "Extended Assignments", IsRequired = false )]
		public Modules.ExtendedAssignments.Config.Configuration ExtendedAssignments
		{
			get { return _extendedAssignments; }
			set { _extendedAssignments = value; }
		}

		private Fenleno.ExtensionKit.Modules.ExtendedPermissions.Config.Configuration _extendedPermissions = new Modules.ExtendedPermissions.Config.Configuration();

		[DataMember( Order = 55, Name = "ExtendedPermissions" )]
		[JsonConfEditor( IsRequired = false, Label = "Extended Permissions" )]
		public Modules.ExtendedPermissions.Config.Configuration ExtendedPermissions
		{
			get { return _extendedPermissions; }
			set { _extendedPermissions = value; }
		}

		private Fenleno.ExtensionKit.Modules.AutoProperties.Config.Configuration _autoProperties = new Modules.AutoProperties.Config.Configuration();

		/// <summary>
		/// Stored as "MacroProperties" and labelled Extended Auto Properties.
		/// AutoNumberingProperties takes 61 so it sorts directly after this section.
		/// </summary>
		[DataMember( Order = 60, Name = "MacroProperties" )]
		[JsonConfEditor( Label = "Extended Auto Properties", IsRequired = false )]
		public Modules.AutoProperties.Config.Configuration AutoProperties
		{
			get { return _autoProperties; }
			set { _autoProperties = value; }
		}

		private Fenleno.ExtensionKit.Modules.AutoNumberingProperties.Config.Configuration _autoNumbering = new Modules.AutoNumberingProperties.Config.Configuration();

		[DataMember( Order = 61, Name = "AutoNumberingProperties" )]
		[JsonConfEditor( Label = "Auto Numbering Properties", IsRequired = false )]
		public Modules.AutoNumberingProperties.Config.Configuration AutoNumberingProperties
		{
			get { return _autoNumbering; }
			set { _autoNumbering = value; }
		}

		private Fenleno.ExtensionKit.Modules.ObjectCreator.Config.Configuration _objectCreator = new Modules.ObjectCreator.Config.Configuration();

		[DataMember( Order = 70, Name = "ObjectCreator" )]
		[JsonConfEditor( Label = "Object Creation", IsRequired = false )]
		public Modules.ObjectCreator.Config.Configuration ObjectCreator
		{
			get { return _objectCreator; }
			set { _objectCreator = value; }
		}

		private Fenleno.ExtensionKit.Modules.PropertyBuilder.Config.Configuration _propertyBuilder = new Fenleno.ExtensionKit.Modules.PropertyBuilder.Config.Configuration();

		[DataMember( Order = 80, Name = "PropertyBuilder" )]
		[JsonConfEditor( Label = "Property Builder", IsRequired = false )]
		public Fenleno.ExtensionKit.Modules.PropertyBuilder.Config.Configuration PropertyBuilder
		{
			get { return _propertyBuilder; }
			set { _propertyBuilder = value; }
		}

		private Fenleno.ExtensionKit.Modules.Validator.Config.Configuration _validation = new Modules.Validator.Config.Configuration();

		/// <summary>
		/// The property is Validator but the stored key is "Validation"; code refers to the
		/// property, while saved settings use the key.
		/// </summary>
		[DataMember( Order = 90, Name = "Validation" )]
		[JsonConfEditor( Label = "Validation", IsRequired = false )]
		public Modules.Validator.Config.Configuration Validator
		{
			get { return _validation; }
			set { _validation = value; }
		}

		private Fenleno.ExtensionKit.Modules.SqlIntegration.Config.Configuration _sqlIntegration = new Modules.SqlIntegration.Config.Configuration();

		[DataMember( Order = 100, Name = "SqlIntegration" )]
		[JsonConfEditor( Label = "SQL Integration", IsRequired = false )]
		public Fenleno.ExtensionKit.Modules.SqlIntegration.Config.Configuration SqlIntegration
		{
			get { return _sqlIntegration; }
			set { _sqlIntegration = value; }
		}

		private Fenleno.ExtensionKit.Modules.HttpIntegration.Config.Configuration _httpIntegration = new Modules.HttpIntegration.Config.Configuration();

		[DataMember( Order = 110, Name = "HttpIntegration" )]
		[JsonConfEditor( Label = "HTTP Integration", IsRequired = false )]
		public Modules.HttpIntegration.Config.Configuration HttpIntegration
		{
			get { return _httpIntegration; }
			set { _httpIntegration = value; }
		}

		private Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.Configuration _excelIntegration = new Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.Configuration();

		/// <summary>
		/// Orders 111 to 115 fit the Excel, Word and extension-method sections between
		/// HttpIntegration at 110 and Versioning at 120. The label "Excel Reader" is display text
		/// only.
		/// </summary>
		[DataMember(Order = 111, Name = "ExcelIntegration")]
		[JsonConfEditor(Label = "Excel Reader", IsRequired = false)]
		public Modules.ExcelIntegration.Config.Configuration ExcelIntegration
		{
			get { return _excelIntegration; }
			set { _excelIntegration = value; }
		}

		private Fenleno.ExtensionKit.Modules.ExcelWriter.Config.Configuration _excelWriter = new Modules.ExcelWriter.Config.Configuration();

		[DataMember( Order = 112, Name = "ExcelWriter" )]
		[JsonConfEditor( Label = "Excel Writer", IsRequired = false )]
		public Modules.ExcelWriter.Config.Configuration ExcelWriter
		{
			get { return _excelWriter; }
			set { _excelWriter = value; }
		}

		private Fenleno.ExtensionKit.Modules.WordIntegration.Config.Configuration _wordIntegration = new Fenleno.ExtensionKit.Modules.WordIntegration.Config.Configuration();

		[DataMember(Order = 113, Name = "WordIntegration")]
		[JsonConfEditor(Label = "Word Reader", IsRequired = false)]
		public Modules.WordIntegration.Config.Configuration WordIntegration
		{
			get { return _wordIntegration; }
			set { _wordIntegration = value; }
		}

		private Fenleno.ExtensionKit.Modules.WordWriter.Config.Configuration _wordWriter = new Modules.WordWriter.Config.Configuration();

		[DataMember( Order = 114, Name = "WordWriter" )]
		[JsonConfEditor( Label = "Word Writer", IsRequired = false )]
		public Modules.WordWriter.Config.Configuration WordWriter
		{
			get { return _wordWriter; }
			set { _wordWriter = value; }
		}

		/// <summary>
		/// Unlike the other sections, this type comes from the VAF layer's own ExtensionMethods
		/// namespace, so it is written in full.
		/// </summary>
		private Fenleno.ExtensionKit.VAF.Config.ExtensionMethods.Configuration _extensionMethods = new Fenleno.ExtensionKit.VAF.Config.ExtensionMethods.Configuration();

		[DataMember( Order = 115, Name = "ExtensionMethods" )]
		[JsonConfEditor( Label = "Extension Methods", IsRequired = false )]
		public Fenleno.ExtensionKit.VAF.Config.ExtensionMethods.Configuration ExtensionMethods
		{
			get { return _extensionMethods; }
			set { _extensionMethods = value; }
		}

		private Fenleno.ExtensionKit.Modules.Versioning.Config.Configuration _versioning = new Modules.Versioning.Config.Configuration();

		[DataMember( Order = 120, Name = "Versioning" )]
		[JsonConfEditor( Label = "Versioning", IsRequired = false )]
		public Modules.Versioning.Config.Configuration Versioning
		{
			get { return _versioning; }
			set { _versioning = value; }
		}

		private Fenleno.ExtensionKit.Modules.Reporting.Config.Configuration _reporting = new Modules.Reporting.Config.Configuration();

		/// <summary>
		/// Stored as "ExtendedReporting" and labelled Reporting.
		/// </summary>
		[DataMember( Order = 130, Name = "ExtendedReporting" )]
		[JsonConfEditor( Label = "Reporting", IsRequired = false )]
		public Modules.Reporting.Config.Configuration ExtendedReporting
		{
			get { return _reporting; }
			set { _reporting = value; }
		}

		private Fenleno.ExtensionKit.Modules.DataTransfer.Config.Configuration _dataTransfer = new Modules.DataTransfer.Config.Configuration();

		[DataMember( Order = 140, Name = "DataTransfer" )]
		[JsonConfEditor( Label = "Data Transfer", IsRequired = false )]
		public Modules.DataTransfer.Config.Configuration DataTransfer
		{
			get { return _dataTransfer; }
			set { _dataTransfer = value; }
		}

		private Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Configuration _vaultToVaultSync = new Modules.VaultToVaultSync.Config.Configuration();

		[DataMember( Order = 150, Name = "VaultToVaultSync" )]
		[JsonConfEditor( Label = "Vault to Vault", IsRequired = false )]
		public Modules.VaultToVaultSync.Config.Configuration VaultToVaultSync
		{
			get { return _vaultToVaultSync; }
			set { _vaultToVaultSync = value; }
		}

		private AdvancedSettings _advancedSettings = new AdvancedSettings();

		/// <summary>
		/// Order 1000 keeps advanced settings after every module section, provided new module
		/// orders stay below it.
		/// </summary>
		[DataMember(Order = 1000, Name = "AdvancedSettings") ]
		[JsonConfEditor(Label = "Advanced settings", IsRequired = false)]
		public AdvancedSettings AdvancedSettings
		{
			get { return _advancedSettings; }
			set { _advancedSettings = value; }
		}

		private ExtendedLoggingConfiguration _extendedLogging = new ExtendedLoggingConfiguration();

		/// <summary>
		/// The Security attribute limits both viewing and changing this section to system
		/// administrators. Unlike the other sections, its JsonConfEditor sets no IsRequired.
		/// </summary>
		[DataMember(Order = 1100, Name = "VafLogging")]
		[JsonConfEditor(Label = "Logging")]
		[Security(ChangeBy = SecurityAttribute.UserLevel.SystemAdmin, ViewBy = SecurityAttribute.UserLevel.SystemAdmin)]
		public ExtendedLoggingConfiguration VafLogging
		{
			// The getter returns the field as is; if null is assigned here,
			// GetLoggingConfiguration below returns null too.
			get { return _extendedLogging; }
			set { _extendedLogging = value; }
		}

		/// <summary>
		/// Explicit interface implementation: it can be called only through an
		/// IConfigurationWithLoggingConfiguration reference, not on Configuration directly. It
		/// returns the same instance as VafLogging, so a change made through either is seen by
		/// both. It compiles because ExtendedLoggingConfiguration converts implicitly to
		/// ILoggingConfiguration.
		/// </summary>
		MFiles.VAF.Configuration.Logging.ILoggingConfiguration IConfigurationWithLoggingConfiguration.GetLoggingConfiguration()
		{
			return VafLogging;
		}
	}
}
