using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using System;
using MFilesAPI;
using MFiles.VAF.Common;
using MFiles.VAF.Core;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Config;


namespace Fenleno.ExtensionKit.VAF
{
  /// <summary>
  /// Class used for backing up configuration and creating new schema.
  /// </summary>
  public class ConfigurationBackup : IConfigurationBackup
	{
    /// <summary>
    /// Configuration storage.
    /// </summary>
    protected IConfigurationStorage _storage;

    /// <summary>
    /// Type of application configuration.
    /// </summary>
    protected Type _configType;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="storage">Configuration storage.</param>
    public ConfigurationBackup(IConfigurationStorage storage, Type configType)
    {
      // Both are kept for the lifetime of the instance; every storage key is read and written
      // through this one storage object.
      this._storage = storage;
      this._configType = configType;
    }

    /// <summary>
    /// Generates JSON schema for application configuration.
    /// </summary>
    /// <returns>JSON schema.</returns>
    public Newtonsoft
      .Json
      .Schema
      .JSchema GenerateSchema()
    {
      // Any generation failure is rethrown as a single exception with the original as inner
      // exception, so callers see one error type.
      try
      {
        // Generate schema.
        Newtonsoft.Json.Schema.Generation.JSchemaGenerator jsonSchemaGenerator = new Newtonsoft.Json.Schema.Generation.JSchemaGenerator()
        {
          GenerationProviders = {
            new Newtonsoft
            .Json
            .Schema
            .Generation.StringEnumGenerationProvider(),
            new CustomTypesGenerationProvider()
          },
          SchemaPropertyOrderHandling = Newtonsoft.Json.Schema.Generation.SchemaPropertyOrderHandling.Alphabetical
        };
        return jsonSchemaGenerator.Generate(this._configType);
      }
      catch (Exception e)
      {
        throw new Exception
          ("Error generating schema for apllication configuration.", e);
      }
    }

    /// <summary>
    /// Gets application configuration from storage.
    /// </summary>
    /// <returns>Application configuration.</returns>
    public string GetConfigurationFromStorage()
    {
      // Returns null when nothing has been stored under the key yet; callers treat null as "no
      // configuration saved".
      return this._storage.GetValue(key: "configuration");
    }

    /// <summary>
    /// Gets application version from storage.
    /// </summary>
    /// <returns>Application version.</returns>
    public Version GetVersionFromStorage()
    {
      string version = this._storage.GetValue(key: "version");

      // A missing value yields null. A stored value that is not a valid version string makes
      // Version.Parse throw.
      if (version == null)
        return null;
      else
        return Version.Parse(version);
    }

    /// <summary>
    /// Gets application JSON schema from storage.
    /// </summary>
    /// <returns>Application JSON schema.</returns>
    public Newtonsoft.Json.Schema.JSchema GetSchemaFromStorage()
    {
      string schema = this._storage.GetValue(key: "schema");

      // A missing schema yields null, so the caller can generate and store a fresh one.
      if (schema == null)
        return null;
      else
        return Newtonsoft.Json.Schema.JSchema.Parse(json: schema);
    }

    /// <summary>
    /// Saves application configuration to storage.
    /// </summary>
    /// <param name="configuration">Configuration to save.</param>
    public void SetConfigurationToStorage(string configuration)
    {
      this._storage.SetValue(key: "configuration", value: configuration);
    }

    /// <summary>
    /// Saves application JSON schema to storage.
    /// </summary>
    /// <param name="schema">Schema to save.</param>
    public void SetSchemaToStorage(Newtonsoft.Json.Schema.JSchema schema)
    {
      // The schema is stored as its JSON text, which is the form later read back by JSchema.Parse.
      this._storage.SetValue(key: "schema", value: schema.ToString());
    }

