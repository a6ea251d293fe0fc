/*
 * Builds a plain-text HTTP body: the constructor stores whatever the inherited ConstructBody
 * returns for the object, template and variables. None of the structured-body hooks is supported;
 * each override throws NotImplementedException with the shared ErrorMessage, so any step that
 * needs to parse, navigate or edit the body as a tree fails with a message about array variables.
 */
using System;
using System.Collections.Generic;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.VAF.Config.Http.Variables;

namespace Fenleno.ExtensionKit.VAF.Integrations.HttpIntegration.HttpBodies
{
    public class RawBody : HttpBody<RawHttpBodyVariable, RawHttpBodySimpleParameter, RawHttpBodyArrayParameter>
    {
        private readonly string _text;

        public string Text => _text;

        public RawBody(
            ObjVerEx obj,
            string bodyTemplate,
            IEnumerable<RawHttpBodyVariable> variables)
        {
            // No parsing or post-processing follows, so Text is exactly the string ConstructBody
            // returns.
            _text = ConstructBody(obj, bodyTemplate, variables);
        }

        #region Overrides of HttpBody

        /// <summary>
        /// One message is shared by every override, so the failure reads the same whichever hook is
        /// reached first.
        /// </summary>
        private const string ErrorMessage = "Array variables are not supported in raw http body.";
        protected override object LoadBodyToObject(string bodyStr) => throw new NotImplementedException(ErrorMessage);

        protected override string ObjectToString(object obj) => throw new NotImplementedException(ErrorMessage);

        protected override IEnumerable<object> GetVariableParents(RawHttpBodyVariable variable, object obj) =>
            throw new NotImplementedException(ErrorMessage);

        protected override bool ArrayHasChildren(object array) => throw new NotImplementedException(ErrorMessage);

        protected override object GetFirstArrayElement(object array) => throw new NotImplementedException(ErrorMessage);

        protected override void RemoveTemplateFromArray(object array) => throw new NotImplementedException(ErrorMessage);

        protected override void AppendArray(object array, object element) => throw new NotImplementedException(ErrorMessage);

        protected override bool IsObject(object obj) => throw new NotImplementedException(ErrorMessage);

        protected override object Clone(object obj) => throw new NotImplementedException(ErrorMessage);

        protected override IEnumerable<object> GetAllObjectProperties(object obj) =>
            throw new NotImplementedException(ErrorMessage);

        protected override void SetPropValue(object property, object value) =>
            throw new NotImplementedException(ErrorMessage);

        protected override object GetPropValue(object prop) => throw new NotImplementedException(ErrorMessage);

        #endregion
    }
}
