// Stand-in for MFiles.VAF.Core.ConfigurableVaultApplicationBase<T> and MFiles.VAF's
// SecureConfigurationManager<T>: the configuration (a JSON string, read with Newtonsoft.Json, which
// honours [DataContract]/[DataMember]) is handed in by the host or read from the vault's named value
// storage, validated (ValidationFinding list) and pushed to the application (OnConfigurationUpdated).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using Newtonsoft.Json;

namespace MFiles.VAF
{
    /// <summary>Where the configuration JSON is stored: named value storage (configuration values) namespace + key.</summary>
    public partial class SecureConfigurationManager<TSecureConfiguration> where TSecureConfiguration : class, new()
    {
        public SecureConfigurationManager(string @namespace, string key, SecurityAttribute.UserLevel userLevel = SecurityAttribute.UserLevel.VaultAdmin, object options = null)
        {
            Namespace = @namespace; Key = key ?? "configuration"; UserLevel = userLevel;
        }
        public string Namespace { get; }
        public string Key { get; }
        public SecurityAttribute.UserLevel UserLevel { get; }

        public string LoadJson(Vault vault)
        {
            var nv = vault.NamedValueStorageOperations.GetNamedValues(MFNamedValueType.MFConfigurationValue, Namespace);
            return nv.Contains(Key) ? nv[Key] as string : null;
        }
        public void SaveJson(Vault vault, string json)
        {
            var nv = vault.NamedValueStorageOperations.GetNamedValues(MFNamedValueType.MFConfigurationValue, Namespace);
            nv[Key] = json;
            vault.NamedValueStorageOperations.SetNamedValues(MFNamedValueType.MFConfigurationValue, Namespace, nv);
        }
        public static TSecureConfiguration Deserialize(string json)
            => string.IsNullOrWhiteSpace(json) ? new TSecureConfiguration()
               : JsonConvert.DeserializeObject<TSecureConfiguration>(json, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace }) ?? new TSecureConfiguration();
        public static string Serialize(TSecureConfiguration c) => JsonConvert.SerializeObject(c, Formatting.Indented);
    }
}

