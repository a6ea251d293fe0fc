/*
 * Fills a plain-text body template for an M-Files object and stores it in Text. Only the inherited
 * ConstructBody is used, and it is always called with removeEmptyElements false. Every hook for
 * parsed structures throws NotImplementedException with the same message, so any array variable
 * fails there instead of producing a partial body. RemoveEmptyElements is the only hook with a
 * result.
 */
using MFiles.VAF.Common;
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.HttpBodies
{
    public class RawBody : HttpBody<RawHttpBodyVariable, RawHttpBodySimpleParameter, RawHttpBodyArrayParameter>
    {
        private readonly string _text;

        private const string ArrayErrorMessage = "Array variables are not supported in raw http body.";

        public string Text => _text;

        public RawBody(ObjVerEx obj, string bodyTemplate, IEnumerable<RawHttpBodyVariable> variables)
        {
            // False is fixed here because raw text has no elements to remove.
            _text = ConstructBody(obj, bodyTemplate, variables, false);
        }
        protected override object LoadBodyToObject(string bodyStr)
        {
            // Raw text is never parsed into an object, so this and the structural hooks below
            // cannot take part in array handling.
            throw new NotImplementedException(ArrayErrorMessage);
        }

        protected override string ObjectToString(object obj)
        {
            throw new NotImplementedException(ArrayErrorMessage);
        }

        protected override IEnumerable<object> GetVariableParents(RawHttpBodyVariable variable, object obj)
        {
            throw new NotImplementedException(ArrayErrorMessage);
        }

        protected override bool ArrayHasChildren(object array)
        {
            throw new NotImplementedException(ArrayErrorMessage);
        }

        protected override object GetFirstArrayElement(object array)
        {
            throw new NotImplementedException(ArrayErrorMessage);
        }

        protected override void RemoveTemplateFromArray(object array)
        {
            throw new NotImplementedException(ArrayErrorMessage);
        }

        protected override void AppendArray(object array, object element)
        {
            throw new NotImplementedException(ArrayErrorMessage);
        }

        protected override bool IsObject(object obj)
        {
            throw new NotImplementedException(ArrayErrorMessage);
        }

        protected override object Clone(object obj)
        {
            throw new NotImplementedException(ArrayErrorMessage);
        }

        protected override IEnumerable<object> GetAllObjectProperties(object obj)
        {
            throw new NotImplementedException(ArrayErrorMessage);
        }

        protected override void SetPropValue(object property, object value)
        {
            throw new NotImplementedException(ArrayErrorMessage);
        }

        protected override object GetPropValue(object prop)
        {
            throw new NotImplementedException(ArrayErrorMessage);
        }

        protected override string RemoveEmptyElements(string bodyStr)
        {
            // The text is returned unchanged; it has no element structure that could be pruned.
            return bodyStr;
        }
    }
}
