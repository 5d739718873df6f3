using System;
using System.Data;
using System.Linq;

namespace Ixrero.Lesen.Data
{
    /// <summary>
    /// Typed DataSet over the seven tables of Ixrero.sqlite. Every table has an auto-increment
    /// key ObjId (new rows get -1, -2, ... until the database gives them their id), and the
    /// relations cascade key changes, so ids given on save reach the rows that refer to them.
    /// Primer and word list files are this DataSet written with WriteXml, so DataSetName and
    /// Namespace must stay as they are for ReadXml to find the rows again.
    /// </summary>
    public class SQLiteDataSet : DataSet
    {
        /// <summary>
        /// Creates the empty DataSet with all tables and relations.
        /// </summary>
        public SQLiteDataSet()
        {
            DataSetName = "SQLiteDataSet";
            Namespace = "http://tempuri.org/SQLiteDataSet.xsd";
            Tables.AddRange(new DataTable[]
            {
                new AppSettingsDataTable(), new FibelDataTable(), new WordListDataTable(), new ChildDataTable(),
                new Child2WordListDataTable(), new PracticeDataTable(), new ExamDataTable()
            });
            Relate("Fibel_WordList", Fibel, WordList, Rule.Cascade);
            Relate("Fibel_Child", Fibel, Child, Rule.SetNull);
            Relate("Child_Child2WordList", Child, Child2WordList, Rule.Cascade);
            Relate("WordList_Child2WordList", WordList, Child2WordList, Rule.Cascade);
            Relate("Child_Practice", Child, Practice, Rule.Cascade);
            Relate("Child_Exam", Child, Exam, Rule.Cascade);
        }

        #region tables

        /// <summary>Gets the key/value settings (licence data and the like).</summary>
        public AppSettingsDataTable AppSettings => (AppSettingsDataTable)Tables["AppSettings"];

        /// <summary>Gets the primers.</summary>
        public FibelDataTable Fibel => (FibelDataTable)Tables["Fibel"];

        /// <summary>Gets the word lists.</summary>
        public WordListDataTable WordList => (WordListDataTable)Tables["WordList"];

        /// <summary>Gets the children with their practice settings.</summary>
        public ChildDataTable Child => (ChildDataTable)Tables["Child"];

        /// <summary>Gets the links between children and word lists.</summary>
        public Child2WordListDataTable Child2WordList => (Child2WordListDataTable)Tables["Child2WordList"];

        /// <summary>Gets the practice results.</summary>
        public PracticeDataTable Practice => (PracticeDataTable)Tables["Practice"];

        /// <summary>Gets the exams.</summary>
        public ExamDataTable Exam => (ExamDataTable)Tables["Exam"];

        #endregion

        /// <summary>
        /// Adds the relation parent.ObjId -> child.This2{parent}. Key changes cascade, deletes as given.
        /// </summary>
        private void Relate(string name, DataTable parent, DataTable child, Rule deleteRule)
        {
            var relation = Relations.Add(name, parent.Columns["ObjId"], child.Columns["This2" + parent.TableName]);
            relation.ChildKeyConstraint.UpdateRule = Rule.Cascade;
            relation.ChildKeyConstraint.DeleteRule = deleteRule;
        }

        #region base classes

        /// <summary>
        /// Common part of the tables: the ObjId key, typed enumeration, Count and an int indexer.
        /// Columns are looked up by name, so copies made by Clone or ReadXml work as well.
        /// </summary>
        public abstract class TableBase<TRow> : TypedTableBase<TRow> where TRow : DataRow
        {
            private readonly Func<DataRowBuilder, TRow> create;

            /// <summary>Creates the table with its ObjId column (seed -1, step -1).</summary>
            protected TableBase(string name, Func<DataRowBuilder, TRow> create)
            {
                this.create = create;
                TableName = name;
                var id = Columns.Add("ObjId", typeof(long));
                id.AutoIncrement = true;
                id.AutoIncrementSeed = -1;
                id.AutoIncrementStep = -1;
                id.AllowDBNull = false;
                PrimaryKey = new[] { id };
            }

