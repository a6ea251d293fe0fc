/*
 * Defines the configurable rules for embedded dashboards. A rule names a dashboard and picks a
 * type: Persistent uses one PersistentUrl, while Floating holds a list of FloatingDashboard
 * entries, each gated by object conditions. FloatingDashboard.ExpandUrl turns an entry's URL into
 * text for a given object version, reading the rich or the plain field according to UrlEditorType.
 * Rule groups wrap these rules so the module configuration can list them.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Libs.Logging;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common;
using System;
using System.Collections.Generic;
using MFiles.VAF.Configuration;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Placeholders;
using Fenleno.ExtensionKit.Common.Placeholders;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Modules.EmbeddedDashboards.Enums;

namespace Fenleno.ExtensionKit.Modules.EmbeddedDashboards.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class EmbeddedDashboardsRule : Rule
    {
        [TextEditor(Label = "Dashboard name", IsRequired = true, HelpText = "Dashboard name that will be shown in M-Files UI."), DataMember(Order = 12, Name = "DashboardName")]
        public string DashboardName { get; set; }

        /// <summary>
        /// New instances start as Floating through the initializer.
        /// </summary>
        [JsonConfEditor(Label = "Dashboard Type", HelpText = "Choose between Persistent and Floating dashboard. Persistent dashboards are always displayed, while Floating dashboards are conditionally displayed based on object conditions.", DefaultValue = DashboardType.Floating), DataMember(Order = 11, Name = "DashboardType")]
        public DashboardType DashboardType { get; set; } = DashboardType.Floating;

        /// <summary>
        /// The editor shows this field only when DashboardType is Persistent; it is not required,
        /// so it may be empty.
        /// </summary>
        [JsonConfEditor(Label = "Persistent URL", IsRequired = false, ShowWhen = ".parent._children{.key == 'DashboardType' && .value == 'Persistent'}", HelpText = "Specify the URL for Persistent dashboard. This URL will always be displayed, regardless of object selected in the M-Files UI."), DataMember(Order = 13, Name = "PersistentUrl")]
        public string PersistentUrl { get; set; }

        /// <summary>
        /// Has no initializer, so it is null until floating dashboards are assigned.
        /// </summary>
        [JsonConfEditor(Label = "Floating Dashboards", IsRequired = false, HelpText = "Define one or more Floating dashboards. Each floating dashboard is displayed when object selected in the M-Files UI satisfies the specified conditions."), DataMember(Order = 14, Name = "FloatingDashboards")]
        public List<FloatingDashboard> FloatingDashboards { get; set; }
    }


    [DataContract]
    public class FloatingDashboard
    {
        [JsonConfEditor(IsRequired = false, Label = "Object conditions", Hidden = false, HelpText = "Object conditions that must be satisfied in order for this dashboard to be displayed.")]
        [DataMember(Order = 15, Name = "Object")]
        public TriggerSourceObj TriggerObject { get; set; }

        /// <summary>
        /// Rich is the default; ExpandUrl reads only the field that matches this choice, and
        /// whatever is in the other field is ignored.
        /// </summary>
        [JsonConfEditor(Label = "URL Editor Type", HelpText = "Choose between Plain and Rich editor. Use the Plain editor if the URL contains the '%' character. Both editors allow the use of placeholders.", DefaultValue = UrlTextEditorType.Rich), DataMember(Order = 16, Name = "UrlEditorType")]
        public UrlTextEditorType UrlEditorType { get; set; } = UrlTextEditorType.Rich;

        /// <summary>
        /// Hidden by default and shown only in Plain mode, the opposite of the rich field, which is
        /// hidden in Plain mode.
        /// </summary>
        [JsonConfEditor(Label = "Plain URL", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'UrlEditorType' && .value == 'Plain'}", HelpText = "Use this field to specify the URL. It supports the '%' character")]
        [DataMember(Order = 17, Name = "PlainURL")]
        public string UrlPlainText { get; set; }

        [JsonConfEditor(Label = "Rich URL", IsRequired = false, HideWhen = ".parent._children{.key == 'UrlEditorType' && .value == 'Plain'}", HelpText = "Use this field to specify the URL with syntax highlighting for placeholders. Supports M-Files placeholders ({PD.PropertyName}) and EK date/time tokens (%NOW%, %TODAY%, %YEAR%). Does not support raw '%' character — use Plain URL for that.")]
        [DataMember(Order = 18, Name = "RichURL")]
        public EkPlaceholderText UrlPlaceholderText { get; set; }

        /// <summary>
        /// Never returns null. In Rich mode the placeholder text is expanded with obj cast to
        /// TemplateContext, and an unset UrlPlaceholderText gives an empty string. In Plain mode
        /// obj expands the raw string; if obj is null or the expansion gives null, the unexpanded
        /// UrlPlainText is returned, or an empty string when that is null too. Example: Plain mode,
        /// obj null, UrlPlainText "a%b" returns "a%b" unchanged.
        /// </summary>
        public string ExpandUrl(ObjVerEx obj)
        {
            if (UrlEditorType == UrlTextEditorType.Rich)
            {
                return UrlPlaceholderText?.ExpandText((TemplateContext)obj) ?? string.Empty;
            }
            return obj?.ExpandPlaceholderText(UrlPlainText, true, false) ?? UrlPlainText ?? string.Empty;
        }
    }

    /// <summary>
    /// Adds no members; gives the generic RuleGroup a concrete, data-contract type for this
    /// module's rules.
    /// </summary>
    [DataContract]
    public class EmbeddedDashboardsRuleGroup : RuleGroup<EmbeddedDashboardsRule>
    {
    }
}
