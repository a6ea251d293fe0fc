/*
 * Base for mapping actions that find their targets by property name anywhere in the configuration,
 * not by path. Modify runs the subclass's ExecuteAction and rethrows any failure as a
 * MappingActionException with the type name, no path and the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction;
using Fenleno.ExtensionKit.ConfigurationMapper.Exceptions;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction
{
    /// <summary>
    /// The abstract base class for all actions that change elements anywhere in the config.
    /// Derived classes need to implement ExecuteAction method.
    /// </summary>
    public abstract class MappingActionAnywhere : IMappingAction
    {
        protected readonly string _key;
        protected readonly JObject _json;

        protected MappingActionAnywhere(JObject json, string key)
        {
            _key = key;
            _json = json;
        }

        public bool Modify()
        {
            try
            {
                return ExecuteAction();
            }
            catch (Exception e)
            {
                throw new MappingActionException(GetType().Name, null, _key, e);
            }
        }

        protected abstract bool ExecuteAction();

        protected List<JObject> GetObjects()
        {
            if (string.IsNullOrWhiteSpace(_key)) return null;

            // The search covers the root and every nested object, including objects inside arrays.
            // A property set to JSON null is still a token, so its object counts. A blank key
            // gives null, not an empty list.
            return _json?.DescendantsAndSelf()
                .OfType<JObject>()
                .Where(t => t[_key] != null)
                .ToList();
        }
        
    }
}
