/*
 * Gathers the settings of every feature module into one root object that the VAF configuration
 * editor shows and the data contract serializer reads and writes. Each module section is a nested
 * configuration type held in a private field that starts as a new instance, so a freshly
 * constructed object has every section present. DataMember Order values set the serialized and
 * editor sequence: module sections run from 1 to 110, and the admin, log folder and log level
 * settings come last at 996, 998 and 999. Admin is the only member marked IsRequired = true.
 */
using System.ComponentModel;

using MFiles.VAF.Configuration;

using System.Runtime.Serialization;
using MFiles.VAF.Configuration.Domain.Dashboards;
using Fenleno.VAF.Helpers.Config;
using Fenleno.ExtensionKit.VAF.Common.Config;
using Fenleno.ExtensionKit.VAF.Common;

namespace Fenleno.ExtensionKit.VAF
{
  /** Configuration class with metadata */
	[DataContract]
	public class Configuration
	{			
    /// <summary>
    /// Unlike the module section fields, this one has no initializer, so Admin is null on a newly
    /// constructed object until a value is assigned or deserialized.
    /// </summary>
    private AdminConfigExt _adminConfiguration;

    /// <summary>
    /// Order 1 places this section first; the sections after it step by 10, leaving gaps for new
    /// sections to be inserted between them.
    /// </summary>
    [JsonConfEditor
    (
      IsRequired = false,
      Label = "Extended object templates"
    )]
    [DataMember
    (
      Name = "AdvancedTemplates",
      Order = 1
    )]
    public AdvancedTemplates.Config.Configuration
      AdvancedTemplates
    {
      get { return _advancedTemplates; }
      set { _advancedTemplates = value; }
    }
    /// <summary>
    /// Initialized here so the getter returns a usable section on a new object; the setter still
    /// accepts null.
    /// </summary>
    private AdvancedTemplates.Config.Configuration
      _advancedTemplates = new AdvancedTemplates.Config.Configuration();

    [JsonConfEditor(
      IsRequired = false,
      Label = "Extended property calculations"
      )]
    [DataMember(Name = "CalculatedProperties", Order = 10)]
    public CalculatedProperties.Config.Configuration CalculatedProperties
    {
      get { return _calculatedProperties; }
      set { _calculatedProperties = value; }
    }
    private CalculatedProperties.Config.Configuration
      _calculatedProperties = new CalculatedProperties.Config.Configuration();

    [JsonConfEditor(
      Label = "Extended property operations",
      IsRequired = false      
      )]
    [DataMember(Name = "CopyProperties", Order = 20)]
    public CopyProperties.Config.Configuration CopyProperties
    {
      get { return _copyProperties; }
      set { _copyProperties = value; }
    }
    private CopyProperties.Config.Configuration
      _copyProperties = new CopyProperties.Config.Configuration();

    [JsonConfEditor(
      Label = "Extended document processing",
      IsRequired = false      
      )]
    [DataMember(Name = "DocumentApproval", Order = 30)]
    public DocumentApproval.Config.Configuration DocumentApproval
    {
      get { return _documentApproval; }
      set { _documentApproval = value; }
    }
    private DocumentApproval.Config.Configuration
      _documentApproval = new DocumentApproval.Config.Configuration();


    [JsonConfEditor(
      Label = "Extended email notifications",
      IsRequired = false      
      )]
    [DataMember(Name = "EmailNotifications", Order = 40)]
    public EmailNotifications.Config
                    .Configuration EmailNotifications
    {
      get { return _emailNotifications; }
      set { _emailNotifications = value; }
    }
    private EmailNotifications.Config.Configuration
            _emailNotifications = new EmailNotifications.Config.Configuration();



    /// <summary>
    /// The stored key "ExtendedAssignments" differs from the property name Assignments.
    /// Serialization uses the DataMember name, so the property can be renamed freely, but changing
    /// the Name would stop existing stored values under that key from binding.
    /// </summary>
    [JsonConfEditor(
      Label = "Extended assignments",
      IsRequired = false      
      )]
    [DataMember(Name = "ExtendedAssignments", Order = 50)]
    public Assignments.Config.Configuration Assignments
    {
      get { return _assignments; }
      set { _assignments = value; }
    }
    private Assignments.Config.Configuration
      _assignments = new Assignments.Config.Configuration();

