/*
 * Carries created and updated counts and collected errors; Errors stays null unless assigned.
 */
namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Actions
{
    using System;
    using System.Collections.Generic;


    public class ReadUpdateResult
    {
        public int Created { get; set; }
        public int Updated { get; set; }
        public List<Exception> Errors { get; set; }
    }
}
