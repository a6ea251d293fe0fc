/*
 * Connection string variant that replaces the inherited Database selector with an ExcelDatabase
 * choice; only system administrators can change it, and vault administrators can view it.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    [DataContract]
    public class ExcelConnectionString : ConnectionString
	{
		[SecurityAttribute(ChangeBy = SecurityAttribute.UserLevel.SystemAdmin, ViewBy = SecurityAttribute.UserLevel.VaultAdmin)]
		[DataMember(Order = 0, Name = "DatabaseType")]
		[JsonConfEditor(IsRequired = false, DefaultValue = ExcelDatabase.SqlServer, Label = "Database", HelpText = "Type of sql database to connect to.")]
		public ExcelDatabase DatabaseType { get; set; }

		/// <summary>
		/// IgnoreDataMember keeps the base Database value out of serialization, so DatabaseType is
		/// the only database selector that is stored.
		/// </summary>
		[IgnoreDataMember]
		public override Database Database { get; set; }
    }
}
