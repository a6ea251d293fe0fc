using System;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.AddAction
{
    /// <summary>
    /// Adds the key with a new GUID (text) as value to the objects on the path.
    /// Mapper action "addObjKeyAndGuidValue", like AddObjectKeyAndValue.
    /// </summary>
    public class AddObjectKeyAndGuidValue : AddKey
    {
        public AddObjectKeyAndGuidValue(JObject json, string path, string newKey)
            : base(path, TraverseToPath(json, path), newKey, new JProperty(newKey, Guid.NewGuid().ToString()))
        {
        }
    }
}