            /// <summary>Gets the number of rows.</summary>
            public int Count => Rows.Count;

            /// <summary>Gets the row at the index.</summary>
            public TRow this[int index] => (TRow)Rows[index];

            /// <summary>Adds a column; columns that must not be null get notNull true.</summary>
            protected void Add(string name, Type type, bool notNull = false, object defaultValue = null)
            {
                var column = Columns.Add(name, type);
                column.AllowDBNull = !notNull;
                if (defaultValue != null)
                {
                    column.DefaultValue = defaultValue;
                }
            }

            /// <summary>Creates a detached typed row.</summary>
            protected TRow NewTypedRow() => (TRow)NewRow();

            /// <inheritdoc />
            protected override Type GetRowType() => typeof(TRow);

            /// <inheritdoc />
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => create(builder);
        }

        /// <summary>
        /// Common part of the rows: ObjId and the accessors the typed properties use.
        /// </summary>
        public abstract class RowBase : DataRow
        {
            /// <summary>Used by the table only.</summary>
            protected RowBase(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>Gets or sets the key (negative until saved).</summary>
            public long ObjId
            {
                get => Get<long>("ObjId");
                set => this["ObjId"] = value;
            }

            /// <summary>Reads a value; null throws StrongTypingException like generated code.</summary>
            protected T Get<T>(string column)
            {
                var value = this[column];
                if (value is DBNull)
                {
                    throw new StrongTypingException(string.Format("The value for column '{0}' in table '{1}' is DBNull.", column, Table.TableName), null);
                }

                return (T)value;
            }

            /// <summary>Reads a text whose null value is "".</summary>
            protected string Text(string column) => this[column] as string ?? string.Empty;

            /// <summary>Writes a value; null is stored as DBNull.</summary>
            protected void Set(string column, object value) => this[column] = value ?? DBNull.Value;

            /// <summary>Stores DBNull in the column.</summary>
            protected void SetNull(string column) => this[column] = DBNull.Value;

            /// <summary>Returns the child rows of the relation as a typed array.</summary>
            protected T[] Children<T>(string relation) where T : DataRow => GetChildRows(relation).Cast<T>().ToArray();
        }

        #endregion

        #region AppSettings

        /// <summary>Key/value settings; a key may occur more than once.</summary>
        public sealed class AppSettingsDataTable : TableBase<AppSettingsRow>
        {
            internal AppSettingsDataTable() : base("AppSettings", b => new AppSettingsRow(b))
            {
                Add("Key", typeof(string), true);
                Add("Value", typeof(string));
            }

            /// <summary>Adds a setting and returns its row.</summary>
            public AppSettingsRow AddAppSettingsRow(string key, string value)
            {
                var row = NewTypedRow();
                row.Key = key;
                row.Value = value;
                Rows.Add(row);
                return row;
            }
        }

        /// <summary>A setting.</summary>
        public sealed class AppSettingsRow : RowBase
        {
            internal AppSettingsRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>Gets or sets the key.</summary>
            public string Key { get => Get<string>("Key"); set => Set("Key", value); }

            /// <summary>Gets or sets the value.</summary>
            public string Value { get => Get<string>("Value"); set => Set("Value", value); }
        }

        #endregion

        #region Fibel

        /// <summary>Primers.</summary>
        public sealed class FibelDataTable : TableBase<FibelRow>
        {
            internal FibelDataTable() : base("Fibel", b => new FibelRow(b))
            {
                Add("Name", typeof(string), true);
                Add("Letters", typeof(string), true);
                Add("IsReadOnly", typeof(bool), true, false);
            }

            /// <summary>Creates a new, not yet added primer row.</summary>
            public FibelRow NewFibelRow() => NewTypedRow();

            /// <summary>Adds the row to the table.</summary>
            public void AddFibelRow(FibelRow row) => Rows.Add(row);
        }

