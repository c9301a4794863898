/*
 * Appends a "value=name: description" list of an enum's members to the schema description of
 * enum-typed properties, unwrapping nullable enums first and skipping schemas that already contain
 * that text.
 */
using System;
using NJsonSchema.Generation;

using System.Linq;

namespace GarsaNex.Util.Swagger.Internals
{
    class EnumDescriptionSchemaProcessor : ISchemaProcessor
    {
        public void Process(SchemaProcessorContext context)
        {
            // Without unwrapping, a nullable enum property would fail the IsEnum check and get no
            // list.
            var type = Nullable.GetUnderlyingType(context.ContextualType.Type) ?? context.ContextualType.Type;
            if (!type.IsEnum || !context.Schema.IsEnumeration) return;

            // 拼接枚举项的描述
            var enumDescriptions = string.Join("; ",
                Enum.GetValues(type).Cast<Enum>().Select(x => x.Description == "" ? $"{Convert.ToInt64(x)}={x.ToString()}" : $"{Convert.ToInt64(x)}={x.ToString()}: {x.Description}"));

            // 如果 Schema 已存在描述，追加枚举描述；否则设置新描述
            var schema = context.Schema;
            // Skips the append when the exact list is already present, so processing the same
            // schema again does not duplicate it.
            if (schema.Description?.Contains(enumDescriptions) == true)
            {
                return;
            }

            // An existing description is kept and the list goes on a new line after it.
            schema.Description = string.IsNullOrEmpty(schema.Description) ? enumDescriptions : schema.Description + "\n" + enumDescriptions;
        }
    }
}
