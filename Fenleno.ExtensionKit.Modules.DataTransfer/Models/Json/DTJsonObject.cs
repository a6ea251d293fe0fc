/*
 * Converts an object record to and from its JSON form, with owner and parent nested as full
 * objects of the same type. The DTO constructor copies scalar fields, wraps type and class, and
 * recurses into owner and parent. It then reduces properties to JSON property instances and files
 * to their exported paths only. ToCanonical walks the same tree back and uses a
 * FileSystemConnection to reload each file's bytes from its stored path. Files that are absent
 * from the connection are skipped, and files that fail to read are skipped with a logged warning.
 */
using System;
using System.Collections.Generic;
using NLog;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json
{
    public class DTJsonObject
    {
        /// <summary>
        /// Shared logger, used here only to warn about files whose contents could not be read.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        [JsonProperty("vault", Required = Required.Always)]
        public string Vault { get; set; }

        [JsonProperty("id", Required = Required.Always)]
        public int ID { get; set; }

        [JsonProperty("externalID", Required = Required.Always)]
        public string ExternalID { get; set; }

        /// <summary>
        /// A null version, like the optional references below, is left out of the output instead of
        /// being written as null.
        /// </summary>
        [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
        public int? Version { get; set; }

        [JsonProperty("title", Required = Required.Always)]
        public string Title { get; set; }

        [JsonProperty("type", Required = Required.Always)]
        public DTJsonObjectType Type { get; set; }

        [JsonProperty("class", NullValueHandling = NullValueHandling.Ignore)]
        public DTJsonObjectClass Class { get; set; }

        /// <summary>
        /// Owner and parent are whole objects of this type, so both conversions recurse through
        /// them.
        /// </summary>
        [JsonProperty("owner", NullValueHandling = NullValueHandling.Ignore)]
        public DTJsonObject Owner { get; set; }

        [JsonProperty("parent", NullValueHandling = NullValueHandling.Ignore)]
        public DTJsonObject Parent { get; set; }

        /// <summary>
        /// Only the exported paths of files are stored, and ToCanonical reloads the contents from
        /// these paths.
        /// </summary>
        [JsonProperty("filePaths", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> FilePaths { get; set; }

        /// <summary>
        /// Keyed by property name. A key may map to null, and that null is kept in both directions.
        /// </summary>
        [JsonProperty("properties", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, DTJsonProperty> Properties { get; set; }

        public DTJsonObject()
        {
            // empty constructor here as per JSON.NET recommendations
        }
        
        public DTJsonObject(DTObject dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }
            
            Vault = dto.Vault;
            ExternalID = dto.ExternalID;
            Version = dto.Version;
            Title = dto.Title;
            ID = dto.ID;
            // Type is Required.Always, so JSON written with a null type is rejected when it is
            // read back.
            Type = dto.Type == null ? null : new DTJsonObjectType(dto.Type);
            Class = dto.Class == null ? null : new DTJsonObjectClass(dto.Class);
            if (dto.Owner != null)
                Owner = new DTJsonObject(dto.Owner);
            if (dto.Parent != null)
                Parent = new DTJsonObject(dto.Parent);
            // These helpers create empty collections when none exist, so the JSON always carries
            // properties and filePaths, even when they are empty.
            SetProperties(dto);
            SetFilePaths(dto);
        }
        
        /// <summary>
        /// Connection may be null, in which case every file path is skipped and the result has an
        /// empty file list.
        /// </summary>
        public DTObject ToCanonical(FileSystemConnection connection)
        {
            // Files and Properties start empty so the loops below can add to them directly.
            DTObject ret = new DTObject(
                Vault,
                ID,
                ExternalID,
                Title,
                Type?.ToCanonical(),
                Version,
                Class?.ToCanonical())
            {
                Files = new List<DTObjectFile>(),
                Properties = new Dictionary<string, Dto.Properties.DTProperty>()
            };

            // Nested objects get the same connection, so their files are reloaded as well.
            ret.Owner = Owner?.ToCanonical(connection);
            ret.Parent = Parent?.ToCanonical(connection);
            // Restore the file map to a list of files from the object.
            foreach (string key in FilePaths ?? new List<string>())
            {
                if (string.IsNullOrWhiteSpace(key))
                {
                    continue;
                }

                // A path that the connection does not report as existing is dropped without a log
                // entry.
                if (connection != null && connection.FileExists(key))
                {
                    try
                    {
                        // The file name comes from the connection, and the stored path is also
                        // kept on the file as its third argument.
                        string originalFileName = connection.GetFileName(key);
                        ret.Files.Add(
                            new DTObjectFile(
                                originalFileName,
                                connection.ReadAllBytes(key), key));
                    }
                    catch (Exception e)
                    {
                        // A read failure loses only this file, and the rest of the object is still
                        // restored.
                        log.Warn(e, "Error getting file {File} contents.", key);
                        continue;
                    }
                }
            }
            
            // Restore the property map into the properties collection.
            foreach (KeyValuePair<string, DTJsonProperty> pair in Properties ?? new Dictionary<string, DTJsonProperty>())
            {
                // Blank keys are skipped in both directions, so a property stored under a
                // whitespace name never reaches the other form.
                if (string.IsNullOrWhiteSpace(pair.Key))
                {
                    continue;
                }

                if (pair.Value == null)
                {
                    ret.Properties[pair.Key] = null;
                }
                else
                {
                    // The connection is passed through so that the property's own conversion can
                    // use it.
                    ret.Properties[pair.Key] = pair.Value.ToCanonical(connection);
                }
            }

            return ret;
        }
        
        private void SetProperties(DTObject dto)
        {
            // ??= keeps an existing dictionary; when called from the constructor it is still null,
            // so a new one is made.
            Properties ??= new Dictionary<string, DTJsonProperty>();
            foreach (KeyValuePair<string, Dto.Properties.DTProperty> pair in dto?.Properties ?? new Dictionary<string, Dto.Properties.DTProperty>())
            {
                if (string.IsNullOrWhiteSpace(pair.Key))
                {
                    continue;
                }

                if (pair.Value == null)
                {
                    Properties[pair.Key] = null;
                }
                else
                {
                    // Create builds the JSON property from the DTO property.
                    Properties[pair.Key] = DTJsonProperty.Create(pair.Value);
                }
            }
        }

        private void SetFilePaths(DTObject dto)
        {
            FilePaths ??= new List<string>();
            foreach (DTObjectFile file in dto?.Files ?? new List<DTObjectFile>())
            {
                // Null entries and files without an exported path are left out, so ToCanonical
                // cannot restore their content later.
                if (string.IsNullOrWhiteSpace(file?.ExportedFilePath))
                {
                    continue;
                }
                
                FilePaths.Add(file.ExportedFilePath);
            }
        }
    }
}
