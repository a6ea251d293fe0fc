/*
 * Splits one key into two by copying its value to both new names and then removing the original,
 * reusing CopyKey and RemoveKey on the same path.
 */
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.CopyAction;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.RemoveAction;

using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.OtherAction
{
    public class SplitKey : MappingActionOnPath
    {
        private readonly JObject _json;
        private readonly string _firstProp, _secondProp, _oldProp;

        public SplitKey(JObject json, string path, string oldProp, string firstProp, string secondProp) : base(path,
            oldProp)
        {
            _json = json;
            _oldProp = oldProp;
            _firstProp = firstProp;
            _secondProp = secondProp;
        }

        protected override bool ExecuteAction()
        {
            var modified = false;
            modified = new CopyKey(_json, _path, _oldProp, _firstProp).Modify();
            // Each step runs only if the previous one reported a change, so the original is
            // removed only after both copies found it; if no object has the key, the JSON is
            // untouched.
            if (modified) modified = new CopyKey(_json, _path, _oldProp, _secondProp).Modify();
            if (modified) modified = new RemoveKey(_json, _path, _oldProp).Modify();
            return modified;
        }
    }
}
