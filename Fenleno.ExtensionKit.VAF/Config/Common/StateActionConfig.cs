/*
 * Abstract serializable base for one configured action. It holds a name that the editor uses as
 * the item title, a description, an enabled flag defaulting to true, and impersonation settings.
 * Each subclass supplies its own ActionSettingsConfig through GetActionSettings.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Common
{
    using MFiles.VAF.Configuration;
    using System.Runtime.Serialization;

    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public abstract class StateActionConfig
    {
        /// <summary>
        /// Subclasses return their specific settings object, typed as the shared base.
        /// </summary>
        public abstract ActionSettingsConfig GetActionSettings();

        private string name;
        /// <summary>
        /// Name is virtual so subclasses can override it. The class-level editor attribute uses
        /// this member as each item's display name.
        /// </summary>
        [DataMember(Order = 0, Name = nameof(Name))]
        [TextEditor(IsRequired = false, HelpText = "Unique action name.")]
        public virtual string Name { get => name; set => name = value; }

        private string description;
        [DataMember(Order = 1, Name = nameof(Description))]
        [MultilineTextEditor(IsRequired = false, HelpText = "Action description.")]
        public string Description { get => description; set => description = value; }

        private bool enabled = true;
        [DataMember(Order = 2, Name = nameof(Enabled))]
        [JsonConfEditor(DefaultValue = true, HelpText = "Specifies whether the action is in use.")]
        public bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        /// <summary>
        /// Starts as a new Impersonation, so ActAsUser is not null on an instance created in code.
        /// </summary>
        private Impersonation actAsUser = new Impersonation();
        [DataMember(Order = 9, Name = nameof(ActAsUser))]
        [JsonConfEditor(IsRequired = false, Label = "Act as user", HelpText = "Impersonate user when executing action.")]
        public Impersonation ActAsUser
        {
            get => actAsUser;
            set => actAsUser = value;
        }
    }
}