        /// <summary>A primer: its letters in teaching order.</summary>
        public sealed class FibelRow : RowBase
        {
            internal FibelRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>Gets or sets the name.</summary>
            public string Name { get => Get<string>("Name"); set => Set("Name", value); }

            /// <summary>Gets or sets the letters as a comma list in teaching order.</summary>
            public string Letters { get => Get<string>("Letters"); set => Set("Letters", value); }

            /// <summary>Gets or sets whether the primer is shipped and may not be changed.</summary>
            public bool IsReadOnly { get => Get<bool>("IsReadOnly"); set => Set("IsReadOnly", value); }

            /// <summary>Returns the word lists of the primer.</summary>
            public WordListRow[] GetWordListRows() => Children<WordListRow>("Fibel_WordList");
        }

        #endregion

        #region WordList

        /// <summary>Word lists.</summary>
        public sealed class WordListDataTable : TableBase<WordListRow>
        {
            internal WordListDataTable() : base("WordList", b => new WordListRow(b))
            {
                Add("Name", typeof(string), true);
                Add("Words", typeof(string), true);
                Add("This2Fibel", typeof(long));
            }

            /// <summary>Creates a new, not yet added word list row.</summary>
            public WordListRow NewWordListRow() => NewTypedRow();

            /// <summary>Adds the row to the table.</summary>
            public void AddWordListRow(WordListRow row) => Rows.Add(row);
        }

        /// <summary>A word list, optionally belonging to a primer.</summary>
        public sealed class WordListRow : RowBase
        {
            internal WordListRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>Gets or sets the name.</summary>
            public string Name { get => Get<string>("Name"); set => Set("Name", value); }

            /// <summary>Gets or sets the words as a comma list.</summary>
            public string Words { get => Get<string>("Words"); set => Set("Words", value); }

            /// <summary>Gets or sets the primer's ObjId.</summary>
            public long This2Fibel { get => Get<long>("This2Fibel"); set => Set("This2Fibel", value); }

            /// <summary>Gets the primer, null when the list has none.</summary>
            public FibelRow FibelRow => (FibelRow)GetParentRow("Fibel_WordList");

            /// <summary>Tells whether the list belongs to no primer.</summary>
            public bool IsThis2FibelNull() => IsNull("This2Fibel");

            /// <summary>Detaches the list from its primer.</summary>
            public void SetThis2FibelNull() => SetNull("This2Fibel");

            /// <summary>Returns the links to the children who use the list.</summary>
            public Child2WordListRow[] GetChild2WordListRows() => Children<Child2WordListRow>("WordList_Child2WordList");
        }

        #endregion

        #region Child

        /// <summary>Children and their last practice settings.</summary>
        public sealed class ChildDataTable : TableBase<ChildRow>
        {
            internal ChildDataTable() : base("Child", b => new ChildRow(b))
            {
                Add("FirstName", typeof(string));
                Add("LastName", typeof(string));
                Add("CreatedAt", typeof(DateTime));
                Add("ModifiedAt", typeof(DateTime));
                Add("This2Fibel", typeof(long));
                Add("LetterPracticeTime", typeof(long));
                Add("LetterPracticeIsBeginner", typeof(bool));
                Add("LetterPracticeNrOfLetters", typeof(long));
                Add("LetterPracticeFirstUpper", typeof(bool));
                Add("LetterPracticeLetters", typeof(string));
                Add("LetterPracticeConfig", typeof(string));
                Add("ShowAnimation", typeof(bool));
                Add("WordPracticeTime", typeof(long));
                Add("CombinationPracticeTime", typeof(long));
                Add("CombinationPracticeConfig", typeof(string));
                Add("CombinationPracticeFirstUpper", typeof(bool));
                Add("CombinationPracticeLetters", typeof(string));
            }
        }

        /// <summary>
        /// A child. Times are minutes when positive and a number of tasks when negative.
        /// </summary>
        public sealed class ChildRow : RowBase
        {
            internal ChildRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>Gets or sets the first name ("" when null).</summary>
            public string FirstName { get => Text("FirstName"); set => Set("FirstName", value); }

