using System.Collections.Generic;
using System.Linq;
using Tvsu.Beans;
using Tvt.XmlPackage;

namespace Tvsu.Coreq
{
    /// <summary>
    /// Puts the co-requisites of each update before it.
    /// </summary>
    public class LoadCoreqsProcessor
    {
        /// <summary>
        /// Returns the updates with each one's co-requisites placed before it, once: one already
        /// in the list is moved there, any other is added with the same status and IsSpecified
        /// false.
        /// </summary>
        public Update[] ProcessUpdates(Update[] ups)
        {
            List<Update> result = new List<Update>();
            foreach (Update update in ups)
            {
                foreach (Package coreq in update.Package.Coreqs ?? new Package[0])
                {
                    if (!result.Any(u => u.Package.Id == coreq.Id))
                    {
                        result.Add(ups.FirstOrDefault(u => u.Package.Id == coreq.Id)
                            ?? new Update { Package = coreq, Status = update.Status, IsSpecified = false });
                    }
                }
                if (!result.Contains(update))
                {
                    result.Add(update);
                }
            }
            return result.ToArray();
        }
    }
}
