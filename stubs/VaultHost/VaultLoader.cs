// VaultHost: the server's part. Builds an in-memory vault (MFilesAPI stand-in) from a JSON file:
// users, object types, value lists (with items), property definitions, workflows (states, transitions),
// classes and objects. Everything goes through the API's own add/create methods.
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using Newtonsoft.Json.Linq;

namespace Fenleno.VaultHost
{
    public static class VaultLoader
    {
        public static Vault Load(JObject json)
        {
            var vault = new Vault((string)json["name"] ?? "Sample Vault",
                (string)json["guid"] ?? Guid.NewGuid().ToString("B").ToUpperInvariant());

            foreach (JObject u in Items(json, "users"))
                vault.UserOperations.AddUserAccount(new UserAccount { ID = (int?)u["id"] ?? 0, LoginName = (string)u["login"] },
                    new LoginAccount { AccountName = (string)u["login"], UserName = (string)u["login"], FullName = (string)u["fullName"] ?? (string)u["login"], EmailAddress = (string)u["email"] ?? "" });

            foreach (JObject t in Items(json, "objectTypes"))
                AddType(vault, t, true);
            foreach (JObject t in Items(json, "valueLists"))
                AddType(vault, t, false);

            foreach (JObject p in Items(json, "propertyDefs"))
            {
                var admin = new PropertyDefAdmin();
                admin.PropertyDef.ID = (int?)p["id"] ?? 0;
                admin.PropertyDef.Name = (string)p["name"];
                admin.PropertyDef.DataType = DataType((string)p["dataType"]);
                admin.PropertyDef.ValueList = (int?)p["valueList"] ?? 0;
                admin.SemanticAliases.Value = (string)p["aliases"] ?? "";
                vault.PropertyDefOperations.AddPropertyDefAdmin(admin);
            }

            foreach (JObject w in Items(json, "workflows"))
            {
                var admin = new WorkflowAdmin();
                admin.Workflow.ID = (int?)w["id"] ?? 0;
                admin.Workflow.Name = (string)w["name"];
                admin.SemanticAliases.Value = (string)w["aliases"] ?? "";
                foreach (JObject s in Items(w, "states"))
                {
                    var state = new StateAdmin { ID = (int?)s["id"] ?? 0, Name = (string)s["name"] };
                    state.SemanticAliases.Value = (string)s["aliases"] ?? "";
                    admin.States.Add(-1, state);
                }
                foreach (JObject s in Items(w, "transitions"))
                {
                    var tr = new StateTransition { ID = (int?)s["id"] ?? 0, Name = (string)s["name"] ?? "", FromState = (int)s["from"], ToState = (int)s["to"] };
                    tr.SemanticAliases.Value = (string)s["aliases"] ?? "";
                    admin.StateTransitions.Add(-1, tr);
                }
                vault.WorkflowOperations.AddWorkflowAdmin(admin);
            }

            foreach (JObject c in Items(json, "classes"))
            {
                var admin = new ObjectClassAdmin
                {
                    ID = (int?)c["id"] ?? 0,
                    Name = (string)c["name"],
                    ObjectType = (int?)c["objectType"] ?? 0,
                    NamePropertyDef = (int?)c["nameProperty"] ?? 0,
                    Workflow = (int?)c["workflow"] ?? 0,
                    ForceWorkflow = (bool?)c["forceWorkflow"] ?? false,
                };
                admin.SemanticAliases.Value = (string)c["aliases"] ?? "";
                foreach (var pd in Items(c, "properties"))
                    admin.AssociatedPropertyDefs.Add(-1, new AssociatedPropertyDef { PropertyDef = (int)pd });
                vault.ClassOperations.AddObjectClassAdmin(admin);
            }

            return vault;
        }

        private static void AddType(Vault vault, JObject t, bool real)
        {
            var admin = new ObjTypeAdmin();
            admin.ObjectType.ID = (int?)t["id"] ?? 0;
            admin.ObjectType.NameSingular = (string)t["name"] ?? (string)t["singular"];
            admin.ObjectType.NamePlural = (string)t["plural"] ?? admin.ObjectType.NameSingular;
            admin.SemanticAliases.Value = (string)t["aliases"] ?? "";
            if (real)
                vault.ObjectTypeOperations.AddObjectTypeAdmin(admin);
            else
                vault.ValueListOperations.AddValueListAdmin(admin);
            foreach (JObject i in Items(t, "items"))
                vault.ValueListItemOperations.AddValueListItem(admin.ObjectType.ID,
                    new ValueListItem { ID = (int?)i["id"] ?? 0, Name = (string)i["name"], ValueListID = admin.ObjectType.ID }, true);
        }

