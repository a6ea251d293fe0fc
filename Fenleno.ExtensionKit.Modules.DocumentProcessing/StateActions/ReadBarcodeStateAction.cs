/*
 * Reads barcode values from the file of an M-Files object and turns them into property values for
 * a workflow state action. ExecuteModifications passes the file path to ReadBarcodes, which loads
 * the object's latest version once and calls GetBarcodeValue for each configuration.
 * GetBarcodeValue chooses the Word or PDF reader by file extension. CreatePropertyValue converts a
 * read string into a typed value for a given property. A failure on one configuration is logged
 * and skipped, so the remaining configurations still run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Configuration;
using MFiles.VAF.Core;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.StateActions
{
    public partial class ReadBarcodeStateAction : StateAction
    {
        /// <summary>
        /// Barcode settings; each one yields at most one property value, and a null collection is
        /// treated as empty by ReadBarcodes.
        /// </summary>
        private readonly IEnumerable<ReadBarcodeConfig> _readBarcodeConfig;

        public IEnumerable<ReadBarcodeConfig> ReadBarcodeConfig => this._readBarcodeConfig;

        public ReadBarcodeStateAction(
            Impersonation impersonation,
            IEnumerable<ReadBarcodeConfig> readBarcodeConfig,
            IEnumerable<string> filenameWildcards,
            Config.Configuration config) : base(impersonation, filenameWildcards, config)
        {
            this._readBarcodeConfig = readBarcodeConfig;
        }

        protected override string ExecuteModifications(
            Vault vault,
            MFilesAPI.ObjVer obj,
            MFilesAPI.ObjectFile objFile,
            string file,
            out ObjectFile[] createdFiles,
            out string newTitle,
            out List<PropertyValue> propertyValues)
        {
            // All out values are set before the null check, so a missing file still gives callers
            // an empty list, no created files and no new title.
            propertyValues = new List<PropertyValue>();
            createdFiles = null;
            newTitle = null;
            if (file == null)
                return null;

            IEnumerable<PropertyValue> barcodes = this.ReadBarcodes(file, objFile, obj.ObjID, vault, this.ReadBarcodeConfig);
            // The result is copied into a list, and a null result falls back to an empty list, so
            // callers always receive a list.
            propertyValues = barcodes != null ? barcodes.ToList<PropertyValue>() : null;
            if (propertyValues == null)
                propertyValues = new List<PropertyValue>();
            // Returns the same path it received, because only property values are produced here
            // and the file itself is not rewritten.
            return file;
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public IEnumerable<PropertyValue> ReadBarcodes(
            string file,
            MFilesAPI.ObjectFile objFile,
            MFilesAPI.ObjID obj,
            Vault vault,
            IEnumerable<ReadBarcodeConfig> configs)
        {
            // The latest version is resolved once, then shared by every configuration and used in
            // the warning message.
            MFiles.VAF.Common.ObjVerEx latestObjVerEx = new MFiles.VAF.Common.ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(obj, true, false));
            List<PropertyValue> propertyValues = new List<PropertyValue>();
            foreach (ReadBarcodeConfig readBarcodeConfig in configs ?? new ReadBarcodeConfig[0])
            {
                // Each configuration has its own try block, so an unsupported file type or a read
                // error drops only that value.
                try
                {
                    PropertyValue barcodeValue = this.GetBarcodeValue(latestObjVerEx, readBarcodeConfig, objFile, file);
                    // A reader may return null, and only non-null values are collected.
                    if (barcodeValue != null)
                        propertyValues.Add(barcodeValue);
                }
                catch (Exception ex)
                {
                    ReadBarcodeStateAction._logger.Warn(ex, "Failed reading barcode for object {ObjVerEx}.", new object[]
                    {
                        latestObjVerEx
                    });
                }
            }
            return propertyValues;
        }

        public PropertyValue GetBarcodeValue(
            MFiles.VAF.Common.ObjVerEx obj,
            ReadBarcodeConfig config,
            MFilesAPI.ObjectFile objFile,
            string file)
        {
            // The extension is compared in lower case without its dot; for example, "Scan.PDF"
            // gives "pdf".
            string extension = new FileInfo(file).Extension.TrimStart('.').ToLower();
            int num;
            // num is 1 for "doc" or "docx" and 0 for every other extension.
            if (!(extension == "docx") && !(extension == "doc"))
            {
                num = 0;
            }
            else
            {
                num = 1;
            }
            if (num != 0)
                return this.ReadWordBarcodeValue(obj, config, file);
            if (extension == "pdf")
                return this.ReadPdfBarcodeValue(obj, config, file);
            // Any other extension, including an empty one, throws here, and the exception is
            // caught and logged in ReadBarcodes.
            throw new ReadBarcodeException("Unsupported file type " + extension + ", unable to read barcode value.");
        }

        public PropertyValue CreatePropertyValue(
            MFiles.VAF.Common.ObjVerEx obj,
            string value,
            MFIdentifier property)
        {
            TypedValue typedValue = null;
            Vault vault = obj.Vault;
            PropertyDef propertyDef = null;
            // If the vault, its operations or the definition are null, typedValue stays null.
            if (vault != null)
            {
                VaultPropertyDefOperations propertyDefOperations = vault.PropertyDefOperations;
                if (propertyDefOperations != null)
                    propertyDef = propertyDefOperations.GetPropertyDef((int) property);
            }
            // The string is converted to the definition's data type, with its value list passed
            // for lookup values.
            if (propertyDef != null)
                typedValue = Fenleno.VAF.Helpers.Extensions.TypedValue.ConvertFromNetType.ConvertTo(
                    value, propertyDef.DataType, obj.Vault, true, propertyDef.ValueList, -1, true, 60, -1, -1, ";", null, false);
            // A property value is always returned, even when its Value is null because no
            // definition was found.
            PropertyValue propertyValue = new PropertyValue();
            propertyValue.PropertyDef = (int) property;
            propertyValue.Value = typedValue;
            return propertyValue;
        }
    }
}