    /// <summary>
    /// Saves application version to storage.
    /// </summary>
    /// <param name="appVersion">Version to save.</param>
    public void SetVersionToStorage(Version appVersion)
    {
      this._storage.SetValue(key: "version", value: appVersion.ToString());
    }
  }
  /// <summary>
	/// This class is used to handle configuration updates,
  /// when application is loading.
	/// </summary>
  public class ConfigurationUpdate : ConfigurationBackup, IConfigurationUpdate
  {
    /// <summary>
    /// Class constructor.
    /// </summary>
    /// <param name="storage">Configuration storage.</param>
    /// <param name="configType">Type of application config.</param>
    public ConfigurationUpdate(IConfigurationStorage storage, Type configType)
      : base(storage, configType)
    {
    }

    /// <summary>
    /// Tries to update config.
    /// </summary>
    /// <param name="currVersion">Version of collected configuration.</param>
    /// <returns>True if config is succesfuly updated and false otherwise.</returns>
    public bool TryUpdateConfig(Version currVersion)
    {
      // Any failure during the update is logged to the event log as a warning and reported as
      // false instead of propagating, so application loading can continue.
      try
      {
        UpdateConfig(currVersion);
      }
      catch (Exception e)
      {
        SysUtils.ReportToEventLog(e.Message, System.Diagnostics.EventLogEntryType.Warning);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Updates application configuration.
    /// </summary>
    public void UpdateConfig(Version currVersion)
    {

      // The backup step must run first: it fills in a missing version or schema and copies the old
      // configuration before anything else is written.
      Version prevVersion;
      Newtonsoft.Json.Schema.JSchema prevSchema;
      string prevConfig, newConfig = null;


      // Backup named values.
      BackupNamedValues(currVersion, out prevVersion, out prevSchema, out prevConfig);

      // Nothing to update without stored configuration.
      if (prevConfig == null)
        return;

      // Check to see if it's neccessary to update.
      if (ApplicationDefinition.Version == prevVersion)
        return;

      // The schema is only regenerated when a stored configuration exists and its version differs
      // from ApplicationDefinition.Version.
      var newSchema = GenerateSchema();
      newConfig = prevConfig;
      UpdateNamedValues(prevVersion, currVersion, prevSchema, newSchema, prevConfig, newConfig);
    }


    /// <summary>
    /// Updates schema and config in named values when needed.
    /// </summary>
    /// <param name="oldVersion">Current configuration version.</param>
    /// <param name="newVersion">New configuration version.</param>
    /// <param name="oldSchema">Old schema.</param>
    /// <param name="newSchema">New schema.</param>
    /// <param name="oldConfig">Old configuration.</param>
    /// <param name="newConfig">New configuration.</param>
    private void UpdateNamedValues(Version oldVersion, Version newVersion, Newtonsoft.Json.Schema.JSchema oldSchema, Newtonsoft.Json.Schema.JSchema newSchema, string oldConfig, string newConfig)
    {
      try
      {
        // Schemas are compared by their serialized text; writes happen only for values that
        // differ, so an unchanged key is not rewritten.
        if (newSchema.ToString() != oldSchema.ToString())
          _storage.SetValue(key: "schema", value: newSchema.ToString());

        if (newVersion != oldVersion)
          _storage.SetValue(key: "version", value: newVersion.ToString());

        if (newConfig != oldConfig)
          _storage.SetValue(key: "configuration", value: newConfig.ToString());
      }
      catch (Exception e)
      {
        // The inner exception's message is appended so the event log entry written by
        // TryUpdateConfig shows the underlying cause.
        throw new Exception("Error updating values in named value storage. " + e.Message,e);
      }
    }

    /// <summary>
    /// Backs up app configuration.
    /// </summary>
    /// <param name="currVersion">Current application version.</param>
    /// <param name="prevVersion">Previous configuration version.</param>
    /// <param name="prevSchema">Previous JSON schema.</param>
    /// <param name="prevConfig">Previous configuration.</param>
    private void BackupNamedValues(Version currVersion, out Version prevVersion, out Newtonsoft.Json.Schema.JSchema prevSchema, out string prevConfig)
    {
      try
      {
        // On first run no version is stored, so the current version is stored and treated as the
        // previous one.
        prevVersion = this.GetVersionFromStorage();

        // Store current version when no version is stored.
        if (prevVersion == null)
        {
          prevVersion = currVersion;
          this.SetVersionToStorage(appVersion: currVersion);
        }

        // Get schema or generate it if it doesn't exist.
        prevSchema = this.GetSchemaFromStorage();
        // Without a stored schema, the one generated from the current configuration type becomes
        // the previous schema.
        if (prevSchema == null)
        {
          prevSchema = this.GenerateSchema();
          this.SetSchemaToStorage(prevSchema);
        }

        // Get configuration and backup when version has changed.
        prevConfig = GetConfigurationFromStorage();
        if (prevConfig != null && ApplicationDefinition.Version != prevVersion)
          _storage.SetValue($"configuration-{prevVersion}", prevConfig);
      }
      catch (Exception e)
      {
        throw new Exception("Error backing up values in named value storage. " + e.Message, e);
      }
    }
  }
  /// <summary>
  /// Class used to save and store configuration in named value storage.
  /// </summary>
  public class NamedValueConfigurationStorage
      : IConfigurationStorage
  {
    /// <summary>
    /// The vault, value type and identity name together select the named-value set that every key
    /// is read from and written to.
    /// </summary>
    private Vault _vault;
    private readonly string _identityName;
    private readonly MFNamedValueType _type;

    /// <summary>
    /// Gets value for given key from named value storage.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <returns>Value for given key from named value storage.</returns>
    public string GetValue(string key)
    {
      try
      {
        // Reads the whole named-value set for this type and identity, then picks out one key.
        NamedValues namedValues = _vault.NamedValueStorageOperations.GetNamedValues
          (this._type, this._identityName);
        // Returns null both when the key is absent and when its value is not a string.
        if (namedValues.Contains(key))
          return namedValues[key] as string;
        else
          return null;
      }
      catch (Exception e)
      {
        throw new Exception($"Error getting {key} from named value storage.", e);
      }
    }
    /// <summary>
    /// Sets value for given key in named value storage.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="value">Value.</param>
    public void SetValue(string key, string value)
    {

      try
      {
        // The set passed to SetNamedValues holds only the key being written.
        NamedValues namedValues = new NamedValues();
        namedValues[key] = value;
        SysUtils.ReportInfoToEventLog($"Set {key} in named value storage.");
        _vault.NamedValueStorageOperations.SetNamedValues
          (this._type, this._identityName, namedValues);
      }
      catch (Exception e)
      {
        // The key name is included so the failing write can be identified in the error.
        throw new Exception($"Error setting {key} in named value storage.", e);
      }
    }
  }

  /// <summary>
  /// Custom schema generator for serialization of untyped property.
  /// </summary>
  public class CustomTypesGenerationProvider : Newtonsoft.Json.Schema.Generation.JSchemaGenerationProvider
  {
    public override Newtonsoft.Json.Schema.JSchema GetSchema (Newtonsoft.Json.Schema.Generation.JSchemaTypeGenerationContext context)
    {
      // These adaptor types get an unrestricted "any" schema instead of one generated from their
      // members.
      if (context.ObjectType == typeof(MFiles.VAF.Configuration.JsonAdaptor.SearchConditionsJA) || context.ObjectType == typeof(MFiles.VAF.Configuration.JsonAdaptor.TypedValueJA))
        return new Newtonsoft.Json.Schema.Generation.JSchemaGenerator().Generate(typeof(object), true);

      // Members declared on a FunctionParameter subclass may hold a string, number, integer or
      // boolean, and nothing else.
      if (context?.ParentContract?.CreatedType != null && context.ParentContract.CreatedType.IsSubclassOf(typeof(FunctionParameter)))
      {
        var schema = new Newtonsoft.Json.Schema.Generation.JSchemaGenerator().Generate(typeof(object), true);
        schema.Type = Newtonsoft.Json.Schema.JSchemaType.String
          | Newtonsoft.Json.Schema.JSchemaType.Number
          | Newtonsoft.Json.Schema.JSchemaType.Integer
          | Newtonsoft.Json.Schema.JSchemaType.Boolean;
        return schema;
      }
      // Null lets the generator fall back to its default schema for every other type.
      return null;
    }
  }
}
