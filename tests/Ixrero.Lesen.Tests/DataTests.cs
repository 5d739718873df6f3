/*
 * Runs the data layer the way the pages do, against the shared ProgramData fixture. Each test adds
 * typed rows to the provider's SQLiteDataSet and saves them with Provider.Update. It then checks
 * the rows in the data set that program.Reload() returns, so a value passes only if it comes back
 * after the save. The test requires that new rows get their positive ObjId from Update, so any
 * step that links rows by id comes after the Update that saved the row it points to. The fixture
 * is shared across the collection, so each test finds its own rows by ObjId or by name, never by
 * counting all rows.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Ixrero.Lesen.Data;
using Ixrero.Lesen.Features;
using Ixrero.Lesen.Utils;
using Xunit;

namespace Ixrero.Lesen.Tests
{
    /// <summary>
    /// The jobs that keep their data in the database, run as the pages call the data layer.
    /// </summary>
    [Collection("Program")]
    public class DataTests
    {
        private readonly ProgramData program;

        public DataTests(ProgramData program)
        {
            this.program = program;
        }

        /// <summary>
        /// Every test works on this one data set from the shared fixture, and rows that a test
        /// leaves behind stay there for the next test.
        /// </summary>
        private SQLiteDataSet Data => program.Provider.IxreroDataSet;

        [Fact]
        public void ChildIsSavedAndDeletedWithItsResults()
        {
            var child = AddChild("Lena");
            // A new row carries a negative ObjId until Update. The test requires Update to replace
            // it with a positive id, and the later links to child.ObjId depend on that.
            Assert.True(child.ObjId < 0);
            program.Provider.Update();

            Assert.True(child.ObjId > 0);
            var reloaded = program.Reload().Child.Single(c => c.ObjId == child.ObjId);
            Assert.Equal("Lena", reloaded.FirstName);
            // LastName was never set, yet it must read back as an empty string rather than null.
            // No primer was assigned, so This2Fibel reads back as null.
            Assert.Equal(string.Empty, reloaded.LastName);
            Assert.True(reloaded.IsThis2FibelNull());

            var practice = Data.Practice.NewPracticeRow();
            practice.CreatedAt = DateTime.Now;
            // This is set after the Update above, because before it the child's ObjId would still
            // be the temporary negative one.
            practice.This2Child = child.ObjId;
            Data.Practice.AddPracticeRow(practice);
            var exam = Data.Exam.NewExamRow();
            exam.CreatedAt = DateTime.Now;
            exam.ModifiedAt = DateTime.Now;
            exam.This2Child = child.ObjId;
            Data.Exam.AddExamRow(exam);
            program.Provider.Update();
            Assert.Single(child.GetPracticeRows());
            Assert.Single(child.GetExamRows());

            // ChildMenuPage's delete: results first, then the child, in one Update.
            var childId = child.ObjId;
            // ToList collects every matching row before the first Delete, so the query is not
            // still walking the table while its rows change state.
            foreach (var row in Data.Exam.Where(r => r.This2Child == childId).ToList()) row.Delete();
            foreach (var row in Data.Practice.Where(r => r.This2Child == childId).ToList()) row.Delete();
            child.Delete();
            program.Provider.Update();

            // Once Update has written the deletion, the row is no longer part of the Child table,
            // so its state is Detached rather than Deleted.
            Assert.Equal(DataRowState.Detached, child.RowState);
            var data = program.Reload();
            Assert.DoesNotContain(data.Child, c => c.ObjId == childId);
            Assert.DoesNotContain(data.Practice, p => p.This2Child == childId);
            Assert.DoesNotContain(data.Exam, e => e.This2Child == childId);
        }

        [Fact]
        public void SavedPrimerGetsItsIdAndKeepsItsWordLists()
        {
            var fibel = AddFibel("Fibel Sonne");
            program.Provider.Update();
            Assert.True(fibel.ObjId > 0);

            // FibelConfigurationPage links the imported lists to the new ObjId right after Update.
            AddWordList("Tiere", "Hund,Katze", fibel.ObjId);
            AddWordList("Essen", "Brot,Eis", fibel.ObjId);
            program.Provider.Update();

            var lists = program.Reload().Fibel.Single(f => f.ObjId == fibel.ObjId).GetWordListRows();
            // The names are sorted so that the check does not depend on the order in which the
            // rows come back.
            Assert.Equal(new[] { "Essen", "Tiere" }, lists.Select(l => l.Name).OrderBy(n => n));
            // FibelRow follows the relation from each list back to its primer. This only works if
            // both lists were stored with the primer's saved, positive ObjId.
            Assert.All(lists, l => Assert.Equal("Fibel Sonne", l.FibelRow.Name));
        }

        [Fact]
        public void ExportedPrimerReadsBackAndForeignFileGivesNoPrimer()
        {
            var fibel = AddFibel("Fibel Mond");
            program.Provider.Update();
            AddWordList("Wald", "Baum,Igel", fibel.ObjId);
            program.Provider.Update();

            // FibelConfigurationPage's export and import.
            var export = new SQLiteDataSet();
            // ImportRow copies the row with its values into the export set. Only this primer and
            // the lists whose This2Fibel matches it go into the file.
            export.Fibel.ImportRow(fibel);
            foreach (var list in Data.WordList.Where(w => !w.IsThis2FibelNull() && w.This2Fibel == fibel.ObjId)) export.WordList.ImportRow(list);
            var file = new MemoryStream();
            // The stream is left at its end after writing. Each read below therefore uses a fresh
            // MemoryStream over its bytes, which starts at the beginning.
            export.WriteXml(file);

            var import = new SQLiteDataSet();
            import.ReadXml(new MemoryStream(file.ToArray()));
            var imported = import.Fibel.Single();
            Assert.Equal("Fibel Mond", imported.Name);
            // This is the letter string that AddFibel sets for every primer.
            Assert.Equal("m,a,o,l,n", imported.Letters);
            Assert.Equal("Baum,Igel", import.WordList.Single().Words);
            Assert.Equal("Wald", imported.GetWordListRows().Single().Name);

            // Only the namespace changes, which makes the file foreign to SQLiteDataSet. The test
            // requires that ReadXml then produces no primer row instead of throwing.
            var foreign = Encoding.UTF8.GetString(file.ToArray()).Replace("http://tempuri.org/SQLiteDataSet.xsd", "http://example.org/other.xsd");
            import = new SQLiteDataSet();
            import.ReadXml(new MemoryStream(Encoding.UTF8.GetBytes(foreign)));
            Assert.Null(import.Fibel.FirstOrDefault());
        }

        [Fact]
        public void WordListsOfAChildAreLinkedAndUnlinkedWithTheList()
        {
            var child = AddChild("Tom");
            // Passing null leaves This2Fibel unset, so these lists belong to no primer. The
            // FibelRow check below relies on that.
            var sun = AddWordList("Sonne", "Sonne,Mond", null);
            var sea = AddWordList("Meer", "Fisch,Wal", null);
            program.Provider.Update();

            // WordPracticeMenuPage's save of the checked lists.
            foreach (var list in new[] { sun, sea })
            {
                // The links can only be made after the Update above, because they store the saved
                // ObjIds of the child and of both lists.
                var link = Data.Child2WordList.NewChild2WordListRow();
                link.This2Child = child.ObjId;
                link.This2WordList = list.ObjId;
                Data.Child2WordList.AddChild2WordListRow(link);
            }
            program.Provider.Update();

            var links = program.Reload().Child.Single(c => c.ObjId == child.ObjId).GetChild2WordListRows();
            Assert.Equal(new[] { "Meer", "Sonne" }, links.Select(l => l.WordListRow.Name).OrderBy(n => n));
            Assert.Null(links.First().WordListRow.FibelRow);

            // WordPracticeConfigurationPage's delete: the list's links go with it.
            foreach (var link in sea.GetChild2WordListRows()) link.Delete();
            // sea's link rows were deleted before the list itself. After this Update, the only
            // link the child has left must be the one to Sonne.
            var seaId = sea.ObjId;
            sea.Delete();
            program.Provider.Update();

            var data = program.Reload();
            Assert.DoesNotContain(data.WordList, w => w.ObjId == seaId);
            Assert.Equal("Sonne", data.Child.Single(c => c.ObjId == child.ObjId).GetChild2WordListRows().Single().WordListRow.Name);
        }

        [Fact]
        public void DeletedPrimerLeavesItsChildrenWithoutPrimer()
        {
            var fibel = AddFibel("Fibel Stern");
            program.Provider.Update();
            var child = AddChild("Ida");
            // Only Ida is linked to the primer, and Ben has none. The word list added below
            // belongs to the primer, which the last assertion depends on.
            child.This2Fibel = fibel.ObjId;
            AddChild("Ben");
            AddWordList("Himmel", "Stern,Mond", fibel.ObjId);
            program.Provider.Update();

            // FibelConfigurationPage's delete.
            Data.Child.Where(c => !c.IsThis2FibelNull() && c.This2Fibel == fibel.ObjId).ToList().ForEach(c => c.SetThis2FibelNull());
            // Every child's link to the primer is cleared before the primer is deleted, so no
            // child keeps the id of a row that is gone.
            var fibelId = fibel.ObjId;
            fibel.Delete();
            program.Provider.Update();

            var data = program.Reload();
            Assert.True(data.Child.Single(c => c.ObjId == child.ObjId).IsThis2FibelNull());
            // Nothing in this test deletes the Himmel list. The test requires that once the
            // primer's deletion is saved, none of its lists remain.
            Assert.DoesNotContain(data.WordList, w => !w.IsThis2FibelNull() && w.This2Fibel == fibelId);
        }

        [Fact]
        public void PracticeRecordReadsBackAfterThePractice()
        {
            var child = AddChild("Mia");
            program.Provider.Update();

            // The menu page adds the row, the practice page fills it in, the result page adds the comment.
            var practice = Data.Practice.NewPracticeRow();
            practice.CreatedAt = DateTime.Now;
            // The row is saved once when created. It is then changed twice, with each change saved
            // by its own Update, as the menu, practice and result pages do.
            practice.This2Child = child.ObjId;
            Data.Practice.AddPracticeRow(practice);
            program.Provider.Update();
            practice.WordCount = 12;
            practice.PracticeTime = 125;
            practice.Configuration = "Konsonant-Vokal (ma)";
            practice.Fibel = "Fibel Sonne";
            practice.LetterCount = "m: 3, a: 4";
            program.Provider.Update();
            practice.Comment = "gut gelesen";
            program.Provider.Update();

            var reloaded = program.Reload().Practice.Single(p => p.ObjId == practice.ObjId);
            Assert.Equal(12, reloaded.WordCount);
            Assert.Equal("Konsonant-Vokal (ma)", reloaded.Configuration);
            Assert.Equal("Fibel Sonne", reloaded.Fibel);
            Assert.Equal("m: 3, a: 4", reloaded.LetterCount);
            Assert.Equal("gut gelesen", reloaded.Comment);
            // For example, 125 seconds is 2 × 60 + 5, giving "2 Minuten, 5 Sekunden". The cases
            // below require the singular form for 1, no seconds part for a whole minute, and "0
            // Sekunden" for zero.
            Assert.Equal("2 Minuten, 5 Sekunden", DataSetHelper.GetTimeString(reloaded.PracticeTime));
            Assert.Equal("0 Sekunden", DataSetHelper.GetTimeString(0));
            Assert.Equal("1 Sekunde", DataSetHelper.GetTimeString(1));
            Assert.Equal("1 Minute", DataSetHelper.GetTimeString(60));
        }

        [Fact]
        public void CombinedLettersAreStoredOnce()
        {
            var defaultValue = AppSettings.GetInstance().Settings.PracticeSettings.CombinedLetterString;

            // The last assertion requires this first call to store defaultValue. The second call
            // must return that stored value instead of its own default, and must add no row.
            var first = DataSetHelper.GetAppSettingIfExists("CombinedLetterString", defaultValue, program.Provider).Single();
            var rows = Data.AppSettings.Count;
            var second = DataSetHelper.GetAppSettingIfExists("CombinedLetterString", "a;b;c;d", program.Provider).Single();

            // Both the stored default and "a;b;c;d" have four ';'-separated entries. Only the
            // equality with first shows which of the two values was returned.
            Assert.Equal(4, first.Split(';').Length);
            Assert.Equal(first, second);
            Assert.Equal(rows, Data.AppSettings.Count);
            Assert.Equal(defaultValue, program.Reload().AppSettings.Single(s => s.Key == "CombinedLetterString").Value);
        }

        [Fact]
        public void FirstStartStoresTheTrial()
        {
            // App.Application_Startup on the empty database.
            var validUntil = DateTime.Parse(
                DataSetHelper.GetAppSettingIfExists("ValidUntil", DateTime.Now.Date.AddMonths(1).ToString(CultureInfo.InvariantCulture), program.Provider).First(),
                CultureInfo.InvariantCulture);
            var licenceVersion = DataSetHelper.GetAppSettingIfExists("LicenceVersion", FeatureSetStore.Test.Name, program.Provider).First();

            var stored = program.Reload().AppSettings;
            // The default is today's date plus one month, written and parsed in the invariant
            // culture. It equals the stored value only because the database held no ValidUntil
            // before this call.
            Assert.Equal(DateTime.Now.Date.AddMonths(1), validUntil);
            Assert.Equal(validUntil, DateTime.Parse(stored.Single(s => s.Key == "ValidUntil").Value, CultureInfo.InvariantCulture));
            // The stored LicenceVersion must name exactly one feature set, and that set must be
            // the same instance as FeatureSetStore.Test.
            Assert.Same(FeatureSetStore.Test, FeatureSetStore.FeatureSets.Single(s => s.Name.Equals(stored.Single(r => r.Key == "LicenceVersion").Value)));
            Assert.Equal("Testversion", licenceVersion);
            foreach (var edition in new[] { FeatureSetStore.Test, FeatureSetStore.Eltern, FeatureSetStore.Paedagogen, FeatureSetStore.Schule })
            {
                // Each edition's name must occur only once in FeatureSets, or Single throws.
                Assert.Same(edition, FeatureSetStore.FeatureSets.Single(s => s.Name.Equals(edition.Name)));
            }
        }

        private SQLiteDataSet.FibelRow AddFibel(string name)
        {
            var fibel = Data.Fibel.NewFibelRow();
            fibel.Name = name;
            fibel.Letters = "m,a,o,l,n";
            // Every primer made by this helper has the same letters and is editable. The export
            // test checks these letters.
            fibel.IsReadOnly = false;
            Data.Fibel.AddFibelRow(fibel);
            return fibel;
        }

        private SQLiteDataSet.WordListRow AddWordList(string name, string words, long? fibelId)
        {
            var list = Data.WordList.NewWordListRow();
            list.Name = name;
            list.Words = words;
            // With no primer id, This2Fibel stays DBNull, so IsThis2FibelNull is true for the
            // list.
            if (fibelId.HasValue) list.This2Fibel = fibelId.Value;
            Data.WordList.AddWordListRow(list);
            return list;
        }

        /// <summary>
        /// Adds a child as ChildMenuPage's grid does with its new-item row.
        /// </summary>
        private SQLiteDataSet.ChildRow AddChild(string firstName)
        {
            // AddNew creates a pending row in the view, and EndEdit adds it to the Child table.
            // Without EndEdit, Update would not save the row. LastName and This2Fibel are left
            // unset.
            var childView = Data.Child.DefaultView.AddNew();
            childView["FirstName"] = firstName;
            childView["CreatedAt"] = DateTime.Now;
            childView["ModifiedAt"] = DateTime.Now;
            childView.EndEdit();
            return (SQLiteDataSet.ChildRow)childView.Row;
        }
    }
}
