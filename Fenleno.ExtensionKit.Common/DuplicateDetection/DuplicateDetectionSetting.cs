/*
 * Two data-only settings classes pair an object type and key property IDs with a
 * DuplicateBehavior; the Ext form also carries a TransferType in OverwriteBehaviour.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using MFiles.VAF.Configuration.JsonAdaptor;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;

namespace Fenleno.ExtensionKit.Common.DuplicateDetection
{
    // ReSharper disable once InconsistentNaming
    public class DuplicateDetectionSetting
    {
        public int ObjectType { get; set; }
        
        /// <summary>
        /// This has the same form as the propertyIdentifiers argument that
        /// DuplicateDetection.GetOriginal takes.
        /// </summary>
        public IEnumerable<int> KeyProperties { get; set; }
        
        public DuplicateBehavior Behavior { get; set; }
    }

    // ReSharper disable once InconsistentNaming
    public class DuplicateDetectionSettingExt
    {
        public int ObjectType { get; set; }
        
        public IEnumerable<int> KeyProperties { get; set; }
        
        public DuplicateBehavior Behavior { get; set; }
        
        public TransferType OverwriteBehaviour { get; set; }
    }
}
