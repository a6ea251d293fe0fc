/*
 * Builds a plain-text HTTP request body by filling a template through the base class's
 * ConstructBody. The text is computed once, in the constructor, and exposed read-only through
 * Text. Every override that would parse, walk, clone or edit an object tree throws
 * NotImplementedException with the message that array variables are not supported, so any
 * base-class path that reaches them fails. RemoveEmptyElements is the only override that works,
 * and it returns the text unchanged.
 */
using System;
using System.Collections.Generic;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;

namespace Fenleno.ExtensionKit.Common.HttpBodies
{
    public class RawBody : HttpBody<RawHttpBodyVariable, RawHttpBodySimpleParameter, RawHttpBodyArrayParameter>
    {
        private const string message = "Array variables are not supported in raw http body.";

        public string Text { get; }

        public RawBody(
            string bodyTemplate,
            IEnumerable<RawHttpBodyVariable> variables,
            Vault vault, MFiles.VAF.Common.ObjVerEx obj = null)
        {
            // The body is built eagerly, so any exception from ConstructBody surfaces when a
            // RawBody is created. The flag, vault and optional object are passed straight through
            // to the base class.
            Text = ConstructBody(bodyTemplate, variables, false, vault, obj);
        }

        /// <summary>
        /// Raw text is never turned into an object, so it cannot be loaded or serialised.
        /// </summary>
        protected override object LoadBodyToObject(string bodyStr)
        {
            throw new NotImplementedException(message);
        }

        protected override string ObjectToString(object obj)
        {
            throw new NotImplementedException(message);
        }

        /// <summary>
        /// Locating a variable's parent objects needs an object tree, which raw text does not have.
        /// </summary>
        protected override IEnumerable<object> GetVariableParents(RawHttpBodyVariable variable, object obj)
        {
            throw new NotImplementedException(message);
        }

        protected override bool ArrayHasChildren(object array)
        {
            throw new NotImplementedException(message);
        }

        protected override object GetFirstArrayElement(object array)
        {
            throw new NotImplementedException(message);
        }

        protected override void RemoveTemplateFromArray(object array)
        {
            throw new NotImplementedException(message);
        }

        protected override void AppendArray(object array, object element)
        {
            throw new NotImplementedException(message);
        }

        protected override bool IsObject(object obj)
        {
            throw new NotImplementedException(message);
        }

        protected override object Clone(object obj)
        {
            throw new NotImplementedException(message);
        }

        protected override IEnumerable<object> GetAllObjectProperties(object obj)
        {
            throw new NotImplementedException(message);
        }

        protected override void SetPropValue(object property, object value)
        {
            throw new NotImplementedException(message);
        }

        protected override object GetPropValue(object prop)
        {
            throw new NotImplementedException(message);
        }

        /// <summary>
        /// Raw text has no elements to prune, so the body passes through as is.
        /// </summary>
        protected override string RemoveEmptyElements(string bodyStr)
        {
            return bodyStr;
        }
    }
}
