// Stand-in for MFiles.VAF.Configuration.AdminConfigurations: the request context of a configuration
// call and the custom commands a vault application offers (run from dashboard buttons).
using System;
using System.Collections.Generic;
using MFilesAPI;

namespace MFiles.VAF.Configuration.AdminConfigurations
{
	/// <summary>What a configuration request knows about its caller.</summary>
	public interface IConfigurationRequestContext
	{
		Vault Vault { get; }
		/// <summary>Id of the user that made the request (-1 if none).</summary>
		int CurrentUserID { get; }
	}

	/// <summary>A plain request context.</summary>
	public partial class ConfigurationRequestContext : IConfigurationRequestContext
	{
		public ConfigurationRequestContext() { }
		public ConfigurationRequestContext(Vault vault, int currentUserId = -1) { Vault = vault; CurrentUserID = currentUserId; }
		public Vault Vault { get; set; }
		public int CurrentUserID { get; set; } = -1;
	}

	/// <summary>What a command asks the client to do after it ran.</summary>
	public partial class ClientOperations
	{
		public List<ClientDirective> Directives { get; } = new List<ClientDirective>();

		public void RefreshDashboard(string dashboardId = null) => Directives.Add(new ClientDirective("RefreshDashboard", dashboardId));
		public void ShowMessage(string message) => Directives.Add(new ClientDirective("ShowMessage", message));
		public void ReloadDomain() => Directives.Add(new ClientDirective("ReloadDomain", null));
	}

	/// <summary>One directive to the client.</summary>
	public partial class ClientDirective
	{
		public ClientDirective(string name, string argument) { Name = name; Argument = argument; }
		public string Name { get; }
		public string Argument { get; }
		public override string ToString() => Argument == null ? Name : Name + ": " + Argument;
	}

	/// <summary>Style of a command button.</summary>
	public enum CommandButtonStyle
	{
		Default = 0,
		Primary = 1,
		Secondary = 2,
		Link = 3
	}

	/// <summary>Where a command is shown.</summary>
	public interface ICommandLocation
	{
		int Priority { get; }
	}

	/// <summary>The button bar of the configuration page.</summary>
	public partial class ButtonBarCommandLocation : ICommandLocation
	{
		public ButtonBarCommandLocation(int priority = 0, CommandButtonStyle style = CommandButtonStyle.Default) { Priority = priority; Style = style; }
		public int Priority { get; }
		public CommandButtonStyle Style { get; }
	}

	/// <summary>The context menu of a configuration domain.</summary>
	public partial class DomainMenuCommandLocation : ICommandLocation
	{
		public DomainMenuCommandLocation(int priority = 0) { Priority = priority; }
		public int Priority { get; }
	}

	/// <summary>A custom command of the application: runs Execute when the client asks for its ID.</summary>
	public partial class CustomDomainCommand
	{
		public string ID { get; set; }
		public string DisplayName { get; set; }
		public string HelpText { get; set; }
		public string ConfirmMessage { get; set; }
		/// <summary>Whether the client waits for the command to end.</summary>
		public bool Blocking { get; set; }
		public List<ICommandLocation> Locations { get; set; } = new List<ICommandLocation>();
		public Action<IConfigurationRequestContext, ClientOperations> Execute { get; set; }

		/// <summary>Runs the command and returns what it asks the client to do.</summary>
		public ClientOperations Run(IConfigurationRequestContext context)
		{
			var operations = new ClientOperations();
			Execute?.Invoke(context, operations);
			return operations;
		}

		public override string ToString() => $"{ID} ({DisplayName})";
	}
}
