/*
 * Carries one vault object between systems: its identity (vault, ID, external ID, type, version),
 * title, owner and parent links, class, files and properties keyed by string. It can be built from
 * raw values or from an ObjVerEx through MFilesToDtoConverter. SetID and UnsetID keep ExternalID
 * equal to the decimal text of ID. UnsetIDs marks an object inactive by making its ID negative,
 * then does the same for every object reachable through its lookup properties, using a visited set
 * so that reference cycles end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object
{
    public class DTObject
    {
        public string Vault { get; set; }
        public int ID { get; private set; }
        public string ExternalID { get; set; }
        public Int32? Version { get; set; }
        public string Title { get; set; }
        public DTObject Owner { get; set; }
        public DTObject Parent { get; set; }
        public DTObjectType Type { get; set; }
        public DTObjectClass Class { get; set; }
        /// <summary>
        /// True only when a class is assigned, which the first constructor never does.
        /// </summary>
        public bool RealObject { get { return Class != null; } }
        public List<DTObjectFile> Files { get; set; }
        public Dictionary<String, DTProperty> Properties { get; set; }

        /// <summary>
        /// Version, Class, Properties and Files stay null here; only the longer constructor fills
        /// them.
        /// </summary>
        public DTObject(string vault, int id, string externalID, string title, DTObjectType type, DTObject owner, DTObject parent)
        {
            Owner = owner;

            Parent = parent;

            Vault = vault;
            ID = id;
            ExternalID = externalID;
            Title = title;
            Type = type;

        }

        public DTObject(string vault, int id, string externalID, string title, DTObjectType type, Int32? version = null, DTObjectClass @class = null, Dictionary<string, DTProperty> properties = null, IEnumerable<DTObjectFile> files = null, DTObject owner = null, DTObject parent = null)
            : this(vault, id, externalID, title, type, owner, parent)
        {
            Version = version;
            Class = @class;
            Properties = properties;
            // A null files argument becomes an empty list, so Files is never null afterwards,
            // though Properties may still be null.
            Files = (files != null) ? files.ToList() : null;
            if (Files == null)
                Files = new List<DTObjectFile>();
        }

        /// <summary>
        /// Fields are copied from the converter's result except Owner and Parent, which stay null.
        /// </summary>
        public DTObject(MFiles.VAF.Common.ObjVerEx obj, bool downloadFiles)
        {
            if (obj == null) { throw new ArgumentNullException("obj"); }

            var dto = MFilesToDtoConverter.ToDTObject(obj, downloadFiles, null, null);

            // A null converter result is reported as an ArgumentNullException named "dto".
            if (dto == null) { throw new ArgumentNullException("dto"); }

            Vault = dto.Vault;
            ID = dto.ID;
            Properties = dto.Properties;
            ExternalID = dto.ExternalID;
            Files = dto.Files;
            Version = dto.Version;
            Class = dto.Class;
            Title = dto.Title;
            Type = dto.Type;

        }

        public string ObjVerString()
        {
            // For example, type id 0, ID 15 and version 3 give "(0-15-3)"; a null Type or Version
            // leaves that segment empty, as in "(-15-)".
            return string.Format("({0}-{1}-{2})", Type?.Id, ID, Version);
        }
        public string ObjIdString()
        {
            return string.Format("({0}-{1})", Type?.Id, ID);
        }

        /// <summary>
        /// For example, SetID(42) sets ExternalID to "42"; calling it again with the same id
        /// changes nothing.
        /// </summary>
        public void SetID(int id)
        {
            if (ID == id)
                return;
            
            ID = id;
            ExternalID = id.ToString();
        }

        /// <summary>
        /// Marks the objectID inactive.
        /// 
        /// </summary>
        public void UnsetID()
        {
            // Negative IDs are already inactive, so calling this twice has no further effect; an
            // ID of 0 passes through and stays 0, with ExternalID "0".
            if (ID < 0)
                return;

            // For example, ID 15 becomes -15 and ExternalID becomes "-15".
            ID = ID < 0 ? ID : -ID;
            ExternalID = ID.ToString();
        }
        
        /// <summary>
        /// Recursive function
        /// Marks itself and the objects referenced by its lookup properties as inactive.
        /// </summary>
        public void UnsetIDs()
        {
            // A fresh set per call; DTObject does not override equality, so visited objects are
            // tracked by reference.
            UnsetIDs(new HashSet<DTObject>());
        }

        private void UnsetIDs(HashSet<DTObject> visited)
        {
            // Each object is visited once, so a reference cycle reaching it again stops here.
            if (!visited.Add(this))
                return;

            UnsetID();

            if (Properties == null)
                return;

            // Only single and multiple lookup properties are followed; other property kinds and
            // null lookup entries are skipped.
            foreach (var property in Properties)
            {
                if (property.Value is DTLookupProperty singleLookup)
                {
                    singleLookup.LookupValue?.UnsetIDs(visited);
                    continue;
                }

                if (!(property.Value is DTLookupsProperty multiLookup))
                    continue;

                if (multiLookup.LookupsValue == null)
                    continue;

                if (!multiLookup.LookupsValue.Any())
                    continue;

                foreach (var lookup in multiLookup.LookupsValue)
                    lookup?.UnsetIDs(visited);
            }
        }
    }
}