            /// <summary>Gets or sets the last name ("" when null).</summary>
            public string LastName { get => Text("LastName"); set => Set("LastName", value); }

            /// <summary>Gets or sets when the child was created.</summary>
            public DateTime CreatedAt { get => Get<DateTime>("CreatedAt"); set => Set("CreatedAt", value); }

            /// <summary>Gets or sets when the child was last changed.</summary>
            public DateTime ModifiedAt { get => Get<DateTime>("ModifiedAt"); set => Set("ModifiedAt", value); }

            /// <summary>Gets or sets the ObjId of the child's primer.</summary>
            public long This2Fibel { get => Get<long>("This2Fibel"); set => Set("This2Fibel", value); }

            /// <summary>Gets or sets the child's primer (null for none).</summary>
            public FibelRow FibelRow
            {
                get => (FibelRow)GetParentRow("Fibel_Child");
                set => SetParentRow(value, Table.ParentRelations["Fibel_Child"]);
            }

            /// <summary>Gets or sets the letter practice time.</summary>
            public long LetterPracticeTime { get => Get<long>("LetterPracticeTime"); set => Set("LetterPracticeTime", value); }

            /// <summary>Gets or sets whether the letter practice runs in beginner mode.</summary>
            public bool LetterPracticeIsBeginner { get => Get<bool>("LetterPracticeIsBeginner"); set => Set("LetterPracticeIsBeginner", value); }

            /// <summary>Gets or sets the number of primer letters practised.</summary>
            public long LetterPracticeNrOfLetters { get => Get<long>("LetterPracticeNrOfLetters"); set => Set("LetterPracticeNrOfLetters", value); }

            /// <summary>Gets or sets whether the first letter is upper case.</summary>
            public bool LetterPracticeFirstUpper { get => Get<bool>("LetterPracticeFirstUpper"); set => Set("LetterPracticeFirstUpper", value); }

            /// <summary>Gets or sets the chosen letters as a comma list.</summary>
            public string LetterPracticeLetters { get => Get<string>("LetterPracticeLetters"); set => Set("LetterPracticeLetters", value); }

            /// <summary>Gets or sets the letter practice configuration key.</summary>
            public string LetterPracticeConfig { get => Get<string>("LetterPracticeConfig"); set => Set("LetterPracticeConfig", value); }

            /// <summary>Gets or sets whether animations are shown.</summary>
            public bool ShowAnimation { get => Get<bool>("ShowAnimation"); set => Set("ShowAnimation", value); }

            /// <summary>Gets or sets the word practice time.</summary>
            public long WordPracticeTime { get => Get<long>("WordPracticeTime"); set => Set("WordPracticeTime", value); }

            /// <summary>Gets or sets the combination practice time.</summary>
            public long CombinationPracticeTime { get => Get<long>("CombinationPracticeTime"); set => Set("CombinationPracticeTime", value); }

            /// <summary>Gets or sets the combination practice configuration key.</summary>
            public string CombinationPracticeConfig { get => Get<string>("CombinationPracticeConfig"); set => Set("CombinationPracticeConfig", value); }

            /// <summary>Gets or sets whether combinations start upper case.</summary>
            public bool CombinationPracticeFirstUpper { get => Get<bool>("CombinationPracticeFirstUpper"); set => Set("CombinationPracticeFirstUpper", value); }

            /// <summary>Gets or sets the combination letters (four ';' groups of ',' lists).</summary>
            public string CombinationPracticeLetters { get => Get<string>("CombinationPracticeLetters"); set => Set("CombinationPracticeLetters", value); }

            /// <summary>Tells whether the child has no primer.</summary>
            public bool IsThis2FibelNull() => IsNull("This2Fibel");

            /// <summary>Removes the primer.</summary>
            public void SetThis2FibelNull() => SetNull("This2Fibel");