namespace MFiles.VAF.Core
{
    public abstract partial class ConfigurableVaultApplicationBase<TSecureConfiguration> : VaultApplicationBase
        where TSecureConfiguration : class, new()
    {
        private SecureConfigurationManager<TSecureConfiguration> configurationManager;

        /// <summary>The current configuration (never null after start).</summary>
        public TSecureConfiguration Configuration { get; protected set; }
        /// <summary>The JSON the current configuration came from.</summary>
        public string ConfigurationJson { get; private set; }
        public bool ConfigurationIsValid { get; private set; } = true;
        public List<ValidationFinding> LastValidationFindings { get; } = new List<ValidationFinding>();
        public MetadataStructureValidator MetadataStructureValidator { get; protected set; } = new MetadataStructureValidator();
        public int ValidationRecursionLimit { get; set; } = 10;

        public virtual string GetID() => GetType().FullName;
        public virtual string GetName(IConfigurationRequestContext context) => ApplicationDefinition.Name;

        protected SecureConfigurationManager<TSecureConfiguration> ConfigurationManager => configurationManager ??= GetConfigurationManager();
        protected virtual SecureConfigurationManager<TSecureConfiguration> GetConfigurationManager()
            => new SecureConfigurationManager<TSecureConfiguration>(GetType().FullName, "configuration");

        // ----- lifecycle -----
        public override void StartOperations(Vault vaultPersistent)
        {
            PermanentVault = vaultPersistent ?? throw new ArgumentNullException(nameof(vaultPersistent));
            if (Configuration == null)
            {
                string json = null;
                try { json = ConfigurationManager.LoadJson(vaultPersistent); } catch (Exception) { json = null; }
                LoadConfiguration(json);
            }
            base.StartOperations(vaultPersistent);
        }

        /// <summary>
        /// Host: starts the application on the vault with a configuration JSON (null: the one stored in the
        /// vault's named value storage, or an empty configuration). Returns the configuration's validation findings.
        /// </summary>
        public virtual List<ValidationFinding> Start(Vault vault, string configurationJson = null)
        {
            PermanentVault = vault ?? throw new ArgumentNullException(nameof(vault));
            var findings = configurationJson != null ? SetConfiguration(configurationJson) : new List<ValidationFinding>();
            StartOperations(vault);
            return findings;
        }

        private void LoadConfiguration(string json)
        {
            Configuration = SecureConfigurationManager<TSecureConfiguration>.Deserialize(json);
            ConfigurationJson = json;
        }

        /// <summary>
        /// Host: hands a configuration JSON to the application (like saving it in M-Files Admin):
        /// validates it, stores it in named value storage, makes it current and calls OnConfigurationUpdated.
        /// Returns the validation findings. Throws JsonException on malformed JSON.
        /// </summary>
        public virtual List<ValidationFinding> SetConfiguration(string json)
        {
            var newConfig = SecureConfigurationManager<TSecureConfiguration>.Deserialize(json);
            var findings = ValidateConfiguration(newConfig);
            var old = Configuration;
            Configuration = newConfig;
            ConfigurationJson = json;
            ConfigurationIsValid = !findings.Any(IsError);
            if (PermanentVault != null) ConfigurationManager.SaveJson(PermanentVault, json ?? "");
            if (IsStarted)
            {
                OnConfigurationUpdated(old, ConfigurationIsValid, true);
                OnConfigUpdate(PermanentVault, newConfig, old);
            }
            return findings;
        }

        /// <summary>Host: validates a configuration JSON without applying it.</summary>
        public virtual List<ValidationFinding> ValidateConfiguration(string json) => ValidateConfiguration(SecureConfigurationManager<TSecureConfiguration>.Deserialize(json));

        public virtual List<ValidationFinding> ValidateConfiguration(TSecureConfiguration config)
        {
            var findings = new List<ValidationFinding>();
            var vault = PermanentVault;
            try
            {
                if (vault != null)
                {
                    ValidateConfigurationAttributes(vault, config, out var r);
                    findings.AddRange(r?.Findings ?? new List<ValidationFinding>());
                }
            }
            catch (Exception e) { findings.Add(new ValidationFinding(ValidationFindingType.Exception, "Configuration", e.Message)); }
            try { findings.AddRange((CustomValidation(vault, config) ?? Enumerable.Empty<ValidationFinding>()).Where(f => f != null)); }
            catch (Exception e) { findings.Add(new ValidationFinding(ValidationFindingType.Exception, "Configuration", e.Message)); }
            try { findings.AddRange((Validate(config) ?? Enumerable.Empty<ValidationFinding>()).Where(f => f != null)); }
            catch (Exception e) { findings.Add(new ValidationFinding(ValidationFindingType.Exception, "Configuration", e.Message)); }
            LastValidationFindings.Clear();
            LastValidationFindings.AddRange(findings);
            return findings;
        }

        private static bool IsError(ValidationFinding f) => f != null && (f.Type == ValidationFindingType.Error || f.Type == ValidationFindingType.Exception || f.Type == ValidationFindingType.RequiredFieldMissing);

        protected override void StartApplication()
        {
            base.StartApplication();
        }

        // ----- hooks -----
        protected virtual void OnConfigurationUpdated(TSecureConfiguration oldConfiguration, bool isValid, bool updateExternals) { }
        protected virtual void OnConfigUpdate(Vault vault, TSecureConfiguration configuration, TSecureConfiguration oldConfiguration) { }
        protected virtual IEnumerable<ValidationFinding> CustomValidation(Vault vault, TSecureConfiguration config) => Enumerable.Empty<ValidationFinding>();
        protected virtual IEnumerable<ValidationFinding> Validate(TSecureConfiguration configuration) => Enumerable.Empty<ValidationFinding>();

        protected virtual bool ValidateConfigurationAttributes(Vault vault, TSecureConfiguration config, out ValidationResultForValidation result)
        {
            result = new ValidationResultForValidation();
            if (MetadataStructureValidator == null || vault == null) return true;
            return MetadataStructureValidator.ValidateItem(vault, GetID(), config, result, null, ValidationRecursionLimit);
        }
        protected virtual ValidationResultBase ValidateMetadataStructure(Vault vault)
        {
            var result = new ValidationResultForValidation();
            MetadataStructureValidator?.ValidateItem(vault, GetType().FullName, this, result, null, ValidationRecursionLimit);
            return result;
        }
        /// <summary>Host: validates the application's own metadata references.</summary>
        public ValidationResultBase ValidateMetadata() => ValidateMetadataStructure(PermanentVault);

        // ----- admin / dashboard -----
        public virtual IEnumerable<CustomDomainCommand> GetCommands(IConfigurationRequestContext context) => new List<CustomDomainCommand>();

        /// <summary>The dashboard HTML (the host prints it).</summary>
        public virtual string GetDashboardContent(IConfigurationRequestContext context)
        {
            var status = License?.LicenseStatus ?? MFApplicationLicenseStatus.MFApplicationLicenseStatusNotInstalled;
            return "<h2>" + WebUtility.HtmlEncode(GetName(context) + " " + ApplicationDefinition.Version) + "</h2>"
                 + "<p>Licence: " + WebUtility.HtmlEncode(status.ToString()) + "</p>";
        }
        /// <summary>Host: the dashboard for a default request context.</summary>
        public string GetDashboardHtml() => GetDashboardContent(new ConfigurationRequestContext(PermanentVault));
    }
}
