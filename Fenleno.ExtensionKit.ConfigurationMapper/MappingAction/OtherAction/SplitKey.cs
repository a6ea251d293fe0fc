/*
 * Splits a key into two on every object the path reaches. It copies the key's value under each new
 * name with CopyKey, then removes the old key with RemoveKey.
 */
using Newtonsoft.Json.Linq;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.CopyAction;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.RemoveAction;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OtherAction
{
    public class SplitKey : MappingAction
    {
        private readonly string _firstProp;
        private readonly JObject _json;
        private readonly string _oldProp;
        private readonly string _secondProp;

        public SplitKey(JObject json, string path, string oldProp, string firstProp, string secondProp) : base(path,
            oldProp)
        {
            _json = json;
            _oldProp = oldProp;
            _firstProp = firstProp;
            _secondProp = secondProp;
        }

        protected override void ExecuteAction()
        {
            // The copies must run before the removal, because both read the old key. Each step is
            // its own action, so a failure surfaces wrapped twice: once by the step and once by
            // SplitKey.
            new CopyKey(_json, _path, _oldProp, _firstProp).Modify();

            new CopyKey(_json, _path, _oldProp, _secondProp).Modify();

            // After both copies the object still holds the new keys, so RemoveKey does not prune
            // it.
            new RemoveKey(_json, _path, _oldProp).Modify();
        }
    }
}
