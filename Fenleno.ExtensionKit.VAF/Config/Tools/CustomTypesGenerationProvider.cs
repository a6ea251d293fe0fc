/*
 * A Newtonsoft.Json.Schema generation provider that replaces the generated schema for chosen
 * types. SearchConditionsJA and TypedValueJA get a plain object schema. Members of any contract
 * whose created type implements IFunctionParameter get a schema that accepts string, number,
 * integer or boolean. Returning null for every other type leaves the generator's default schema in
 * place.
 */
using System;

using System.Linq;

using MFiles.VAF.Configuration.JsonAdaptor;

using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Schema.Generation;
using Newtonsoft.Json.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common.TypedValueFunctionSetters;

namespace Fenleno.ExtensionKit.VAF.Config.Tools
{
    public class CustomTypesGenerationProvider : JSchemaGenerationProvider
    {
        public override JSchema GetSchema(JSchemaTypeGenerationContext context)
        {
            // Create object schema for SearchConditionJA and TypedValueJA to prevent generation of very large schemas
            if (context.ObjectType == typeof(SearchConditionsJA) || context.ObjectType == typeof(TypedValueJA))
            {
                // Passing true makes the root schema nullable, so null is accepted as well.
                return new JSchemaGenerator().Generate(typeof(object), true);
            }

            // The comparison with true treats a missing ParentContract or CreatedType as false, so
            // those cases fall through to null.
            if (context.ParentContract?.CreatedType?.GetInterfaces().Contains(typeof(IFunctionParameter)) == true)
            {
                var schema = new JSchemaGenerator().Generate(typeof(object), true);
                // Replaces whatever type the generated schema had with the four scalar JSON types.
                schema.Type = JSchemaType.String | JSchemaType.Number | JSchemaType.Integer | JSchemaType.Boolean;

                return schema;
            }

            // A null result tells the generator to build the schema by its normal rules.
            return null;
        }
    }
}
