// The CSV converter that ExportFileFormatSettings.DataConverterFactory creates
// (new CsvDataConverter(CsvFormatSettings, source)), with the settings of
// CsvExportSettings: CsvHelper writes the rows with CsvHelperSettings; as those settings never write a header
// record, the header row is written here when IncludeHeader is set; MultiLineValues, which is not passed to
// CsvHelper, is applied here by folding line breaks in values. A source stream (a CSV file on the source object)
// is kept and the rows are appended to it.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.DataExport;
using Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Csv;
using Fenleno.ExtensionKit.Modules.Reporting.Enums;

namespace Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Csv
{
    public class CsvDataConverter : DataConverter
    {
        public CsvExportSettings Settings { get; set; }
        public Stream Source { get; set; }

        public override string FileExtension => "csv";

        public CsvDataConverter(CsvExportSettings settings, Stream source)
        {
            Settings = settings;
            Source = source;
        }

        protected override Stream ConvertData(ObjVerEx source, ObjVerEx vaultSearch, HashSet<ObjVerEx> parentObjects, int searchTimeout)
        {
            throw new NotSupportedException("ConvertData method is not supported.");
        }

        protected override Stream ConvertData(DataTableForExport data)
        {
            if (Settings == null)
                Settings = new CsvExportSettings();

            // Rows are appended to the text of the source file, if one was given.
            string existing = null;
            if (Source != null)
            {
                if (Source.CanSeek)
                    Source.Position = 0; // SourceFile hands the downloaded file over positioned at its end
                using (var reader = new StreamReader(Source, Encoding.UTF8, true, 1024, true))
                    existing = reader.ReadToEnd();
            }

            var output = new MemoryStream();
            using (var writer = new StreamWriter(output, CsvEncodingType.Utf8.ToEncoding(), 1024, true))
            using (var csv = new CsvWriter(writer, Settings.CsvHelperSettings))
            {
                if (!string.IsNullOrEmpty(existing))
                {
                    writer.Write(existing);
                    if (!existing.EndsWith("\n"))
                        writer.WriteLine();
                }

                var columns = data?.Columns;
                if (columns != null && Settings.IncludeHeader && string.IsNullOrEmpty(existing))
                {
                    foreach (DataColumn column in columns)
                        csv.WriteField(Field(column.ColumnName));
                    csv.NextRecord();
                }

                foreach (DataRow row in data?.Rows.Cast<DataRow>() ?? new DataRow[0])
                {
                    foreach (DataColumn column in columns)
                        csv.WriteField(Field(row[column]?.ToString()));
                    csv.NextRecord();
                }
            }

            output.Position = 0;
            return output;
        }

        private string Field(string value)
        {
            if (value == null || Settings.MultiLineValues)
                return value;
            return value.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
        }

        protected override void Dispose(bool safeToDispose)
        {
            if (safeToDispose)
                Source?.Dispose();
        }
    }
}
