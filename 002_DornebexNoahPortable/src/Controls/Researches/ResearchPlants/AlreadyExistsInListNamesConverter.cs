/*
 * Gives each distinct non-empty input string a short code, starting at "A" and advancing through
 * IncrementCodeString.IncementCode for every new input, so a repeated input gets back its first
 * code until ResetDictionary clears the mapping.
 */
using System.Collections.Generic;
using Dornebex.Noah.Portable.Tools;

namespace Dornebex.Noah.Portable.Controls.Researches.ResearchPlants {
    public class AlreadyExistsInListNamesConverter {
        private static readonly Dictionary<string, string> names;
        private static string currentName {
            get;
            set;
        }

        static AlreadyExistsInListNamesConverter() {
            names = new Dictionary<string, string>();
            ResetDictionary();
        }

        public static void ResetDictionary() {
            names.Clear();
            currentName = "A";
        }

        public static string Convert(string input) {
            // Null or empty input returns null and uses up no code.
            if(!string.IsNullOrEmpty(input)) {
                lock (names) {
                    if(names.ContainsKey(input))
                        return names[input];

                    // A new input takes the current code, and then the counter moves on for the
                    // next one.
                    string result = currentName;
                    names.Add(input, result);
                    currentName = IncrementCodeString.IncementCode("A", currentName);

                    return result;
                }
            }
            return null;
        }
    }
}
