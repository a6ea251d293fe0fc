using System.Collections.Generic;
using Newtonsoft.Json;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Common.DuplicateDetection
{
    /// <summary>
    /// Describes which object type and key properties identify a duplicate and what to do when one
    /// is found.
    /// </summary>
    public class DuplicateDetectionSetting
    {
        /// <summary>
        /// Gets or sets duplicate detection object type.
        /// </summary>
        public int ObjectType { get; set; }

        /// <summary>
        /// Gets or sets property definitions to be tested.
        /// </summary>
        public IEnumerable<int> KeyProperties { get; set; }
        /// <summary>
        /// Gets or sets behavior on duplicate detection.
        /// </summary>
        public DuplicateObjectBehavior Behavior { get; set; }
    }
}
