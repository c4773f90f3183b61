using RenveTec.Models;
using RenveTecCommon.Enum;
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
            var plant = new Area(new MobileAreaVM { ID = 10 });
            var line = new Area(new MobileAreaVM { ID = 11 }, plant);
            var furnace = new Area(new MobileAreaVM { ID = 13 }, line);

            Assert.Equal(new[] { 1, 2, 3 }, new[] { plant.Level, line.Level, furnace.Level });
        }

        [Fact]
        public void FolderShowsItsCountAndOnlyAnEmptyFolderCanBeDeleted()
        {
            var full = new Document(new MobileDocumentVM { Name = "Procedures", FileType = MobileFileType.Folder, FolderID = -1, ElementsInside = 4 });
            var empty = new Document(new MobileDocumentVM { Name = "Reports", FileType = MobileFileType.Folder, FolderID = -1, ElementsInside = 0 });
            var file = new Document(new MobileDocumentVM { Name = "Plan.pdf", FileType = MobileFileType.Doc, FolderID = 101 });
            var link = new Document(new MobileDocumentVM { Name = "Site", FileType = MobileFileType.Link, FolderID = 101, IsLinkValidated = false });

            Assert.Equal("Procedures (4)", full.TranslatedName);
            Assert.False(full.CanBeDeleted);
            Assert.True(empty.CanBeDeleted);
            Assert.True(file.CanBeDeleted);
            Assert.True(file.CanBeDownloaded);
            Assert.False(link.CanBeDownloaded);
            Assert.False(link.IsToolsEnable);
        }

        [Fact]
        public void PseudoFoldersAreNamedAfterTheirTabAndShowNoCount()
        {
            var actions = new Document(-1, isActionFolder: true);
            var comments = new Document(-2, isCommentFolder: true);

            Assert.Equal("Actions", actions.TranslatedName);
            Assert.Equal("Comments", comments.TranslatedName);
            Assert.Equal(-1, actions.VM.FolderID);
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
            Assert.Equal("Day", none.RealTranslatedName);
            Assert.Throws<NullReferenceException>(() => new DomainObject("Unknown"));
        }
    }
}