    [JsonConfEditor(
      Label = "Extended auto properties",
      IsRequired = false      
      )]
    [DataMember(Name = "MacroProperties", Order = 60)]
    public MacroProperties.Config.Configuration MacroProperties
    {
      get { return _macroProperties; }
      set { _macroProperties = value; }
    }
    private MacroProperties.Config.Configuration
      _macroProperties = new MacroProperties.Config.Configuration();


    [JsonConfEditor(
      Label = "Extended object creation",
      IsRequired = false      
      )]
    [DataMember(Name = "ObjectCreator", Order = 70)]
    public ObjectCreator.Config.Configuration ObjectCreator
    {
      get { return _objectCreator; }
      set { _objectCreator = value; }
    }
    private ObjectCreator.Config.Configuration
      _objectCreator = new ObjectCreator.Config.Configuration();

    [JsonConfEditor(
      Label = "Extended property builder",
      IsRequired = false      
      )]
    [DataMember(Name = "PropertyBuilder", Order = 80)]
    public PropertyBuilder.Config.Configuration PropertyBuilder
    {
      get { return _propertyBuilder; }
      set { _propertyBuilder = value; }
    }
    private PropertyBuilder.Config.Configuration
      _propertyBuilder = new PropertyBuilder.Config.Configuration();

    [JsonConfEditor(
      Label = "Extended validation",
      IsRequired = false      
      )]
    [DataMember(Name = "Validation", Order = 90)]
    public Validation.Config.Configuration Validation
    {
      get { return _validation; }
      set { _validation = value; }
    }
    private Validation.Config.Configuration 
      _validation = new Validation.Config.Configuration();

    [JsonConfEditor(
      Label = "SQL integration",
      IsRequired = false      
      )]
    [DataMember(Name = "SqlIntegration", Order = 100)]
    public SqlIntegration.Config.Configuration SqlIntegration
    {
      get { return _sqlIntegration; }
      set { _sqlIntegration = value; }
    }
    private SqlIntegration.Config.Configuration
      _sqlIntegration = new SqlIntegration.Config.Configuration();

    [JsonConfEditor(
      Label = "HTTP integration",
      IsRequired = false      
      )]
    [DataMember(Name = "HttpIntegration", Order = 110)]
    public HttpIntegration.Config.Configuration
      HttpIntegration
    {
      get { return _httpIntegration; }
      set { _httpIntegration = value; }
    }
    private HttpIntegration.Config.Configuration
      _httpIntegration = new HttpIntegration.Config.Configuration();

    /// <summary>
    /// Placed after all module sections at Order 996 and stored under "AdminConnectionSettings"
    /// rather than the property name Admin.
    /// </summary>
    [JsonConfEditor
    (
      Label = "Admin connection settings",
      IsRequired = true
    )]
    [DataMember(Name = "AdminConnectionSettings", Order = 996)]
    public AdminConfigExt Admin
    {
      get { return _adminConfiguration; }
      set { _adminConfiguration = value; }
    }


    /// <summary>
    /// This editor DefaultValue and the field initializer below hold the same path. The first
    /// applies in the editor and the second on construction, so keep them in step.
    /// </summary>
    [JsonConfEditor(
      Label = "Logs folder",
      HelpText = "Path (relative or absolute) to the folder where this application will generate log files. Requires vault restart for changes to take effect.",
      DefaultValue = "C:/Fenleno/ExtensionKit/VAF/logs/"
      )]
    [DataMember(Name = "LogsFolder", Order = 998)]
    public string LogsFolder
    {
      get { return _logsFolder; }
      set { _logsFolder = value; }
    }
    private string
      _logsFolder = "C:/Fenleno/ExtensionKit/VAF/logs/";

    /// <summary>
    /// The stored key "MinimulLogLevel" is read back by that exact spelling. Renaming it here would
    /// leave existing configurations without a bound value, and they would fall back to the
    /// Information default.
    /// </summary>
    [JsonConfEditor(
      Label = "Minimum log level",
      DefaultValue = global::Serilog.Events.LogEventLevel.Information,
      HelpText = "Minimum log event level."
      )]
    [DataMember(Name = "MinimulLogLevel", Order = 999)]
    public global::Serilog.Events.LogEventLevel MinimulLogLevel
    {
      get { return _minimumLogLevel; }
      set { _minimumLogLevel = value; }
    }
    /// <summary>
    /// Matches the editor DefaultValue above; both have to change together to keep the editor and a
    /// constructed object consistent.
    /// </summary>
    private global::Serilog.Events.LogEventLevel _minimumLogLevel
      = global::Serilog.Events.LogEventLevel.Information;




  }
}
