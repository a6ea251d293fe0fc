/*
 * Versioning choices: whether a new number is static or numbered, and which action a versioning
 * rule takes.
 */
using System;

namespace Fenleno.ExtensionKit.VAF.Config.Versioning
{
    #region Enum
    public enum NewNumberingValueType
    {
        Static = 0,
        Numbered = 1
    }
    public enum VersioningActionType
    {
        SetVersion = 0,
        IncrementVersion = 1,
        DecrementVersion = 2,
        ObjectSnapshot = 3
    }
    #endregion Enum
}
