/*
 * Configures one SQL integration rule, adding to what ObjectRule defines: the SQL settings to run
 * and an optional property that receives the query result.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Config;
using Fenleno.ExtensionKit.VAF.Integrations.Sql.Config;
using Fenleno.ExtensionKit.Common.Sql.Config;

namespace Fenleno.ExtensionKit.VAF.SqlIntegration.Config
{
    /// <summary>
    /// Represents configuration for an Sql Integration rule 
    /// </summary>
    [DataContract]
    [JsonConfEditor(
        NameMember = nameof(Name)
    )]
    public class SqlIntegrationPropertyRule : ObjectRule
    {
        /// <summary>
        /// Has no initializer, so it is null until configured; ExecuteMatchedRule returns without
        /// running anything when it is null.
        /// </summary>
        private SqlSettings _sqlSettings;
        [
            DataMember(
                Order = 10001,
                Name = "SqlSettings"
            ),
            JsonConfEditor(
                Label = "SQL settings",
                IsRequired = false,
                HelpText = "SQL settings."
            )
        ]
        public SqlSettings SqlSettings
        {
            get { return this._sqlSettings; }
            set { this._sqlSettings = value; }
        }

        /// <summary>
        /// Starts as an empty MFIdentifier rather than null. ExecuteMatchedRule writes the query
        /// result back only when this identifier has an ID available, so leaving it empty runs the
        /// query without saving a value.
        /// </summary>
        private MFIdentifier _property = new MFIdentifier();
        [
            DataMember(
                Order = 10002,
                Name = "Property"
            ),
            JsonConfEditor(
                Label = "Target property",
                HelpText = "Optionally save result of SQL query to selected property."
            ),
            MFPropertyDef(
                Required = false,
                AllowEmpty = true
            )
        ]
        public MFIdentifier Property
        {
            get => _property;
            set => _property = value;
        }
    }
}
