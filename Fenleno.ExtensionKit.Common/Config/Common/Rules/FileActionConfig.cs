/*
 * Abstract base for one file action inside a rule. It stores the action's name, description,
 * enabled flag and which object the action maps content onto, and each subclass supplies its own
 * settings object through GetActionSettings.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Target;

namespace Fenleno.ExtensionKit.Common.Config.Common.Rules
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public abstract class FileActionConfig
    {
        private string _name;
        private string _description;
        /// <summary>
        /// Starts as true, so an action created in code is active, matching the editor default.
        /// </summary>
        private bool _enabled = true;
        private CopyModeExt _mapMode = CopyModeExt.SourceObject;

        /// <summary>
        /// Each concrete action returns the settings object that holds its own configuration.
        /// </summary>
        public abstract ActionSettingsConfig GetActionSettings();

        [DataMember(Order = 0, Name = "Name")]
        [TextEditor(IsRequired = false, HelpText = "Unique action name.")]
        public virtual string Name { get => _name; set => _name = value; }

        [DataMember(Order = 1, Name = "Description")]
        [MultilineTextEditor(IsRequired = false, HelpText = "Action description.")]
        public string Description { get => _description; set => _description = value; }

        [DataMember(Order = 2, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = true, HelpText = "Specifies whether the action is in use.")]
        public bool Enabled { get => _enabled; set => _enabled = value; }

        /// <summary>
        /// Virtual, so a subclass can change the attributes or default; the SourceObject
        /// initializer matches the editor default.
        /// </summary>
        [DataMember(Order = 4, Name = "MapMode")]
        [JsonConfEditor(IsRequired = false, DefaultValue = CopyModeExt.SourceObject, Label = "Map mode", HelpText = "Determines whether content will be copied on specified target object, or on source object.", Hidden = false)]
        public virtual CopyModeExt MapMode { get => _mapMode; set => _mapMode = value; }
    }
}
