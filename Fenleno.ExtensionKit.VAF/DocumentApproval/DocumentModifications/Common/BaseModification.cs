using System;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Common
{
    /// <summary>
    /// Base class for modifications.
    /// </summary>
    public abstract class BaseModification
    {
        /// <summary>
        /// Configuration for the modification.
        /// </summary>
        public Configuration Config { get; }

        /// <summary>
        /// Creates a new modification of file.
        /// </summary>
        protected BaseModification(Configuration config)
        {
            // A null configuration fails here, so subclasses can use Config without checking it.
            Config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// Validates whether modification can be executed.
        /// </summary>
        public virtual void Validate(Vault vault, ObjVer obj, ObjectFile objFile, string file)
        {
            if (vault == null) throw new ArgumentNullException(nameof(vault), "Vault cannot be null.");

            if (obj == null) throw new ArgumentNullException(nameof(obj), "Object to be modified cannot be null.");

            if (objFile == null)
                throw new ArgumentNullException(nameof(objFile), "File on object to be modified cannot be null.");

            // Empty or whitespace-only paths are rejected as well as null, still with
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(file)) throw new ArgumentNullException(nameof(file), "File to be modified must exist.");
        }

        /// <summary>
        /// Modifies (and returns) file.
        /// </summary>
        public string Execute(Vault vault, ObjVer obj, ObjectFile objFile, string file)
        {
            // Validation always runs before Modify, so overrides of Validate can add checks but
            // cannot be skipped by callers of Execute.
            Validate(vault, obj, objFile, file);
            // The returned string is whatever Modify produces, which may differ from the input
            // file.
            return Modify(vault, obj, objFile, file);
        }
        
        /// <summary>
        /// Implements the modifications.
        /// </summary>
        protected abstract string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file);
    }
}
