/*
 * Turns a sequence of problem reports into a JSON string holding one object per problem, with its
 * name, severity caption, message and locations. For each location, two helpers pick out an
 * element and a document from document or project locations, and their IDs are written as text, or
 * as empty strings when nothing applies.
 */
using System.Collections.Generic;
using System.Linq;
using Zenranix.Modeler.Common;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Newtonsoft.Json.Linq;

namespace Zenranix.TorreTix
{
    internal interface IProblemsSerializer
    {
        string SerializeToJson(IEnumerable<IProblemInfo> problems);
    }

    [Service]
    internal class ProblemsSerializer : IProblemsSerializer
    {
        public string SerializeToJson(IEnumerable<IProblemInfo> problems)
        {
            // The LINQ queries are deferred, so the problems and their locations are enumerated
            // only while FromObject builds the JSON tree.
            return JObject.FromObject(
                new 
                {
                    problems = from p in problems
                        select new
                        {
                            Name = p.Name,
                            Severity = p.Severity.GetCaption(),
                            Message = p.Message,
                            Locations = from l in p.Locations
                                select new
                                {
                                    // Falling back to "" keeps both ID keys present as strings
                                    // even for locations with no element or document.
                                    ElementId = GetElement(l)?.ID.ToString() ?? "",
                                    DocumentId = GetDocument(l)?.ID.ToString() ?? "", 
                                    ElementText = l.GetElementText(),
                                    DocumentText = l.GetDocumentText(),
                                    ModuleText = l.GetModuleText(),
                                }
                        }
                        
                }).ToString();
            
        }

        private static IStorageUnit GetDocument(Location location)
        {
            DocumentLocation documentLocation = location as DocumentLocation;
            if (documentLocation != null)
            {
                return documentLocation.Document;
            }

            // A project location contributes its unit, and any other location kind yields null.
            return (location as ProjectLocation)?.Unit;
        }

        private static IDocumentObject GetElement(Location location)
        {
            DocumentLocation documentLocation = location as DocumentLocation;
            // An object that is the document itself is not reported as an element, so a location
            // pointing at a whole document gets an empty ElementId.
            if (documentLocation != null && documentLocation.Object != documentLocation.Document)
            {
                return documentLocation.Object;
            }

            return null;
        }
    }

}
