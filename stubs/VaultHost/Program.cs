// VaultHost: the server's part, as a console program. Loads a vault structure and objects from a JSON file,
// creates the VaultApplication, installs and starts it, hands it a configuration JSON file, validates it and
// runs a JSON script of operations, printing the objects, task queues and messages that result.
//   mono VaultHost.exe vault.json config.json script.json
// The application class is loaded by name from Fenleno.ExtensionKit.dll (beside VaultHost.exe); when it is
// missing the host says so and exits with code 2.
using System;
using System.IO;
using System.Linq;
using MFilesAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenleno.VaultHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: VaultHost vault.json config.json [script.json]");
                return 2;
            }
            try
            {
                return new Host(Console.Out).Run(File.ReadAllText(args[0]), File.ReadAllText(args[1]),
                    args.Length > 2 ? File.ReadAllText(args[2]) : "[]");
            }
            catch (ApplicationNotFoundException e)
            {
                Console.Error.WriteLine("VaultHost: no vault application to start: " + e.Message);
                return 2;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("VaultHost failed: " + e);
                return 1;
            }
        }
    }

    /// <summary>Runs one vault, one application, one configuration and one script (also used by the test).</summary>
    public class Host
    {
        private readonly TextWriter output;
        private readonly System.Collections.Generic.SortedSet<(int Type, int ID)> objects = new System.Collections.Generic.SortedSet<(int Type, int ID)>();
        /// <summary>Other vaults on the server (vault.json "otherVaults"), each with the objects the host has seen in it.</summary>
        private readonly System.Collections.Generic.Dictionary<Vault, System.Collections.Generic.SortedSet<(int Type, int ID)>> otherVaults =
            new System.Collections.Generic.Dictionary<Vault, System.Collections.Generic.SortedSet<(int Type, int ID)>>();
        /// <summary>Print every vault event as it is raised (script step "verbose").</summary>
        public bool Verbose { get; set; }
        public Vault Vault { get; private set; }
        public HostedApplication Application { get; private set; }

        public Host(TextWriter output) { this.output = output; }

        public int Run(string vaultJson, string configJson, string scriptJson)
        {
            var application = HostedApplication.Load();
            var vaultSpec = JObject.Parse(vaultJson);
            Vault = LoadAndRegister(vaultSpec, objects);
            foreach (JObject other in VaultLoader.Items(vaultSpec, "otherVaults"))
            {
                var seen = new System.Collections.Generic.SortedSet<(int Type, int ID)>();
                otherVaults[LoadAndRegister(other, seen)] = seen;
            }
            PrintObjects();

            Application = application;
            Application.InstallAndStart(Vault, output);
            output.WriteLine("Application installed and started.");

            ApplyConfiguration(configJson);

            foreach (JObject step in JArray.Parse(scriptJson))
                RunStep(step);
            return 0;
        }

        /// <summary>Loads a vault on its server ("server", default localhost) with the users' login passwords ("password").</summary>
        private Vault LoadAndRegister(JObject spec, System.Collections.Generic.SortedSet<(int Type, int ID)> seen)
        {
            var vault = VaultLoader.Load(spec);
            var server = (string)spec["server"] ?? "localhost";
            MFilesServerApplication.RegisterVault(vault, server);
            foreach (JObject u in VaultLoader.Items(spec, "users"))
                if (u["password"] != null)
                    MFilesServerApplication.SetLoginAccountPassword((string)u["login"], (string)u["password"], server);
            vault.VaultEvent += (s, e) =>
            {
                if (e.ObjVer != null && e.ObjVer.ID > 0) seen.Add((e.ObjVer.Type, e.ObjVer.ID));
                if (Verbose) output.WriteLine($"  [event] {e.EventType} {Describe(e.ObjVer)}");
            };
            foreach (JObject o in VaultLoader.Items(spec, "objects"))
                VaultLoader.CreateObject(vault, o);
            output.WriteLine($"Vault '{vault.Name}' {vault.GetGUID()} loaded.");
            return vault;
        }

        private void ApplyConfiguration(string configJson)
        {
            var findings = Application.ApplyConfiguration(configJson).ToList();
            output.WriteLine($"Configuration applied; validation: {findings.Count} finding(s).");
            foreach (var f in findings)
                output.WriteLine("  " + f);
        }

        public void RunStep(JObject step)
        {
            var op = ((string)step["op"] ?? "").ToLowerInvariant();
            output.WriteLine($"> {op} {step.ToString(Formatting.None)}");
            try
            {
                switch (op)
                {
                    case "verbose":
                        Verbose = (bool?)step["on"] ?? true;
                        break;
                    case "login":
                        // The script changes user by assigning the vault's CurrentLoggedInUserID
                        // directly. In the M-Files API that property is read-only and the user is
                        // fixed by the login session that opened the vault, so there a different
                        // user needs a new login.
                        Vault.CurrentLoggedInUserID = (int)step["user"];
                        break;
                    case "create":
                        var created = VaultLoader.CreateObject(Vault, step);
                        output.WriteLine($"  created {Describe(created.ObjVer)}");
                        break;
                    case "modify":
                        var objVer = Latest(step);
                        var changed = Vault.ObjectPropertyOperations.SetProperties(objVer, ToValues(step["properties"] as JObject));
                        output.WriteLine($"  modified {Describe(changed.ObjVer)}");
                        break;
                    case "checkout":
                        Vault.ObjectOperations.CheckOut(ObjId(step));
                        break;
                    case "checkin":
                        Vault.ObjectOperations.CheckIn(Vault.ObjectOperations.GetLatestObjVer(ObjId(step), true));
                        break;
                    case "state":
                        var state = new ObjectVersionWorkflowState();
                        state.State.SetValue(MFDataType.MFDatatypeLookup, VaultLoader.StateId(Vault, step["state"]));
                        if (step["workflow"] != null)
                            state.Workflow.SetValue(MFDataType.MFDatatypeLookup, (int)step["workflow"]);
                        var moved = Vault.ObjectPropertyOperations.SetWorkflowStateEx(Latest(step), state);
                        output.WriteLine($"  state changed {Describe(moved.ObjVer)}");
                        break;
                    case "delete":
                        Vault.ObjectOperations.DeleteObject(ObjId(step));
                        break;
                    case "config":
                        ApplyConfiguration(step["configuration"].ToString());
                        break;
                    case "validate":
                        foreach (var f in Application.ValidateConfiguration())
                            output.WriteLine("  " + f);
                        break;
                    case "runqueues":
                        output.WriteLine($"  {Application.RunTaskQueues(output)} task(s) run.");
                        break;
                    case "extensionmethod":
                        var result = Vault.ExtensionMethodOperations.ExecuteVaultExtensionMethod((string)step["name"],
                            step["input"]?.Type == JTokenType.String ? (string)step["input"] : step["input"]?.ToString(Formatting.None) ?? "");
                        output.WriteLine("  output: " + result);
                        break;
                    case "dashboard":
                        output.WriteLine(Application.Dashboard());
                        break;
                    case "objects":
                        PrintObjects();
                        break;
                    case "queues":
                        Application.PrintQueues(output);
                        break;
                    default:
                        output.WriteLine("  unknown operation");
                        break;
                }
            }
            catch (Exception e)
            {
                output.WriteLine($"  error: {e.GetType().Name}: {e.Message}");
            }
            Application.PrintMessages(output);
        }

        private PropertyValues ToValues(JObject properties)
        {
            var values = new PropertyValues();
            foreach (var p in VaultLoader.Properties(Vault, properties))
                values.Add(-1, p);
            return values;
        }

        private ObjID ObjId(JObject step)
        {
            var id = new ObjID();
            id.SetIDs((int?)step["objectType"] ?? 0, (int)step["id"]);
            return id;
        }

        private ObjVer Latest(JObject step) => Vault.ObjectOperations.GetLatestObjVer(ObjId(step), true);

        /// <summary>Prints every object the host has seen (loaded, created by the script or by the application).</summary>
        public void PrintObjects()
        {
            output.WriteLine("Objects:");
            PrintObjects(Vault, objects);
            foreach (var other in otherVaults)
            {
                output.WriteLine($"Objects in '{other.Key.Name}':");
                PrintObjects(other.Key, other.Value);
            }
        }

        private void PrintObjects(Vault vault, System.Collections.Generic.SortedSet<(int Type, int ID)> seen)
        {
            foreach (var (type, id) in seen)
            {
                try
                {
                    var objId = new ObjID();
                    objId.SetIDs(type, id);
                    var objVer = vault.ObjectOperations.GetLatestObjVer(objId, true);
                    var ovp = vault.ObjectOperations.GetObjectVersionAndProperties(objVer);
                    output.WriteLine($"  {Describe(objVer)} '{ovp.VersionData.Title}'{(ovp.VersionData.ObjectCheckedOut ? " (checked out)" : "")}{(ovp.VersionData.Deleted ? " (deleted)" : "")}");
                    foreach (PropertyValue p in ovp.Properties)
                        output.WriteLine($"      {p.PropertyDef,5} = {p.TypedValue.DisplayValue}");
                }
                catch (Exception e)
                {
                    output.WriteLine($"  ({type}-{id}) {e.Message}");
                }
            }
        }

        private static string Describe(ObjVer v) => v == null ? "" : $"({v.Type}-{v.ID}-{v.Version})";
    }
}
