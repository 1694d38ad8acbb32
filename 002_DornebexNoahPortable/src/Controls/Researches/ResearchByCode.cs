using System;
using System.Linq;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Controls.Researches
{
    /// <summary>
    /// The research screens' choice of a research. The service loads researches by id alone: the
    /// code is looked for among the researches of every state, each loaded through the cache, and
    /// the phases of the one found come by number.
    /// </summary>
    public static class ResearchByCode
    {
        /// <summary>
        /// onFound runs once, on the UI thread, with the research (null when none has the code),
        /// its phases and, when none was found or its phases could not be listed, what to tell.
        /// </summary>
        public static void FindAsync(string code, Action<Research, ResearchPhase[], string> onFound)
        {
            var states = (ResearchState[])Enum.GetValues(typeof(ResearchState));
            CacheObject.ListResearchesAsync(null, false, states, null, (ids, total, ex) =>
            {
                var found = ids?.Select(x => CacheObject.LoadResearch(x))
                    .FirstOrDefault(x => string.Equals(x?.Code, code, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                {
                    // Without a list (the call failed) nothing tells whether the code exists.
                    var error = ids == null ? "The researches could not be listed" + (ex == null ? "" : ": " + ex.Message)
                        : $"The research {code} does not exist";
                    Global.Action(() => onFound(null, new ResearchPhase[0], error));
                    return;
                }
                // The server's refusal of the phases reaches this callback, not the listing's.
                CacheObject.ListResearchPhasesAsync(found.Id, (idPhases, phasesEx) =>
                {
                    var phases = (idPhases ?? new Guid[0])
                        .Select(x => CacheObject.LoadResearchPhase(x))
                        .Where(x => x != null)
                        .OrderBy(x => x.Number)
                        .ToArray();
                    var error = phasesEx == null ? null : "The research's phases could not be listed: " + phasesEx.Message;
                    Global.Action(() => onFound(found, phases, error));
                });
            });
        }
    }
}
