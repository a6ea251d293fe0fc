/*
 * Abstract base for configured state actions: it holds a name, a description, an enabled flag and
 * impersonation settings as data-contract members. Each derived action supplies its own settings
 * through GetActionSettings.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Common.Rules
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public abstract class StateActionConfig
    {
        private bool _enabled = true;

        /// <summary>
        /// Set to a new Impersonation, so ActAsUser is non-null on a newly built action unless null
        /// is assigned.
        /// </summary>
        private Impersonation _actAsUser = new Impersonation();

        /// <summary>
        /// Implemented by each concrete action to return its own action-specific settings.
        /// </summary>
        public abstract ActionSettingsConfig GetActionSettings();

        [DataMember(Order = 0, Name = "Name")]
        [TextEditor(IsRequired = false, HelpText = "Unique action name.")]
        public virtual string Name { get; set; }

        [DataMember(Order = 1, Name = "Description")]
        [MultilineTextEditor(IsRequired = false, HelpText = "Action description.")]
        public string Description { get; set; }

        [DataMember(Order = 2, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = true, HelpText = "Specifies whether the action is in use.")]
        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        [DataMember(Order = 9, Name = "ActAsUser")]
        [JsonConfEditor(IsRequired = false, Label = "Act as user",
            HelpText = "Impersonate user when executing action.")]
        public Impersonation ActAsUser
        {
            get => _actAsUser;
            set => _actAsUser = value;
        }
    }
}
