/*
 * Defines a base for on/off settings whose values live in the vault's setting named-value storage.
 * Each setting builds a dashboard command when it is constructed, and that command flips the
 * stored value. A missing or unreadable stored value is replaced by the default and saved back.
 */
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common.NamedValueStorage;

namespace Fenleno.ExtensionKit.VAF.Dashboard.AdvancedSettings
{
    public abstract class SwitchSetting
    {
        private readonly Vault _vault;
        private readonly string _name;
        private readonly string _key;
        private readonly string _helpText;
        private readonly bool _defaultValue;

        private CustomDomainCommand _changeCommand;

        public Vault Vault => _vault;
        public string Name => _name;
        public string Key => _key;
        public string HelpText => _helpText;
        public bool DefaultValue => _defaultValue;
        public CustomDomainCommand ChangeCommand { get => _changeCommand; set => _changeCommand = value; }

        public bool GetStatus()
        {
            // Reads the value named "Settings." plus Key. For example, Key "Foo" reads
            // "Settings.Foo". Parsing ignores case, so "True" and "true" both count as on.
            if (!NamedValueStorageOperations.TryGetValueFromNVS(Vault, $"Settings.{Key}", out string status,
                null, MFNamedValueType.MFSettingNamedValue) || !bool.TryParse(status, out bool outStatus))
            {
                // Saving the default here means the first read creates the stored entry.
                SetStatus(DefaultValue);
                return DefaultValue;
            }

            return outStatus;
        }

        public void SetStatus(bool status)
        {
            // bool.ToString writes "True" or "False", which GetStatus parses back.
            NamedValueStorageOperations.SetValueToNVS(Vault, $"Settings.{Key}", status.ToString(), null,
                MFNamedValueType.MFSettingNamedValue);
        }

        protected SwitchSetting(Vault vault, string name, string key, string helpText, bool defaultValue = false)
        {
            _vault = vault;
            _name = name ?? string.Empty;
            _key = key;
            _defaultValue = defaultValue;
            _helpText = helpText;

            // Must run after the fields are set, because GetStatus uses Vault, Key and
            // DefaultValue. Constructing a setting therefore reads from the vault and may write to
            // it.
            var status = GetStatus();
            
            ChangeCommand = new CustomDomainCommand
            {
                ID = $"{Key}Cmd",
                DisplayName = status ? "Disable" : "Enable",
                Blocking = true,
                ConfirmMessage = $"Are you sure you want to change setting '{Name}'?",
                Execute = (context, operations) =>
                {
                    // Uses the status captured at construction, not a fresh read. The label and
                    // the new value match that moment, e.g. a value read as on gives a "Disable"
                    // button that writes false.
                    var switchValue = !status;
                    SetStatus(switchValue);

                    operations?.RefreshDashboard(null);
                }
            };
        }
    }
}