            /// <summary>Tells whether no letter practice time is set.</summary>
            public bool IsLetterPracticeTimeNull() => IsNull("LetterPracticeTime");

            /// <summary>Tells whether the beginner mode is not set.</summary>
            public bool IsLetterPracticeIsBeginnerNull() => IsNull("LetterPracticeIsBeginner");

            /// <summary>Tells whether the number of letters is not set.</summary>
            public bool IsLetterPracticeNrOfLettersNull() => IsNull("LetterPracticeNrOfLetters");

            /// <summary>Tells whether the upper case setting is not set.</summary>
            public bool IsLetterPracticeFirstUpperNull() => IsNull("LetterPracticeFirstUpper");

            /// <summary>Clears the upper case setting.</summary>
            public void SetLetterPracticeFirstUpperNull() => SetNull("LetterPracticeFirstUpper");

            /// <summary>Tells whether no letters are chosen.</summary>
            public bool IsLetterPracticeLettersNull() => IsNull("LetterPracticeLetters");

            /// <summary>Clears the chosen letters.</summary>
            public void SetLetterPracticeLettersNull() => SetNull("LetterPracticeLetters");

            /// <summary>Tells whether no letter practice configuration is set.</summary>
            public bool IsLetterPracticeConfigNull() => IsNull("LetterPracticeConfig");

            /// <summary>Tells whether the animation setting is not set.</summary>
            public bool IsShowAnimationNull() => IsNull("ShowAnimation");

            /// <summary>Tells whether no word practice time is set.</summary>
            public bool IsWordPracticeTimeNull() => IsNull("WordPracticeTime");

            /// <summary>Tells whether no combination practice time is set.</summary>
            public bool IsCombinationPracticeTimeNull() => IsNull("CombinationPracticeTime");

            /// <summary>Tells whether no combination practice configuration is set.</summary>
            public bool IsCombinationPracticeConfigNull() => IsNull("CombinationPracticeConfig");

            /// <summary>Tells whether the combination upper case setting is not set.</summary>
            public bool IsCombinationPracticeFirstUpperNull() => IsNull("CombinationPracticeFirstUpper");

            /// <summary>Clears the combination upper case setting.</summary>
            public void SetCombinationPracticeFirstUpperNull() => SetNull("CombinationPracticeFirstUpper");

            /// <summary>Tells whether no combination letters are chosen.</summary>
            public bool IsCombinationPracticeLettersNull() => IsNull("CombinationPracticeLetters");

            /// <summary>Returns the child's practices.</summary>
            public PracticeRow[] GetPracticeRows() => Children<PracticeRow>("Child_Practice");

            /// <summary>Returns the child's exams.</summary>
            public ExamRow[] GetExamRows() => Children<ExamRow>("Child_Exam");

            /// <summary>Returns the links to the child's word lists.</summary>
            public Child2WordListRow[] GetChild2WordListRows() => Children<Child2WordListRow>("Child_Child2WordList");
        }

        #endregion

        #region Child2WordList

        /// <summary>Links between children and word lists.</summary>
        public sealed class Child2WordListDataTable : TableBase<Child2WordListRow>
        {
            internal Child2WordListDataTable() : base("Child2WordList", b => new Child2WordListRow(b))
            {
                Add("This2Child", typeof(long), true);
                Add("This2WordList", typeof(long), true);
            }

            /// <summary>Creates a new, not yet added link row.</summary>
            public Child2WordListRow NewChild2WordListRow() => NewTypedRow();

            /// <summary>Adds the row to the table.</summary>
            public void AddChild2WordListRow(Child2WordListRow row) => Rows.Add(row);
        }

        /// <summary>A word list chosen for a child.</summary>
        public sealed class Child2WordListRow : RowBase
        {
            internal Child2WordListRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>Gets or sets the child's ObjId.</summary>
            public long This2Child { get => Get<long>("This2Child"); set => Set("This2Child", value); }

            /// <summary>Gets or sets the word list's ObjId.</summary>
            public long This2WordList { get => Get<long>("This2WordList"); set => Set("This2WordList", value); }