        /// <summary>Creates (and checks in) an object described as { objectType, class, title, properties: { "id or alias": value } }.</summary>
        public static ObjectVersionAndProperties CreateObject(Vault vault, JObject o)
        {
            var props = new PropertyValues();
            var cls = new PropertyValue { PropertyDef = (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass };
            cls.TypedValue.SetValue(MFDataType.MFDatatypeLookup, ClassId(vault, o["class"]));
            props.Add(-1, cls);
            if (o["title"] != null)
                props.Add(-1, Value(vault, (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefNameOrTitle, o["title"]));
            foreach (var p in Properties(vault, o["properties"] as JObject))
                props.Add(-1, p);
            var files = new SourceObjectFiles();
            foreach (var f in (o["files"] as JArray) ?? new JArray())
                files.AddFile(Path.GetFileNameWithoutExtension((string)f), Path.GetExtension((string)f).TrimStart('.'), Path.GetFullPath((string)f));
            return vault.ObjectOperations.CreateNewObjectEx((int?)o["objectType"] ?? 0, props, files, files.Count == 1, true);
        }

        public static IEnumerable<PropertyValue> Properties(Vault vault, JObject properties)
        {
            if (properties == null)
                yield break;
            foreach (var p in properties.Properties())
                yield return Value(vault, PropertyId(vault, p.Name), p.Value);
        }

        public static int PropertyId(Vault vault, string idOrAlias)
            => int.TryParse(idOrAlias, out var id) ? id : vault.PropertyDefOperations.GetPropertyDefIDByAlias(idOrAlias);

        public static int ClassId(Vault vault, JToken idOrAlias)
            => idOrAlias == null ? 0 : idOrAlias.Type == JTokenType.Integer ? (int)idOrAlias : vault.ClassOperations.GetObjectClassIDByAlias((string)idOrAlias);

        public static int StateId(Vault vault, JToken idOrAlias)
            => idOrAlias.Type == JTokenType.Integer ? (int)idOrAlias : vault.WorkflowOperations.GetWorkflowStateIDByAlias((string)idOrAlias);

        /// <summary>A property value typed by its property definition.</summary>
        public static PropertyValue Value(Vault vault, int propertyDef, JToken value)
        {
            var def = vault.PropertyDefOperations.GetPropertyDef(propertyDef);
            var pv = new PropertyValue { PropertyDef = propertyDef };
            if (value == null || value.Type == JTokenType.Null)
                pv.TypedValue.SetValueToNULL(def.DataType);
            else if (def.DataType == MFDataType.MFDatatypeMultiSelectLookup)
                pv.TypedValue.SetValue(def.DataType, (value is JArray a ? a.Select(v => (int)v) : new[] { (int)value }).ToArray());
            else if (def.DataType == MFDataType.MFDatatypeLookup)
                pv.TypedValue.SetValue(def.DataType, (int)value);
            else if (def.DataType == MFDataType.MFDatatypeInteger)
                pv.TypedValue.SetValue(def.DataType, (int)value);
            else if (def.DataType == MFDataType.MFDatatypeFloating)
                pv.TypedValue.SetValue(def.DataType, (double)value);
            else if (def.DataType == MFDataType.MFDatatypeBoolean)
                pv.TypedValue.SetValue(def.DataType, (bool)value);
            else if (def.DataType == MFDataType.MFDatatypeDate || def.DataType == MFDataType.MFDatatypeTimestamp)
                pv.TypedValue.SetValue(def.DataType, (DateTime)value);
            else
                pv.TypedValue.SetValue(def.DataType, (string)value);
            return pv;
        }

        private static MFDataType DataType(string name)
        {
            switch ((name ?? "text").ToLowerInvariant())
            {
                case "integer": return MFDataType.MFDatatypeInteger;
                case "floating": case "number": return MFDataType.MFDatatypeFloating;
                case "boolean": return MFDataType.MFDatatypeBoolean;
                case "date": return MFDataType.MFDatatypeDate;
                case "timestamp": return MFDataType.MFDatatypeTimestamp;
                case "lookup": return MFDataType.MFDatatypeLookup;
                case "multiselectlookup": return MFDataType.MFDatatypeMultiSelectLookup;
                case "multilinetext": return MFDataType.MFDatatypeMultiLineText;
                default: return MFDataType.MFDatatypeText;
            }
        }

        public static IEnumerable<JToken> Items(JObject o, string name)
            => (o[name] as JArray) ?? Enumerable.Empty<JToken>();
    }
}
