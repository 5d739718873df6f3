/*
 * Checks the shipped practice settings against the tiles of the two practice menu pages in the
 * source tree. It also checks the round trip of a user layout file through AppSettings' writer and
 * reader in the fixture's data folder, and the full names of child and word list rows. The class
 * joins the Program collection, so ProgramData has set the data folder before AppSettings is used.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Ixrero.Lesen.Data;
using Ixrero.Lesen.Domain;
using Ixrero.Lesen.Utils;
using Xunit;

namespace Ixrero.Lesen.Tests
{
    /// <summary>
    /// The shipped practice settings, the user's layout files and the names the pages show.
    /// </summary>
    [Collection("Program")]
    public class SettingsTests
    {
        private readonly ProgramData program;

        public SettingsTests(ProgramData program)
        {
            this.program = program;
        }

        [Fact]
        public void EveryPracticeTileFindsItsPractice()
        {
            var settings = AppSettings.GetInstance().Settings.PracticeSettings;
            var views = Path.Combine(SourceFolder(), "Views");
            // The regex captures the Tag value of each dxlc:Tile start tag; [^>]* keeps the match
            // inside one tag, so a Tag on a later element is not taken.
            var tags = new[] { @"LetterPractice/LetterPracticeMenuPage.xaml", @"CombinationPractice/CombinationPracticeMenuPage.xaml" }
                .SelectMany(page => Regex.Matches(File.ReadAllText(Path.Combine(views, page)), "<dxlc:Tile [^>]*Tag=\"([^\"]+)\"").Cast<Match>())
                .Select(m => m.Groups[1].Value)
                .ToList();

            // Ten tiles across both pages; adding or removing a tile changes this count.
            Assert.Equal(10, tags.Count);
            foreach (var tag in tags)
            {
                // LetterPracticeMenuPage and CombinationPracticeMenuPage look the tile's Tag up so.
                var practice = settings.PracticeList.Single(p => p.Config.Equals(tag));
                // InRange is inclusive, so one to four fields pass.
                Assert.InRange(practice.NumberOfFields, 1, 4);
                Assert.NotNull(practice.Field2);
                Assert.False(string.IsNullOrEmpty(Practice.Configurations[practice.Config]));
            }

            Assert.Contains("au", settings.VocalList);
            Assert.Contains("ck", settings.NotStartingLetterList);
            Assert.Contains("ß", settings.NotUpperCaseLetterList);
            Assert.Contains("qu", settings.NotEndingLetterList);
            Assert.Contains("sp", settings.OnlyStartingLetterList);
            Assert.Contains(settings.NotAllowedComboList, c => c.Item1 == "s" && c.Item2 == "ch");
            // FibelConfigurationPage's split of the standard words.
            var words = settings.StandardWords.Split(',').Select(s => (s.Contains("\n") ? s.Substring(s.IndexOf("\n", StringComparison.Ordinal) + 2) : s).Trim()).ToList();
            Assert.Contains("Mama", words);
            // No word may be left empty or still hold a newline after that split.
            Assert.DoesNotContain(words, w => w.Length == 0 || w.Contains("\n"));
        }

        [Fact]
        public void TileLayoutReadsBackInOrder()
        {
            var settings = AppSettings.GetInstance();
            // A layout file that was never written gives null, not an empty reader.
            Assert.Null(settings.GetUserSettingsReader("NoLayout.xml"));

            // The menu pages write the layout control's order, and read it back by the tile names.
            var writer = settings.GetUserSettingsWriter("FibelMenuLayout.xml");
            writer.WriteStartElement("TileLayoutControl");
            foreach (var id in new[] { "tile_7", "tile_2", "tile_5" })
            {
                writer.WriteStartElement("Element");
                writer.WriteAttributeString("ID", id);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            // Closing flushes the writer, so the reader below finds the whole file.
            writer.Close();

            var reader = settings.GetUserSettingsReader("FibelMenuLayout.xml");
            var order = new System.Collections.Generic.List<string>();
            // ReadToFollowing visits the Element nodes in document order, so the list keeps the
            // order they were written in.
            while (reader.ReadToFollowing("Element"))
            {
                // Moving onto the ID attribute makes Value that attribute's text.
                reader.MoveToAttribute("ID");
                order.Add(reader.Value);
            }
            reader.Close();
            Assert.Equal(new[] { "tile_7", "tile_2", "tile_5" }, order);
            // The writer put the file in the folder ProgramData set as DataDirectory.
            Assert.True(File.Exists(Path.Combine(program.DataDirectory, "FibelMenuLayout.xml")));
        }

        [Fact]
        public void FullNamesOfChildrenAndWordLists()
        {
            // A fresh data set, apart from the shared provider's.
            var data = new SQLiteDataSet();
            var child = (SQLiteDataSet.ChildRow)data.Child.NewRow();
            child.FirstName = "Lena";
            child.LastName = "Berg";
            Assert.Equal("Lena Berg", child.GetFullName());
            // With no last name, the full name is only the first name.
            child.LastName = null;
            Assert.Equal("Lena", child.GetFullName());
            // A null child row gives the fallback name.
            Assert.Equal("Kind", DataSetHelper.GetFullName((SQLiteDataSet.ChildRow)null));

            var fibel = data.Fibel.NewFibelRow();
            fibel.Name = "Fibel Sonne";
            fibel.Letters = "a";
            data.Fibel.AddFibelRow(fibel);
            var list = data.WordList.NewWordListRow();
            list.Name = "Tiere";
            list.Words = "Hund";
            data.WordList.AddWordListRow(list);
            // Without a linked fibel, the list's name gets the "Ohne Fibel" prefix.
            Assert.Equal("Ohne Fibel: Tiere", list.GetFullName());
            // Linking by the fibel's ObjId puts the fibel's name in front instead.
            list.This2Fibel = fibel.ObjId;
            Assert.Equal("Fibel Sonne: Tiere", list.GetFullName());
        }

        private static string SourceFolder()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs from the output folder, one parent at a time, until a folder holds src/Views.
            while (!Directory.Exists(Path.Combine(folder.FullName, "src", "Views")))
            {
                folder = folder.Parent;
            }

            return Path.Combine(folder.FullName, "src");
        }
    }
}