            /// <summary>Gets the child.</summary>
            public ChildRow ChildRow => (ChildRow)GetParentRow("Child_Child2WordList");

            /// <summary>Gets the word list.</summary>
            public WordListRow WordListRow => (WordListRow)GetParentRow("WordList_Child2WordList");
        }

        #endregion

        #region Practice

        /// <summary>Practice results.</summary>
        public sealed class PracticeDataTable : TableBase<PracticeRow>
        {
            internal PracticeDataTable() : base("Practice", b => new PracticeRow(b))
            {
                Add("This2Child", typeof(long), true);
                Add("CreatedAt", typeof(DateTime), true);
                Add("WordCount", typeof(long), true, 0L);
                Add("PracticeTime", typeof(long), true, 0L);
                Add("Fibel", typeof(string));
                Add("Configuration", typeof(string));
                Add("LetterCount", typeof(string));
                Add("Comment", typeof(string));
            }

            /// <summary>Creates a new, not yet added practice row.</summary>
            public PracticeRow NewPracticeRow() => NewTypedRow();

            /// <summary>Adds the row to the table.</summary>
            public void AddPracticeRow(PracticeRow row) => Rows.Add(row);
        }

        /// <summary>One practice of a child.</summary>
        public sealed class PracticeRow : RowBase
        {
            internal PracticeRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>Gets or sets the child's ObjId.</summary>
            public long This2Child { get => Get<long>("This2Child"); set => Set("This2Child", value); }

            /// <summary>Gets or sets when the practice started.</summary>
            public DateTime CreatedAt { get => Get<DateTime>("CreatedAt"); set => Set("CreatedAt", value); }

            /// <summary>Gets or sets the number of words or tasks done.</summary>
            public long WordCount { get => Get<long>("WordCount"); set => Set("WordCount", value); }

            /// <summary>Gets or sets the duration in seconds.</summary>
            public long PracticeTime { get => Get<long>("PracticeTime"); set => Set("PracticeTime", value); }

            /// <summary>Gets or sets the primer's name ("" when null).</summary>
            public string Fibel { get => Text("Fibel"); set => Set("Fibel", value); }

            /// <summary>Gets or sets the configuration ("" when null).</summary>
            public string Configuration { get => Text("Configuration"); set => Set("Configuration", value); }

            /// <summary>Gets or sets the letter counts ("" when null).</summary>
            public string LetterCount { get => Text("LetterCount"); set => Set("LetterCount", value); }

            /// <summary>Gets or sets the comment ("" when null).</summary>
            public string Comment { get => Text("Comment"); set => Set("Comment", value); }
        }

        #endregion

        #region Exam

        /// <summary>Exams.</summary>
        public sealed class ExamDataTable : TableBase<ExamRow>
        {
            internal ExamDataTable() : base("Exam", b => new ExamRow(b))
            {
                Add("This2Child", typeof(long), true);
                Add("CreatedAt", typeof(DateTime), true);
                Add("ModifiedAt", typeof(DateTime));
            }

            /// <summary>Creates a new, not yet added exam row.</summary>
            public ExamRow NewExamRow() => NewTypedRow();

            /// <summary>Adds the row to the table.</summary>
            public void AddExamRow(ExamRow row) => Rows.Add(row);
        }

        /// <summary>One exam of a child.</summary>
        public sealed class ExamRow : RowBase
        {
            internal ExamRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>Gets or sets the child's ObjId.</summary>
            public long This2Child { get => Get<long>("This2Child"); set => Set("This2Child", value); }

            /// <summary>Gets or sets when the exam started.</summary>
            public DateTime CreatedAt { get => Get<DateTime>("CreatedAt"); set => Set("CreatedAt", value); }

            /// <summary>Gets or sets when the exam was last changed.</summary>
            public DateTime ModifiedAt { get => Get<DateTime>("ModifiedAt"); set => Set("ModifiedAt", value); }
        }

        #endregion
    }
}
