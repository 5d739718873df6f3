using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using log4net;

namespace Ixrero.Lesen.Data.SQLiteDataSetTableAdapters
{
    /// <summary>
    /// Fills the seven tables of a <see cref="SQLiteDataSet"/> from the database and writes their
    /// changes back. Each table has a SQLiteDataAdapter whose SQLiteCommandBuilder writes the
    /// INSERT, UPDATE and DELETE statements (with parameters; rows are found by ObjId).
    /// </summary>
    public sealed class TableAdapterManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TableAdapterManager));

        /// <summary>
        /// The tables, parents before the tables that refer to them.
        /// </summary>
        private static readonly string[] ParentsFirst = { "AppSettings", "Fibel", "WordList", "Child", "Child2WordList", "Practice", "Exam" };

        private readonly SQLiteConnection connection;
        private readonly Dictionary<string, SQLiteDataAdapter> adapters;

        /// <summary>
        /// Creates the adapters for the database of the connection string.
        /// </summary>
        public TableAdapterManager(string connectionString)
        {
            this.connection = new SQLiteConnection(connectionString);
            this.adapters = ParentsFirst.ToDictionary(name => name, this.CreateAdapter);
        }

        /// <summary>
        /// Loads all tables (constraints off while filling) and accepts the loaded rows.
        /// </summary>
        public void Fill(SQLiteDataSet dataSet)
        {
            dataSet.EnforceConstraints = false;
            this.connection.Open();
            try
            {
                foreach (var name in ParentsFirst)
                {
                    this.adapters[name].Fill(dataSet.Tables[name]);
                }
            }
            finally
            {
                this.connection.Close();
            }

            dataSet.AcceptChanges();
            dataSet.EnforceConstraints = true;
        }

        /// <summary>
        /// Writes all added, modified and deleted rows in one transaction: inserts and updates
        /// parents first, deletes children first. Each inserted row gets the id the database gave
        /// it at once, and the relations carry it on to the rows that refer to it. After success
        /// all changes are accepted; after a failure nothing is written. Returns the number of
        /// rows written.
        /// </summary>
        public int UpdateAll(SQLiteDataSet dataSet)
        {
            if (!dataSet.HasChanges())
            {
                return 0;
            }

            var count = 0;
            this.connection.Open();
            try
            {
                using (var transaction = this.connection.BeginTransaction())
                {
                    try
                    {
                        // Rows are picked table by table, as ids given to parents change their children.
                        foreach (var name in ParentsFirst)
                        {
                            count += this.Write(name, dataSet.Tables[name].Select(null, null, DataViewRowState.Added | DataViewRowState.ModifiedCurrent));
                        }

                        foreach (var name in ParentsFirst.Reverse())
                        {
                            count += this.Write(name, dataSet.Tables[name].Select(null, null, DataViewRowState.Deleted));
                        }

                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Saving the data failed, nothing was written.", ex);
                        transaction.Rollback();
                        throw;
                    }
                }
            }
            finally
            {
                this.connection.Close();
            }

            dataSet.AcceptChanges();
            Log.DebugFormat("{0} rows saved.", count);
            return count;
        }

        /// <summary>
        /// Creates the adapter of a table. It leaves AcceptChanges to <see cref="UpdateAll"/>.
        /// </summary>
        private SQLiteDataAdapter CreateAdapter(string tableName)
        {
            var adapter = new SQLiteDataAdapter("SELECT * FROM [" + tableName + "]", this.connection) { AcceptChangesDuringUpdate = false };
            // The builder attaches itself to the adapter and makes its commands when first needed.
            new SQLiteCommandBuilder(adapter) { ConflictOption = ConflictOption.OverwriteChanges };
            adapter.RowUpdated += this.Adapter_RowUpdated;
            return adapter;
        }

        /// <summary>
        /// Writes the rows of one table unless there are none.
        /// </summary>
        private int Write(string tableName, DataRow[] rows)
        {
            return rows.Length == 0 ? 0 : this.adapters[tableName].Update(rows);
        }

        /// <summary>
        /// Puts the id the database chose (last_insert_rowid()) into each inserted row.
        /// </summary>
        private void Adapter_RowUpdated(object sender, RowUpdatedEventArgs e)
        {
            if (e.StatementType == StatementType.Insert && e.Status == UpdateStatus.Continue)
            {
                e.Row["ObjId"] = this.connection.LastInsertRowId;
            }
        }
    }
}
