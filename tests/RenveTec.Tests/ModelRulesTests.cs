/*
 * Checks model rules with no app running: an area's level counts itself and each ancestor, and
 * domain and shift names resolve to display text, icon and colour constants, with the shift "None"
 * shown as "Day".
 */
using RenveTec.Models;
using RenveTecCommon.Models;
using Xunit;

namespace RenveTec.Tests
{
    /// <summary>
    /// Rules of the app's models that the jobs rest on, without the app running.
    /// </summary>
    public class ModelRulesTests
    {
        [Fact]
        public void AreaLevelCountsTheAreaAndItsAncestors()
        {
            // Each Area takes its parent in the constructor, so the levels are 1, 2 and 3 going
            // down the chain.
            var plant = new Area(new MobileAreaVM { ID = 10 });
            var line = new Area(new MobileAreaVM { ID = 11 }, plant);
            var furnace = new Area(new MobileAreaVM { ID = 13 }, line);

            Assert.Equal(new[] { 1, 2, 3 }, new[] { plant.Level, line.Level, furnace.Level });
        }

        [Fact]
        public void DomainAndShiftNamesResolveToTextIconAndColour()
        {
            var safety = new DomainObject("Safety");
            var night = new PosteObject("Night");
            var none = new PosteObject("None");

            Assert.Equal("Safety", safety.TranslatedName);
            Assert.Equal(DomainConstants.Safety_icon, safety.Icon);
            Assert.Equal(DomainConstants.Safety_hex, safety.HexColor);
            Assert.Equal("Night", night.TranslatedName);
            Assert.Equal(PosteConstants.Night_hex, night.HexColor);
            // "None" keeps its translated name but shows as "Day" through RealTranslatedName.
            Assert.Equal("Day", none.RealTranslatedName);
        }
    }
}
