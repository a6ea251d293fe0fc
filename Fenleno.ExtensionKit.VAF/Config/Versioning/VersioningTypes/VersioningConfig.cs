/*
 * A non-generic base that lets callers use any versioning config through its value type and its
 * two calculations without knowing T.
 */
using MFilesAPI;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Common.Numbering;
using MFiles.VAF.Extensions;
using Fenleno.ExtensionKit.VAF.Config.Common.Numbering;
using System;

namespace Fenleno.ExtensionKit.VAF.Config.Versioning.VersioningTypes
{
    public abstract class VersioningConfig
        : NumberingConfig
    {
        #region Properties

        abstract public NewNumberingValueType? Type { get; set;  }

        #endregion

        #region Service methods

        public abstract INumbering CalculateStaticVersion();

        /// <summary>
        /// Returns the value that follows curr, using obj and prop as the subclass needs.
        /// </summary>
        public abstract INumbering Next(INumbering curr, ObjVerEx obj, MFIdentifier prop);

        #endregion
    }
}
