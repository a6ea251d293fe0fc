/*
 * Groups a list of M-Files object versions with the new-object and duplicate-object configurations
 * that apply to them. Objects starts as an empty list rather than null.
 */
using MFiles.VAF.Common;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Config;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Config.DuplicateAction;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator
{
    public class ActionReferenceGroup
    {
        public List<ObjVerEx> Objects { get; set; } = new List<ObjVerEx>();
        public NewObject NewObjectConfig { get; set; }
        public DuplicateObject DuplicateObjectConfig { get; set; }
    }
}
