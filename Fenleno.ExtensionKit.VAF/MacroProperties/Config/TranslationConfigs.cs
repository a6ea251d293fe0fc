/*
 * Subclasses the shared translation service and storage settings only to attach attributes to
 * their properties. JsonConfEditor gives each property an editor label, help text and sometimes a
 * default. DataMember fixes its serialized name and order. Each override only forwards to the base
 * property, so the base types keep all state and nothing is changed or checked here.
 */
using MFiles.VAF.Configuration;
using Fenleno.VaultTranslate.Framework;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.MacroProperties.Config
{
	/// <summary>
	/// Service configuration extension for JSON editing.
	/// </summary>
	[DataContract]
	public class ServiceConfigurationExt : ServiceConfiguration
	{
		/// <summary>
		/// The default is the enum's zero value, default(ServiceType), used when the editor has no
		/// Type set.
		/// </summary>
		[JsonConfEditor(Label = "Type", HelpText = "Translation service type.", DefaultValue = default(ServiceType))]
		[DataMember(Order = 1, Name = "Type")]
		public override ServiceType Type
		{
			get => base.Type;
			set => base.Type = value;
		}

		/// <summary>
		/// Serialized after Type because of its higher Order.
		/// </summary>
		[JsonConfEditor(Label = "Security Key", HelpText = "Optional security key for translation service.")]
		[DataMember(Order = 2, Name = "SecurityKey")]
		public override string SecurityKey
		{
			get => base.SecurityKey;
			set => base.SecurityKey = value;
		}
	}

	/// <summary>
	/// Storage configuration extension for JSON editing.
	/// </summary>
	[DataContract]
	public class StorageConfigurationExt : StorageConfiguration
	{
		/// <summary>
		/// DataMember orders are only compared with each other, so starting at 2 still serializes
		/// Type, ConnectionString, Table in that order.
		/// </summary>
		[JsonConfEditor(Label = "Type", HelpText = "Storage type.", DefaultValue = default(StorageType))]
		[DataMember(Order = 2, Name = "Type")]
		public override StorageType Type
		{
			get => base.Type;
			set => base.Type = value;
		}

		[JsonConfEditor(Label = "ConnectionString", HelpText = "Database to use for storage.")]
		[DataMember(Order = 3, Name = "ConnectionString")]
		public override string ConnectionString
		{
			get => base.ConnectionString;
			set => base.ConnectionString = value;
		}

		[JsonConfEditor(Label = "Table", HelpText = "Table to store translations into.")]
		[DataMember(Order = 4, Name = "Table")]
		public override string Table
		{
			get => base.Table;
			set => base.Table = value;
		}
	}

}
