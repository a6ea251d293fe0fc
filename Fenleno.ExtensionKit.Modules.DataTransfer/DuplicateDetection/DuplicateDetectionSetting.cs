/*
 * Carries a duplicate-detection rule as plain integer IDs, in the shapes GetOriginal takes for its
 * object type and property list.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Common.DuplicateDetection;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.DuplicateDetection
{
    public class DuplicateDetectionSetting
    {
        private int objectType;
        private IEnumerable<int> keyProperties;
        private DuplicateObjectBehavior behavior;
        public int ObjectType { get => objectType; set => objectType = value; }
        /// <summary>
        /// GetOriginal returns null for a null or empty list of this shape.
        /// </summary>
        public IEnumerable<int> KeyProperties { get => keyProperties; set => keyProperties = value; }
        public DuplicateObjectBehavior Behavior { get => behavior; set => behavior = value; }
    }
}
