/*
 * Version-change actions that read a version number from an object, move it down or up by a
 * configured step and return the new value as a property to write. The generic base only stores
 * the typed config. Each subclass's Execute builds a VersionNumber from the configured type and
 * property, reads the current number, changes it and wraps the resulting property value in a
 * VersioningActionResult. A null object, a null config or an unset version type gives null instead
 * of a result.
 */
using System;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Numbering;
using Fenleno.ExtensionKit.Common.Config.Versioning.Actions.VersionManipulation;

namespace Fenleno.ExtensionKit.Modules.Versioning.Actions
{
    /// <summary>
    /// Versioning action that handles version change.
    /// </summary>
    public abstract class BaseVersionAction<T> : IVersioningAction where T : NumberVersioningActionConfig
    {
        /// <summary>
        /// Implementations in this file return null, rather than throwing, when the object or the
        /// configuration is missing.
        /// </summary>
        public abstract VersioningActionResult Execute(ObjVerEx obj);

        /// <summary>
        /// Configuration
        /// </summary>
        public T Config { get; set; }

        /// <summary>
        /// Initializes the versioning action.
        /// </summary>
        protected BaseVersionAction(T config)
        {
            this.Config = config;
        }
    }

    /// <summary>
    /// Versioning action that decrements version.
    /// </summary>
    public class DecrementVersionAction : BaseVersionAction<DecrementVersionActionConfig>
    {

        public DecrementVersionAction(DecrementVersionActionConfig config) : base(config)
        {
        }

        /// <summary>
        /// Executes this action.
        /// </summary>
        public override VersioningActionResult Execute(ObjVerEx obj)
        {
            if (obj == null) 
                return null;

            if (this.Config == null)
                return null;

            NumberingType? type = this.Config?.VersionType;

            if (!type.HasValue)
                return null;

            VersionNumber vn = new VersionNumber(type.Value, this.Config.VersionProperty);

            // Format and the integer limits are passed through as configured; n may be null when
            // no number could be read, so the step below is applied only to an existing number.
            INumbering n = vn.GetNumberFromObject(obj, this.Config.Format, this.Config.IntegerMin, this.Config.IntegerMax);

            try
            {
                n?.Decrement(this.Config?.VersionChangeStep);
            }
            catch (Exception ex)
            {
                 // Any failure from Decrement is wrapped, with the original kept as the inner
                 // exception, so the message shows the number and the step.
                 throw new Exception($"Error decrementing version {n} by {this.Config?.VersionChangeStep}.", ex);
            }

            // With no number read, the configured default is written as it is, without the step
            // being applied to it.
            if (n == null)
                n = this.Config?.DefaultValue;

            var versionPropertyValue = vn.CreatePropertyValue(obj, n);

            // The result carries just the version property value.
            return new VersioningActionResult(new PropertyValue[] { versionPropertyValue }, null);
        }
    }

    /// <summary>
    /// Versioning action that increments version.
    /// </summary>
    public class IncrementVersionAction : BaseVersionAction<IncrementVersionActionConfig>
    {

        public IncrementVersionAction(IncrementVersionActionConfig config) : base(config)
        {
        }

        /// <summary>
        /// Executes this action.
        /// </summary>
        public override VersioningActionResult Execute(ObjVerEx obj)
        {
            if (obj == null) 
                return null;

            if (this.Config == null)
                return null;

            NumberingType? type = this.Config?.VersionType;

            if (!type.HasValue)
                return null;

            VersionNumber vn = new VersionNumber(type.Value, this.Config.VersionProperty);

            // As in the decrement action, n may be null here and is then replaced by the default.
            INumbering n = vn.GetNumberFromObject(obj, this.Config.Format, this.Config.IntegerMin, this.Config.IntegerMax);

            try
            {
                n?.Increment(this.Config?.VersionChangeStep);
            }
            catch (Exception ex)
            {
                 // Keeps the original failure as the inner exception and names the number and step
                 // in the message.
                 throw new Exception($"Error incrementing version {n} by {this.Config?.VersionChangeStep}.", ex);
            }

            // The default is used unchanged, not incremented.
            if (n == null)
                n = this.Config?.DefaultValue;

            var versionPropertyValue = vn.CreatePropertyValue(obj, n);

            return new VersioningActionResult(new PropertyValue[] { versionPropertyValue }, null);
        }
    }

}
