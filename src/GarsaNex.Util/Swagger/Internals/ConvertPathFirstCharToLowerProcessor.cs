/*
 * Lowercases the first character of each path segment of every generated OpenAPI operation when
 * that character is an uppercase ASCII letter, and always keeps the operation.
 */
using NSwag.Generation.Processors;
using NSwag.Generation.Processors.Contexts;
using System.Text.RegularExpressions;

namespace GarsaNex.Util.Swagger.Internals
{
    partial class ConvertPathFirstCharToLowerProcessor : IOperationProcessor
    {
        public bool Process(OperationProcessorContext context)
        {
            // The lookbehind matches only an uppercase letter right after a slash, so
            // "/api/User/GetList" becomes "/api/user/getList" and "/api/{Id}" is unchanged.
            context.OperationDescription.Path = SegmentFirstUpperCharRegex().Replace(context.OperationDescription.Path, x => x.Value.ToLower());
            return true;
        }

        // /\/[A-Z]/
        [GeneratedRegex(@"(?<=/)([A-Z])")]
        private static partial Regex SegmentFirstUpperCharRegex();
    }
}
