using MFilesAPI;
using System;

namespace Fenleno.ExtensionKit.Common.Config.Common.Calendar
{
    /// <summary>
    /// Represents a date that can be matched against a given date.
    /// </summary>
    internal interface IDate
    {
        /// <summary>
        /// Checks whether the given date matches.
        /// </summary>
        /// <param name="vault">Vault.</param>
        /// <param name="date">Date to check.</param>
        /// <returns>True if the date matches.</returns>
        bool DateMatches(Vault vault, DateTime date);
    }
}
