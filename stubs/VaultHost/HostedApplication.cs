// VaultHost: what the server does with a vault application, through the public entry points of the
// MFiles.VAF stand-in only (install, start, configuration save + validation, task queues, dashboard).
// Like the server, the host loads the application by its class name from the application's assembly
// (Assembly.Load + GetType), so it compiles whether or not that class is in the build. The application is
// the real Fenleno.ExtensionKit.VAF.VaultApplication (no subclass, so its type name, configuration
// namespace and task queue ids stay those the server would use). Members of the non-generic
// VaultApplicationBase are called directly; those of ConfigurableVaultApplicationBase<TConfiguration>
// (generic over the application's configuration type) by reflection on their public signatures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using MFiles.VAF;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;

namespace Fenleno.VaultHost
{
    /// <summary>The application's assembly or class cannot be found or is not a vault application.</summary>
    public class ApplicationNotFoundException : Exception
    {
        public ApplicationNotFoundException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class HostedApplication
    {
        public const string ApplicationAssemblyName = "Fenleno.ExtensionKit";
        public const string ApplicationTypeName = "Fenleno.ExtensionKit.VAF.VaultApplication";

        public VaultApplicationBase App { get; }
        private Vault vault;

        public HostedApplication(VaultApplicationBase app) { App = app ?? throw new ArgumentNullException(nameof(app)); }

        /// <summary>Loads the application class by name from its assembly and creates it, as the server does.</summary>
        public static HostedApplication Load(string assemblyName = ApplicationAssemblyName, string typeName = ApplicationTypeName)
        {
            Assembly assembly;
            try { assembly = Assembly.Load(assemblyName); }
            catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is BadImageFormatException)
            {
                throw new ApplicationNotFoundException($"The application assembly '{assemblyName}' cannot be loaded ({e.Message}).", e);
            }
            Type type;
            try { type = assembly.GetType(typeName, false); }
            catch (Exception e) when (e is TypeLoadException || e is FileNotFoundException || e is FileLoadException)
            {
                throw new ApplicationNotFoundException($"The class '{typeName}' in '{assembly.Location}' cannot be loaded ({e.Message}).", e);
            }
            if (type == null)
                throw new ApplicationNotFoundException($"The class '{typeName}' is not in '{assembly.Location}' (it was left out of the build).");
            if (!typeof(VaultApplicationBase).IsAssignableFrom(type) || type.IsAbstract)
                throw new ApplicationNotFoundException($"The class '{typeName}' is not a vault application (no VaultApplicationBase).");
            try { return new HostedApplication((VaultApplicationBase)Activator.CreateInstance(type)); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        public void InstallAndStart(Vault vault, TextWriter output)
        {
            this.vault = vault;
            App.Install(vault);
            App.StartOperations(vault);
        }

        /// <summary>Saves the configuration as the admin would, lets the application read it, returns the validation findings.</summary>
        public IEnumerable<ValidationFinding> ApplyConfiguration(string json)
            => Call<IEnumerable<ValidationFinding>>("SetConfiguration", json) ?? new List<ValidationFinding>();

        /// <summary>Validates the current configuration again (as the admin's "validate" does).</summary>
        public IEnumerable<ValidationFinding> ValidateConfiguration()
            => Call<IEnumerable<ValidationFinding>>("ValidateConfiguration", ConfigurationJson ?? "{}") ?? new List<ValidationFinding>();

        /// <summary>The JSON the current configuration came from.</summary>
        public string ConfigurationJson => (string)Member("ConfigurationJson").GetValue(App);

        /// <summary>Runs every due task of every queue; prints each and returns how many ran.</summary>
        public int RunTaskQueues(TextWriter output)
        {
            var ran = App.ProcessTaskQueues();
            foreach (var t in ran)
                output.WriteLine($"  task {t.QueueID}/{t.TaskType} {t.TaskID}: {t.State} {t.Result} {t.Error}");
            return ran.Count;
        }

        public void PrintQueues(TextWriter output)
        {
            output.WriteLine("Task queues:");
            foreach (var t in App.TaskManager?.GetAllTasks() ?? new List<MFiles.VAF.AppTasks.ApplicationTaskInfo>())
                output.WriteLine($"  {t.QueueID}/{t.TaskType} {t.TaskID}: {t.State} {t.Result} {t.Error}");
        }

        /// <summary>Errors the After* handlers threw (they do not stop the operation); printed and cleared.</summary>
        public void PrintMessages(TextWriter output)
        {
            foreach (var e in App.HandlerErrors)
                output.WriteLine("  handler error: " + e);
            App.HandlerErrors.Clear();
        }

        public string Dashboard()
            => Call<string>("GetDashboardContent", new ConfigurationRequestContext(vault, vault.CurrentLoggedInUserID));

        // ----- reflection on the public members of ConfigurableVaultApplicationBase<TConfiguration> -----
        private PropertyInfo Member(string name)
            => App.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)
               ?? throw new MissingMemberException(App.GetType().FullName, name);

        private T Call<T>(string name, object argument)
        {
            var method = App.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == name && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(argument))
                .OrderBy(m => m.GetParameters()[0].ParameterType == argument.GetType() ? 0 : 1)
                .FirstOrDefault() ?? throw new MissingMethodException(App.GetType().FullName, name);
            try { return (T)method.Invoke(App, new[] { argument }); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }
    }
}
