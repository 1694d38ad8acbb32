/*
 * Tests two code generators: the converter that gives each distinct plant name the next letter
 * code, and IncementCode, which picks its numbering scheme from the form of its start value.
 */
using Dornebex.Noah.Portable.Controls.Researches.ResearchPlants;
using Dornebex.Noah.Portable.Tools;
using Xunit;

namespace NoahPortable.Tests.Tools
{
    public class IncrementCodeStringTests
    {
        [Fact]
        public void PlantNamesGetLetterCodesInTurn()
        {
            // The converter keeps its name-to-code dictionary between calls, so it is reset first
            // for the codes to start again at A.
            AlreadyExistsInListNamesConverter.ResetDictionary();
            string last = null;
            for (int i = 1; i <= 27; i++)
            {
                last = AlreadyExistsInListNamesConverter.Convert("plant " + i);
                if (i == 26)
                {
                    Assert.Equal("Z", last);
                }
            }
            Assert.Equal("AA", last);
            // A name seen before gets its earlier code back and takes no new one.
            Assert.Equal("A", AlreadyExistsInListNamesConverter.Convert("plant 1"));
            Assert.Null(AlreadyExistsInListNamesConverter.Convert(""));
        }

        [Fact]
        public void TheFormOfTheStartPicksTheScheme()
        {
            // Digits count on; "A001" keeps its prefix and zero-padding, so A009 gives A010;
            // letters carry like digits, so AZ gives BA; "a-b" fits no scheme.
            Assert.Equal("100", IncrementCodeString.IncementCode("1", "99"));
            Assert.Equal("A010", IncrementCodeString.IncementCode("A001", "A009"));
            Assert.Equal("BA", IncrementCodeString.IncementCode("A", "AZ"));
            Assert.Null(IncrementCodeString.IncementCode("a-b", "a-b"));
        }
    }
}
