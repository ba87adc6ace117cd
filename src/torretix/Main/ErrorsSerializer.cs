/*
 * Builds a JSON report from an ErrorContents value. Each build error becomes an object with a
 * message and details, and each problem is converted by ProblemsUtil. The result is returned as an
 * indented JSON string under "errors" and "problems".
 */
using System.Linq;
using Zenranix.Modeler.Common;
using Zenranix.Modeler.Utility;
using Newtonsoft.Json.Linq;

namespace Zenranix.TorreTix
{
    [Service]
    internal class ErrorsSerializer : IErrorsSerializer
    {
        public string SerializeToJson(ErrorContents errorContents)
        {
            var jsonObject = JObject.FromObject(new
            {
                errors = errorContents.BuildErrors.Select(ErrorToObject),
                problems = errorContents.Problems.Select(ProblemsUtil.ProblemToObject)
            });
            return jsonObject.ToString();
        }

        private static object ErrorToObject(IBuildError error)
        {
            // A null message or null details is written as an empty string, so both keys always
            // hold strings.
            return new
            {
                message = error.Message ?? "",
                details = error.Details ?? ""
            };
        }
    }
}
