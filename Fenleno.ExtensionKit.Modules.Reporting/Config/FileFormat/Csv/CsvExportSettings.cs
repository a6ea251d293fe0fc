/*
 * Holds the CSV options set in configuration and turns them into a CsvHelper CsvConfiguration
 * through the CsvHelperSettings property. Each read of that property builds a new configuration
 * from the current values. Changes made to the returned object therefore do not flow back into
 * these settings.
 */
using CsvHelper.Configuration;
using MFiles.VAF.Configuration;
using System.Globalization;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Csv
{
    [DataContract]
    public class CsvExportSettings
    {
        [DataMember(Order = 0, Name = "Delimiter")]
        [JsonConfEditor(Label = "Delimiter", IsRequired = false, DefaultValue = ";")]
        public string Delimiter { get; set; } = ";";

        [DataMember(Order = 1, Name = "IncludeHeader")]
        [JsonConfEditor(Label = "Include header", HelpText = "Include header row.", DefaultValue = true)]
        public bool IncludeHeader { get; set; } = true;

        [DataMember(Order = 2, Name = "Quote")]
        [JsonConfEditor(Label = "Quote fields", HelpText = "Quote all fields.", DefaultValue = false)]
        public bool Quote { get; set; } = false;

        [DataMember(Order = 3, Name = "MultiLineValues")]
        [JsonConfEditor(Label = "Multi line values", HelpText = "Allow multi-line values in fields.", DefaultValue = false)]
        public bool MultiLineValues { get; set; } = false;

        [DataMember(Order = 4, Name = "SanitizeForInjection")]
        [JsonConfEditor(Label = "Sanitize for injection", HelpText = "When opening a CSV in an external program, a formula in a field could be ran that contains a vulnerability. When this setting is enabled, if a field starts with characters =, @, +, or -, that field will be prepended with a \\t. If the field is quoted, the \\t will come after quote.", DefaultValue = true)]
        public bool SanitizeForInjection { get; set; } = true;

        /// <summary>
        /// Left out of serialization because it is derived from the stored members above.
        /// </summary>
        [IgnoreDataMember]
        public CsvConfiguration CsvHelperSettings
        {
            get
            {
                // Invariant culture keeps number and date text independent of the server's
                // regional settings.
                return new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    Delimiter = Delimiter,
                    HasHeaderRecord = false,
                    ShouldQuote = args => Quote,
                    IgnoreBlankLines = true,
                    InjectionOptions = SanitizeForInjection ? CsvHelper.Configuration.InjectionOptions.Escape : CsvHelper.Configuration.InjectionOptions.None
                };
            }
        }
    }
}
