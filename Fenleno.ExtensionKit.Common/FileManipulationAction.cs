/*
 * A flag set of file changes whose powers of two combine, so Added | ContentUpdated equals 5.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common
{
    [Flags]
    public enum FileManipulationAction
    {
        [EnumMember] None = 0,
        [EnumMember] Added = 1,
        [EnumMember] Removed = 2,
        [EnumMember] ContentUpdated = 4,
        [EnumMember] RenamedOrTitleChanged = 8
    }
}
