using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using JetBrains.Annotations;

namespace QuabeNix.Foundation
{
    /// <summary>
    ///   <para>
    ///   Provides low level functionality for creating and querying sqlite databases and data</para>
    ///   <para>
    ///     You should wire up one instances of this class per application. Any instance methods
    ///     should be thread safe and sqlite-reader-writer safe.
    ///   </para>
    /// </summary>
    public class SqliteDatabase : IDisposable
    {
        /// <summary>Maximum Date and time allowed in Sqlite databases (UTC based times)</summary>
        // ReSharper disable once PublicConstantNotMarkedAsStatic
        public static readonly DateTime MaxDateTime = DateTime.MaxValue;

        /// <summary>Min Date and time allowed in Sqlite databases (UTC based times)</summary>
        // ReSharper disable once PublicConstantNotMarkedAsStatic
        public static readonly DateTime MinDateTime = DateTime.MinValue;

        private static string _dllInteropFileName, _dllMainFileName;

        /// <summary>
        ///   <para>This is the general purpose class for all SQLite access</para>
        ///   <para>The SQLite library is located and loaded once per process, not per
        ///   <see cref="SqliteDatabase" /> instance.</para>
        /// </summary>
        static SqliteDatabase()
        {
            // Fills _dllMainFileName and _dllInteropFileName, or throws FileNotFoundException when
            // no location has both files. An exception in a static constructor surfaces as
            // TypeInitializationException, and the type stays unusable for the rest of the
            // process.
            GetDllPaths();

            //  Initialize dependency assemblies
            SqliteAssembly = Assembly.LoadFile(_dllMainFileName);
            // The SQLite types are resolved by name at run time. The constructor signatures looked
            // up here fix the argument arrays used later: a connection string, a name and value
            // pair, and a command.
            ConnectionConstructor = SqliteAssembly.GetType("System.Data.SQLite.SQLiteConnection")
                .GetConstructor(new[] {typeof (string)});
            ParameterConstructor = SqliteAssembly.GetType("System.Data.SQLite.SQLiteParameter")
                .GetConstructor(new[] {typeof (string), typeof (object)});
            var commandType = SqliteAssembly.GetType("System.Data.SQLite.SQLiteCommand");
            AdapterConstructor = SqliteAssembly.GetType("System.Data.SQLite.SQLiteDataAdapter")
                .GetConstructor(new[] {commandType});
        }

        /// <summary>Constructor.</summary>
        /// <param name="connection"> The connection.</param>
        /// <exception cref="SqliteException">SqliteException</exception>
        private SqliteDatabase([NotNull] DbConnection connection)
        {
            try
            {
                Connection = connection;
                connection.Open();
            } catch (Exception exception)
            {
                // Open failures surface as SqliteException with no SQL text.
                throw SqliteException.NewException(exception, null);
            }
        }

        /// <exception cref="SqliteException">SqliteException</exception>
        public SqliteDatabase(string fileName)
            : this(Connect(fileName)) {
            // FileName is set after the chained constructor has opened the connection. Execute
            // needs it to reconnect after a read-only failure.
            FileName = fileName;
        }

        [NotNull]
        private static DbConnection Connect(string fileName) {
            // BinaryGUID=OFF stores Guid values as text rather than 16-byte blobs. Journal
            // Mode=wal lets readers continue while one writer is active. Pooling keeps up to 100
            // connections per connection string in the process.
            return
                (DbConnection)
                ConnectionConstructor.Invoke(
                    new object[] {"Version=3;BinaryGUID=OFF;Pooling=True;Max Pool Size=100;Journal Mode=wal;Data Source=" + fileName});
        }

        /// <summary> Gets or sets the adapter constructor.</summary>
        /// <value> The adapter constructor.</value>
        private static ConstructorInfo AdapterConstructor { get; set; }

        /// <summary> Gets or sets the connection.</summary>
        /// <value> The connection.</value>
        internal DbConnection Connection { get; private set; }


        /// <summary> Gets or sets the connection constructor.</summary>
        /// <value> The connection constructor.</value>
        private static ConstructorInfo ConnectionConstructor { get; set; }

        /// <summary>Filename of the DB file used to open this connection.</summary>
        /// <value>The name of the file.</value>
        public string FileName { get; private set; }

        /// <summary> Gets or sets the parameter constructor.</summary>
        /// <value> The parameter constructor.</value>
        private static ConstructorInfo ParameterConstructor { get; set; }

        /// <summary> Gets or sets the loaded SQLite library assembly</summary>
        /// <value> The SQLite assembly.</value>
        private static Assembly SqliteAssembly { get; set; }

        /// <summary>Running count of calls to BeginTransaction</summary>
        /// <value> The transaction count.</value>
        private int TransactionCount { get; set; }

        /// <summary>Free up all handles for the sqlite library</summary>
        public void Dispose() {
            // Rolls back any transaction still open and releases its monitor entries before the
            // connection is closed.
            RollbackTransaction();
            GC.SuppressFinalize(this);
            Connection.Close();
            Connection.Dispose();
        }

        /// <summary>
        ///   Generically add a column to a table, can be any thing like 'foo int' or foo2
        ///   boolean default 0 not null
        /// </summary>
        /// <param name="tableName">Name to create the table as</param>
        /// <param name="columnDefinition">Column layout to be used in table, i.e. 'foo int'</param>
        /// <exception cref="SqliteException">SqliteException</exception>
        public void AddColumn(string tableName, string columnDefinition) {
            // columnDefinition uses the same grammar as CreateTable, e.g. "Notes$-" adds "Notes
            // text".
            string sql = Formatting.FormatWith("alter table {0} add {1}", tableName,
                GetCreateColumnSql(columnDefinition));
            Execute(sql);
        }

        /// <summary>Start a SQLITE transaction, this will by default be nested-aware</summary>
        /// <remarks>Other threads wait for this instance until the transaction is committed or rolled back.</remarks>
        /// <exception cref="SqliteException">SqliteException</exception>
        public void BeginTransaction() {
            // The lock taken here is the same one every
            // [MethodImpl(MethodImplOptions.Synchronized)] method of this instance takes, because
            // such methods lock on this. While TransactionCount is above zero, other threads block
            // in Execute, QueryScalar, QueryTable and the rest until the outermost commit or
            // rollback. Monitor is re-entrant, so the owning thread can keep using those methods.
            Monitor.Enter(this);
            // Only the outermost call opens the SQLite transaction. Nested calls just take one
            // more monitor entry and raise the count, so three Begin calls need three Commit calls
            // before the real commit runs.
            if (TransactionCount == 0)
            {
                try
                {
                    // "begin immediate" takes the write lock at once, so a conflicting writer
                    // fails here rather than at the first write inside the transaction.
                    Execute("begin immediate");
                }
                catch (Exception exception)
                {
                    // Releases the single entry taken above, because the count was not raised and
                    // no commit or rollback will balance it.
                    Monitor.Exit(this);
                    throw SqliteException.NewException(exception, "begin immediate");
                }
            }
            TransactionCount++;
        }

        /// <summary>
        ///   Clear out the pools of database handles, forcing all handles to close Should only
        ///   need called while no threads are using this database
        /// </summary>
        public static void ClearPools() {
            // ClearAllPools is static, so it closes pooled handles for every database in the
            // process, not just this instance's file.
            SqliteAssembly.GetType("System.Data.SQLite.SQLiteConnection").InvokeMethod("ClearAllPools");
        }

        /// <summary>
        ///   Clear out all schema for our database, this will drop all tables, views, triggers
        ///   in the database
        /// </summary>
        /// <param name="database">Optional name of the database to use, default is <c>main</c></param>
        /// <exception cref="SqliteException">SqliteException</exception>
        public void ClearSchema(string database = "main") {
            // The nested transaction in ClearTriggers only raises the count here, so all drops are
            // committed together by the outer commit.
            BeginTransaction();
            ClearTriggers(database);
            ClearViews(database);
            ClearTables(database);
            CommitTransaction();
        }

        /// <summary>Clear out all tables for our database, this will drop all tables in the database</summary>
        /// <param name="database">Optional name of the database to use, default is <c>main</c></param>
        /// <exception cref="SqliteException">SqliteException</exception>
        public void ClearTables(string database = "main") {
            foreach (
                string tableName in
                    QueryStrings(Formatting.FormatWith("select name from {0}.sqlite_master where type = 'table'",
                        database)))
            {
                //  Version 3.7.15 of Sqlite has a bug where built-in tables cannot be dropped
                if (!tableName.StartsWith("sqlite_"))
                {
                    // Internal tables such as sqlite_sequence, which "+" columns create, are
                    // skipped by the check above.
                    Execute("drop table " + tableName);
                }
            }
        }

        /// <summary>
        ///   Clear out all triggers for our database, this will drop all triggers in the
        ///   database
        /// </summary>
        /// <param name="database">Optional name of the database to use, default is <c>main</c></param>
        /// <exception cref="SqliteException">SqliteException</exception>
        public void ClearTriggers(string database = "main") {
            // Has its own transaction so it can run alone. Called from ClearSchema, it only nests.
            BeginTransaction();
            foreach (
                string triggerName in
                    QueryStrings(
                        Formatting.FormatWith("select name from {0}.sqlite_master where type = 'trigger'", database)))
            {
                Execute("drop trigger " + triggerName);
            }
            CommitTransaction();
        }

        /// <summary>
        ///   Clear out all views for our database, this will drop all views in the database
        /// </summary>
        /// <param name="database">Optional name of the database to use, default is <c>main</c></param>
        /// <exception cref="SqliteException">SqliteException</exception>
        public void ClearViews(string database = "main") {
            foreach (
                string viewName in
                    QueryStrings(Formatting.FormatWith("select name from {0}.sqlite_master where type = 'view'",
                        database)))
            {
                Execute("drop view " + viewName);
            }
        }

        /// <summary>
        ///   Check if a column exists in a table
        /// </summary>
        /// <param name="tableName">The name of the table</param>
        /// <param name="columnName">Name of the column to test existence</param>
        /// <param name="database">Optional name of the database to use, default is <c>main</c></param>
        /// <returns>true if the table has a column with the given name, otherwise false</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public bool ColumnExists(string tableName, string columnName, string database = "main") {
            return
                Query(Formatting.FormatWith("pragma {0}.table_info('{1}')", database, tableName))
                    .Any(row => Types.MakeString(row[1]).EqualsIgnoreCase(columnName));
        }

        /// <summary>Commits the transaction.</summary>
        /// <exception cref="InvalidOperationException">InvalidOperationException</exception>
        /// <exception cref="SqliteException">SqliteException</exception>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void CommitTransaction() {
            // A commit without a matching BeginTransaction is rejected before the count can go
            // negative.
            if (TransactionCount == 0)
            {
                throw new InvalidOperationException("Transaction already closed");
            }
            TransactionCount--;
            // Each Begin took one monitor entry, so each Commit gives one back. Monitor.Exit
            // throws SynchronizationLockException on a thread that does not hold the lock, so
            // commit and rollback must run on the thread that called BeginTransaction. The
            // Synchronized attribute keeps the lock held until this method returns, so the commit
            // below still runs under it.
            Monitor.Exit(this);
            if (TransactionCount != 0)
            {
                //  Not all nesting calls to method have closed transaction
                return;
            }
            try
            {
                Execute("commit");
            }
            catch (Exception exception)
            {
                throw SqliteException.NewException(exception, "commit");
            }
        }

        public void CreateCascadeDelete([NotNull] string parentTable, [NotNull] string childTable,
            [NotNull] IDictionary<string, string> columns) {
            if (childTable == null)
                throw new ArgumentNullException("childTable");
            if (columns == null)
                throw new ArgumentNullException("columns");

            // Keys are child columns and values are parent columns. Example: { "ParentId": "Id" }
            // gives "delete from Child where ParentId = OLD.Id". An empty dictionary leaves an
            // empty where clause, which SQLite rejects.
            var whereClause = columns.Select(item => Formatting.FormatWith("{0} = OLD.{1}", item.Key, item.Value))
                .JoinWith(" and ");

            // The trigger name depends only on the two table names, so a second cascade between
            // the same pair fails because the trigger already exists.
            Execute(
                Formatting.FormatWith("create trigger CascadeDelete_{0}_{1} after delete on {0} " +
                    "for each row begin delete from {1} where {2}; end;",
                    parentTable, childTable, whereClause)
                );
        }

        public void CreateCascadeDelete([NotNull] string parentTable, [NotNull] string childTable,
            [NotNull] string columnName) {
            if (parentTable == null)
                throw new ArgumentNullException("parentTable");
            if (childTable == null)
                throw new ArgumentNullException("childTable");
            if (columnName == null)
                throw new ArgumentNullException("columnName");

            CreateCascadeDelete(parentTable, childTable, new Dictionary<string, string> {{columnName, columnName}});
        }

        public void CreateCascadeDelete([NotNull] string parentTable, [NotNull] string childTable,
            [NotNull] string columnName1, [NotNull] string columnName2) {
            if (parentTable == null)
                throw new ArgumentNullException("parentTable");
            if (childTable == null)
                throw new ArgumentNullException("childTable");
            if (columnName1 == null)
                throw new ArgumentNullException("columnName1");
            if (columnName2 == null)
                throw new ArgumentNullException("columnName2");

            CreateCascadeDelete(parentTable, childTable, new Dictionary<string, string>
            {
                {columnName1, columnName1},
                {columnName2, columnName2}
            });
        }

        public void CreateCascadeDelete([NotNull] string parentTable, [NotNull] string childTable,
            [NotNull] string columnName1, [NotNull] string columnName2, [NotNull] string columnName3) {
            if (parentTable == null)
                throw new ArgumentNullException("parentTable");
            if (childTable == null)
                throw new ArgumentNullException("childTable");
            if (columnName1 == null)
                throw new ArgumentNullException("columnName1");
            if (columnName2 == null)
                throw new ArgumentNullException("columnName2");
            if (columnName3 == null)
                throw new ArgumentNullException("columnName3");

            CreateCascadeDelete(parentTable, childTable, new Dictionary<string, string>
            {
                {columnName1, columnName1},
                {columnName2, columnName2},
                {columnName3, columnName3}
            });
        }

        /// <summary>
        ///   Create a new <see cref="DbCommand" /> object on the current connection
        /// </summary>
        /// <returns>Reference to a valid <see cref="DbCommand" /> object</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public DbCommand CreateCommand() {
            // The command is created on the current connection but outside the instance lock. The
            // caller owns and disposes it.
            return Connection.CreateCommand();
        }

        /// <summary>
        ///   Create a 'trigger style' (not 'on update/delete/insert cascade' style) cascade
        ///   delete triggers This creates an after delete trigger, and both before update and
        ///   before insert triggers to have the relationship checked transactionally
        /// </summary>
        /// <param name="name">Name of the constraint object in the db</param>
        /// <param name="tableName">Child table of this relationship</param>
        /// <param name="foreignTable">Parent object of this relationship</param>
        /// <param name="cascadeDelete">When true deleting from the foreign table will delete from <paramref name="tableName"/></param>
        /// <param name="columns">
        ///   Dictionary where the key is this table's column, and the value is the foreign table's column
        /// </param>
        [Obsolete]
        public void CreateForeignKeyConstraint(string name,
            string tableName,
            string foreignTable,
            bool cascadeDelete,
            IDictionary<string, string> columns) {
            // Keys are child columns and values are parent columns. With { "ParentId": "Id" } the
            // insert and update triggers test "NEW.ParentId is not null and not exists (select *
            // from Parent where Id = NEW.ParentId)".
            string checkSqlCriterion = columns
                .Select(item => Formatting.FormatWith("{0} = NEW.{1}", item.Value, item.Key))
                .JoinWith(" and ");

            // A row with any key column null skips the check, so a null reference is always
            // accepted.
            string notNullCheck = columns
                .Select(item => Formatting.FormatWith("NEW.{0} is not null", item.Key))
                .JoinWith(" and ");

            Execute(
                Formatting.FormatWith(
                    "create trigger {0}_Insert before insert on {1} for each row begin select " +
                    "case when {2} and not exists (select * from {3} where {4}) then " +
                    "raise(ABORT, 'Foreign key {0} failed') end; end;", name, tableName, notNullCheck,
                    foreignTable, checkSqlCriterion)
                );

            Execute(
                Formatting.FormatWith(
                    "create trigger {0}_Update before update on {1} for each row begin select " +
                    "case when {2} and not exists (select * from {3} where {4}) then " +
                    "raise(ABORT, 'Foreign key {0} failed') end; end;", name, tableName, notNullCheck,
                    foreignTable, checkSqlCriterion)
                );

            string deleteCheckSqlCriterion = columns.Select(item => Formatting.FormatWith("{0} = OLD.{1}", item.Key, item.Value)).JoinWith(" and ");
            // With cascadeDelete, deleting a parent removes its children instead of being refused,
            // and deleteCheckSqlCriterion goes unused.
            if (cascadeDelete)
            {
                CreateCascadeDelete(foreignTable, tableName, columns);
                return;
            }

            // Without cascade, a parent row cannot be deleted while any child row still matches,
            // e.g. "ParentId = OLD.Id".
            Execute(
                Formatting.FormatWith(
                @"
                        create trigger {0}_Delete before delete on {1} 
                        for each row begin 
                            select case when exists (select * from {2} where {3}) then raise(ABORT, 'Foreign key {0} failed') end; 
                        end;", name, foreignTable, tableName, deleteCheckSqlCriterion)
                );
        }

        /// <summary>
        ///   Create a 'trigger style' (not 'on update/delete/insert cascade' style) cascade
        ///   delete triggers This creates an after delete trigger, and both before update and
        ///   before insert triggers to have the relationship checked transactionally
        /// </summary>
        /// <param name="name">Name of the constraint object in the db</param>
        /// <param name="tableName">Child table of this relationship</param>
        /// <param name="foreignTable">Parent object of this relationship</param>
        /// <param name="cascadeDelete">When true deleting from the foreign table will delete from <paramref name="tableName"/></param>
        /// <param name="sourceColumn">
        ///   Column name, the same in this table and in the foreign table
        /// </param>
        [Obsolete]
        public void CreateForeignKeyConstraint(string name, string tableName, string foreignTable, bool cascadeDelete,
            string sourceColumn) {
            CreateForeignKeyConstraint(name, tableName, foreignTable, cascadeDelete, new Dictionary<string, string>
            {
                {sourceColumn, sourceColumn}
            });
        }

        /// <summary>
        ///   Create a 'trigger style' (not 'on update/delete/insert cascade' style) cascade
        ///   delete triggers This creates an after delete trigger, and both before update and
        ///   before insert triggers to have the relationship checked transactionally
        /// </summary>
        /// <param name="name">Name of the constraint object in the db</param>
        /// <param name="tableName">Child table of this relationship</param>
        /// <param name="foreignTable">Parent object of this relationship</param>
        /// <param name="cascadeDelete">When true deleting from the foreign table will delete from <paramref name="tableName"/></param>
        /// <param name="sourceColumn1">First column name, the same in this table and in the foreign table</param>
        /// <param name="sourceColumn2">Second column name, the same in this table and in the foreign table</param>
        [Obsolete]
        public void CreateForeignKeyConstraint(string name, string tableName, string foreignTable, bool cascadeDelete,
            string sourceColumn1, string sourceColumn2) {
            CreateForeignKeyConstraint(name, tableName, foreignTable, cascadeDelete, new Dictionary<string, string>
            {
                {sourceColumn1, sourceColumn1},
                {sourceColumn2, sourceColumn2}
            });
        }

        [Obsolete]
        public void CreateForeignKeyConstraint(string name,
            string tableName,
            string foreignTable,
            bool cascadeDelete,
            string sourceColumn1, string sourceColumn2, string sourceColumn3) {
            CreateForeignKeyConstraint(name, tableName, foreignTable, cascadeDelete, new Dictionary<string, string>
            {
                {sourceColumn1, sourceColumn1},
                {sourceColumn2, sourceColumn2},
                {sourceColumn3, sourceColumn3}
            });
        }

        /// <summary>Create a new index in a table</summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="columns">One or more column names for index search, in order of relevance</param>
        public void CreateIndex(string tableName, params string[] columns) {
            // Example: CreateIndex("Orders", "CustomerId", "Date") runs "create index
            // IX_Orders_CustomerId_Date on Orders (CustomerId, Date)". The name comes from the
            // table and columns, so indexing the same columns twice fails.
            Execute(Formatting.FormatWith("create index IX_{0}_{1} on {0} ({2})", tableName, columns.JoinWith("_"),
                columns.JoinWith(", ")));
        }

        /// <summary>Create a new table in sqlite, based on a simple-language spec</summary>
        /// <param name="tableName">Name to create the table as</param>
        /// <param name="columnDefinitions">
        ///   Column layout to be used in table, i.e. 'foo id-guid=' or 'foo string+ bar int-'
        /// </param>
        /// <exception cref="SqliteException">SqliteException</exception>
        public void CreateTable(string tableName, params string[] columnDefinitions) {
            string sql = Formatting.FormatWith("create table {0} ({1})", tableName,
                columnDefinitions.Select(GetCreateColumnSql).JoinWith(", "));

            Execute(sql);
        }

        public void CreateTableIfNotExists(string tableName, params string[] columnDefinitions) {
            // The check ignores case and looks only in the main database.
            if (TableExists(tableName))
            {
                return;
            }
            CreateTable(tableName, columnDefinitions);
        }

        /// <summary>Create a new unique index in a table</summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="columns">One or more column names for index search, in order of relevance</param>
        public void CreateUniqueIndex(string tableName, params string[] columns) {
            Execute(Formatting.FormatWith("create unique index UX_{0}_{1} on {0} ({2})", tableName, columns.JoinWith("_"),
                columns.JoinWith(", ")));
        }

        public void CreateUniqueIndexIfNotExists(string tableName, params string[] columns) {
            // Existence is judged only by the generated name UX_table_columns.
            Execute(Formatting.FormatWith("create unique index if not exists UX_{0}_{1} on {0} ({2})", tableName, columns.JoinWith("_"),
                columns.JoinWith(", ")));
        }

        /// <summary>Execute a Sql statement against the database</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>
        ///   Number of rows affected by the statement
        /// </returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int Execute(String sql, params object[] parameters) {
            Log.Current.Debug("SQLiteDatabase.Execute {0}", sql);
            int attempts = 0;
            //  While the database is read-only and no transaction is open, reconnect and retry with a 5 second wait in between
            while (true)
            {
                try
                {
                    // Connection is null only after a read-only failure below. The next pass
                    // reopens the same file through FileName.
                    if (Connection == null)
                    {
                        Connection = Connect(FileName);
                        Connection.Open();
                    }
                    using (DbCommand cmd = NewCommand(sql, parameters))
                    {
                        return cmd.ExecuteNonQuery();
                    }
                } catch (Exception exception)
                {
                    // The retry applies only outside a transaction, because dropping the
                    // connection mid-transaction would discard uncommitted work. ErrorCode is read
                    // by reflection because the SQLite exception type is only known at run time.
                    if (TransactionCount == 0 && exception.GetType().HasProperty("ErrorCode") &&
                        exception.GetPropertyValue("ErrorCode").MakeString().Equals("ReadOnly"))
                    {
                        // attempts is tested before it is raised. Failures one to eleven each wait
                        // and retry, and the twelfth throws: twelve tries and about 55 seconds of
                        // waiting in all.
                        if (attempts++ > 10)
                        {
                            throw SqliteException.NewException(exception, sql);
                        }

                        Log.Current.Warning("Database is read-only, waiting 5 seconds to try again");
                        if (Connection != null)
                            Connection.Close();
                        Connection = null;

                        // The sleep happens inside this synchronized method, so every other thread
                        // using this instance waits too.
                        Thread.Sleep(TimeSpan.FromSeconds(5));
                        continue;
                    }
                    throw SqliteException.NewException(exception, sql);
                }
            }
        }

        [NotNull]
        private static string GetCreateColumnSql(string columnDefinition) {
            // The "name=type" form is tried first. The name runs to the first '=', and at least
            // one character must follow it. Example: "Id=integer" becomes "Id integer primary
            // key". A definition ending in '=' does not match here and falls through to the
            // shorthand form.
            Match match = Regex.Match(columnDefinition, @"(.+?)(=)(.+)");
            if (match.Success)
            {
                string columnName = match.Groups[1].Value;
                string keyIndicator = match.Groups[2].Value;
                string columnType = match.Groups[3].Value;

                // Group 2 can only hold "=", so this branch always runs.
                if (keyIndicator == "=")
                {
                    keyIndicator = "primary key";
                }

                return Formatting.FormatWith("{0} {1} {2}", columnName, columnType, keyIndicator);
            }

            // Shorthand form: a name, one type symbol, then an optional marker: '-' or '?' for
            // nullable, '=' for primary key. The name stops at the first type symbol, so names
            // cannot contain + # $ @ * ? %. The pattern is not anchored, so text after the marker
            // is ignored. Examples: "Name$" gives "Name text not null default ('')", "Name$-"
            // gives "Name text", "Id*=" gives "Id guid not null primary key", and "Flag??" gives
            // "Flag bool".
            match = Regex.Match(columnDefinition, @"(.+?)(\+|\#|\$|\@|\*|\?|\%)(\?|-|=)?");
            if (match.Success)
            {
                string columnName = match.Groups[1].Value;
                string shortSql = match.Groups[2].Value;
                string nullOrKeyMarker = match.Groups[3].Value;
                bool allowNull = nullOrKeyMarker.IsOneOf("-", "?");
                bool primaryKey = nullOrKeyMarker == "=";

                if (shortSql == "+")
                {
                    // "+" ignores the nullable marker and already carries its own primary key
                    // clause.
                    shortSql = "integer not null primary key autoincrement";
                }
                else if (shortSql == "#")
                {
                    shortSql = "integer" + (allowNull ? "" : " not null default (0)");
                }
                else if (shortSql == "%")
                {
                    shortSql = "bigint" + (allowNull ? "" : " not null default (0)");
                }
                else if (shortSql == "$")
                {
                    shortSql = "text" + (allowNull ? "" : " not null default ('')");
                }
                else if (shortSql == "@")
                {
                    // The default is the local time at insert, not UTC.
                    shortSql = "datetime" + (allowNull ? "" : " not null default (datetime('now', 'localtime'))");
                }
                else if (shortSql == "*")
                {
                    shortSql = "guid" + (allowNull ? "" : " not null");
                }
                else if (shortSql == "?")
                {
                    shortSql = "bool" + (allowNull ? "" : " not null default (0)");
                }

                if (primaryKey)
                {
                    shortSql += " primary key";
                }

                return Formatting.FormatWith("{0} {1}", columnName, shortSql);
            }
            // Anything matching neither form is rejected here, including a plain "foo int".
            throw new ArgumentOutOfRangeException("columnDefinition", Formatting.FormatWith("Invalid column definition {0}", columnDefinition));
        }

        /// <summary>
        ///   This is Windows X64/X86 specific.  These would come from Deployment Assemblies on other Operating System.
        /// </summary>
        private static void GetDllPaths() {
            // Selects the folder Sqlite64 or Sqlite32 beside the executing assembly.
            string platform = SystemInfo.Is64Bit
                ? "64"
                : "32";

          string directoryPath = Path.Combine(AppInfo.Executing.AssemblyDirectory,
                Formatting.FormatWith("Sqlite{0}", platform));

            _dllMainFileName = Path.Combine(directoryPath,
                "System.Data.SQLite.dll");

            _dllInteropFileName =
                Path.Combine(directoryPath, 
                "SQLite.Interop.dll");

            // Both files must be present, even though only the main assembly is loaded directly.
            if (!File.Exists(_dllMainFileName) || !File.Exists(_dllInteropFileName))
            {
                // Dlls are outside of executing directory, maybe it's a ClickOnce app or something and
                //  they are under the temp directory.
                GetTempDllsPaths();

                // If the fallback found nothing, the paths still point at the missing files and
                // this throws.
                if (!File.Exists(_dllMainFileName) || !File.Exists(_dllInteropFileName))
                {
                    throw new FileNotFoundException("Failed to find SQLite libraries");
                }
            }
        }

        /// <summary>Returns the row ID of the last inserted item</summary>
        /// <returns>row ID of the new object</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public RowId GetLastInsertRowId() {
            // last_insert_rowid() is per connection and returns 0 when that connection has not
            // inserted anything yet.
            return QueryRowId("select last_insert_rowid()");
        }

        private static void GetTempDllsPaths() {
            string platform = SystemInfo.Is64Bit
                ? "64"
                : "32";

          // In the fallback layout, the two libraries sit beside the assembly with the bitness in
          // their names, e.g. System.Data.SQLite64.dll and SQLite.Interop64.dll. They are copied
          // under their plain names into SQLite64 or SQLite32 below the temp folder.
          string bundledMainFileName = Path.Combine(AppInfo.Executing.AssemblyDirectory,"System.Data.SQLite{0}.dll");
            bundledMainFileName = Formatting.FormatWith(bundledMainFileName,SystemInfo.Is64Bit ? "64" : "32");
      string bundledInteropFileName = Path.Combine(AppInfo.Executing.AssemblyDirectory,"SQLite.Interop{0}.dll");
            bundledInteropFileName = Formatting.FormatWith(bundledInteropFileName,
                SystemInfo.Is64Bit
                    ? "64"
                    : "32");


            if (File.Exists(bundledMainFileName) && File.Exists(bundledInteropFileName))
            {
                // Paths are redirected only when both bundled files exist. Otherwise the caller's
                // check fails.
                _dllMainFileName =
                    FileSystem.CombinePath(Path.GetTempPath(), Formatting.FormatWith("SQLite{0}", platform),
                        "System.Data.SQLite.dll");
                FileSystem.CreateFullDirectory(Path.GetDirectoryName(_dllMainFileName));
                //  When the DLL names match, and the timestamps match, skip creation of DLL file
                if (!File.Exists(_dllMainFileName) || new FileInfo(_dllMainFileName).LastWriteTime != new FileInfo(bundledMainFileName).LastWriteTime)
                {
                    // File.Copy keeps the source's last write time, so after one copy the
                    // timestamps match and later starts skip the copy. A changed bundled file has
                    // a new timestamp and is copied again.
                    File.Copy(bundledMainFileName, _dllMainFileName, true);
                }

                _dllInteropFileName = FileSystem.CombinePath(Path.GetTempPath(),
                    Formatting.FormatWith("SQLite{0}", platform), "SQLite.Interop.dll");
                if (!File.Exists(_dllInteropFileName) || new FileInfo(_dllInteropFileName).LastWriteTime != new FileInfo(bundledInteropFileName).LastWriteTime)
                {
                    File.Copy(bundledInteropFileName, _dllInteropFileName, true);
                }
            }
        }

        /// <summary>Inserts the into the specified table</summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="fields">
        ///   Value of fields parameter for INSERT INTO {<paramref name="tableName"/> } ( {<paramref
        ///   name="fields"/> })
        /// </param>
        /// <param name="parameters">
        ///   parameter values to pass with Execute for new instance.
        /// </param>
        /// <returns>row ID of the new object</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public RowId Insert(string tableName, string fields, params object[] parameters) {
            string values = "";
            // Builds "@0,@1,@2" for three parameters, so fields must list exactly that many
            // columns in the same order. With no parameters the statement ends in "values ()".
            for (int i = 0; i < parameters.Length; i++)
            {
                values += string.Format(CultureInfo.CurrentCulture, "{1}@{0}", i,
                    i == 0
                        ? ""
                        : ",");
            }
            string sql = string.Format(CultureInfo.CurrentCulture, "insert into {0} ({1}) values ({2})", tableName,
                fields, values);
            Execute(sql, parameters);

            // Insert is synchronized, so no other insert through this instance can run between the
            // statement and this read, and the row ID belongs to this insert.
            return GetLastInsertRowId();
        }

        /// <summary>Generate a new <see cref="DbCommand" /> to execute</summary>
        /// <param name="sql">SQL to execute in the command</param>
        /// <param name="parameters">
        ///   Parameters to be passed, names are @0 for first parameters, @1 for second parameter
        ///   and so on
        /// </param>
        /// <returns>reference to a new instance of <see cref="DbCommand" /> for use</returns>
        [NotNull]
        private DbCommand NewCommand(string sql, params object[] parameters) {
            // Parameters are named by position, @0 for the first argument and @1 for the second,
            // matching the names Insert generates.
            DbCommand command = Connection.CreateCommand();
            for (int i = 0; i < parameters.Length; i++)
            {
                string fieldName = string.Format(CultureInfo.CurrentCulture, "@{0}", i);
                // Any IEnumerable except string and byte[] is expanded into one parameter per
                // element, named @i_0, @i_1 and so on. A string or byte[] is bound whole as a
                // single value.
                if (parameters[i] is IEnumerable && !(parameters[i] is string) && !(parameters[i] is byte[]))
                {
                    var arrayFieldNames = new List<string>();
                    foreach (var item in (IEnumerable) parameters[i])
                    {
                        string arrayFieldName = string.Format(CultureInfo.CurrentCulture, "@{0}_{1}", i,
                            arrayFieldNames.Count);
                        arrayFieldNames.Add(arrayFieldName);
                        object parameter = ParameterConstructor.Invoke(new[] {arrayFieldName, item ?? DBNull.Value});
                        command.Parameters.Add(parameter);
                    }
                    string paramList = String.Join(",", arrayFieldNames.ToArray());
                    // The placeholder @i in the SQL text is replaced by the generated list. The
                    // trailing [^0-9] stops @1 from matching inside @10. Example: "where Id in
                    // (@0)" with { 5, 7 } becomes "where Id in (@0_0,@0_1)". An empty collection
                    // leaves "in ()".
                    sql = Regex.Replace(sql,
                        string.Format(CultureInfo.CurrentCulture, "{0}([^0-9]|$)", fieldName),
                        string.Format(CultureInfo.CurrentCulture, "{0}$1", paramList));
                } else
                {
                    if (parameters[i] is char)
                    {
                        // Converted values are written back into the parameters array. A caller
                        // that passes its own array sees its char, DateTime and RowId entries
                        // replaced.
                        parameters[i] = parameters[i].ToString();
                    } else if (parameters[i] is DateTime)
                    {
                        parameters[i] = Types.StripMilliseconds((DateTime) parameters[i]);
                    }
                    else if (parameters[i] is RowId)
                    {
                        parameters[i] = Types.MakeLong(parameters[i]);
                    }
                    // null is bound as DBNull.Value, which ADO.NET providers use for SQL NULL.
                    object parameter = ParameterConstructor.Invoke(new[] {fieldName, parameters[i] ?? DBNull.Value});
                    command.Parameters.Add(parameter);
                }
            }
            command.CommandText = sql;
            return command;
        }

        /// <summary>Enumerates query in this collection</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>An enumerator that allows foreach to be used to process the query.</returns>
        [NotNull]
        public DataRow[] Query(string sql, params object[] parameters) {
            using (DataTable table = QueryTable(sql, parameters))
            {
                // Rows are copied out before the table is disposed. An empty result gives an empty
                // array.
                return (from DataRow row in table.Rows
                    select row).ToArray();
            }
        }

        /// <summary>Execute a SQL statement and return first col from first row from result set</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>cast value</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public bool QueryBoolean(string sql, params object[] parameters) {
            return QueryScalar(sql, parameters).MakeBool();
        }

        /// <summary>Execute a SQL statement and return first col from first row from result set; then cast the value to the specified type.</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>cast value, if value is null, return null</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public bool? QueryBoolean0(string sql, params object[] parameters) {
            return QueryScalar(sql, parameters).MakeBool0();
        }

        /// <summary>Execute a SQL statement and return first col from first row from result set</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>cast value</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public DateTime QueryDateTime(string sql, params object[] parameters) {
            return QueryScalar(sql, parameters).MakeDateTime();
        }

        /// <summary>Execute a SQL statement and return first col from first row from result set; then cast the value to the specified type.</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>cast value, if value is null, return null</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public DateTime? QueryDateTime0(string sql, params object[] parameters) {
            return QueryScalar(sql, parameters).MakeDateTime0();
        }

        /// <summary>Execute a SQL statement and return first col from first row from result set</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>cast value</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public decimal QueryDecimal(string sql, params object[] parameters) {
            return QueryScalar(sql, parameters).MakeDecimal();
        }

        /// <summary>Execute a SQL statement and return first col from first row from result set; then cast the value to the specified type.</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>cast value, if value is null, return null</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public decimal? QueryDecimal0(string sql, params object[] parameters) {
            return QueryScalar(sql, parameters).MakeDecimal0();
        }

        /// <summary>Execute a SQL statement and return first col from first row from result set</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>cast value</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public Guid QueryGuid(string sql, params object[] parameters) {
            return QueryScalar(sql, parameters).MakeGuid();
        }

        /// <summary>Execute a SQL statement and return first col from first row from result set; then cast the value to the specified type.</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>cast value, if value is null, return null</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public Guid? QueryGuid0(string sql, params object[] parameters) {
            return QueryScalar(sql, parameters).MakeGuid0();
        }

        /// <summary>Enumerates query in this collection</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>An enumerator that allows foreach to be used to process the query.</returns>
        [NotNull]
        public IEnumerable<Guid> QueryGuids(string sql, params object[] parameters) {
            return Query(sql, parameters).Select(row => row[0].MakeGuid()).ToArray();
        }

        /// <summary>Execute a SQL statement and return first col from first row from result set</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>cast value</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public int QueryInt(string sql, params object[] parameters) {
            return QueryScalar(sql, parameters).MakeInt();
        }

        /// <summary>Execute a SQL statement and return first col from first row from result set; then cast the value to the specified type.</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>cast value, if value is null, return null</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public int? QueryInt0(string sql, params object[] parameters) {
            return QueryScalar(sql, parameters).MakeInt0();
        }

        /// <summary>Enumerates query in this collection</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>An enumerator that allows foreach to be used to process the query.</returns>
        [NotNull]
        public IEnumerable<int> QueryInts(string sql, params object[] parameters) {
            return Query(sql, parameters).Select(row => row[0].MakeInt()).ToArray();
        }

        /// <summary>Execute a SQL statement and return first col from first row from result set</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>cast value</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public long QueryLong(string sql, params object[] parameters) {
            return QueryScalar(sql, parameters).MakeLong();
        }

        /// <summary>Execute a SQL statement and return first col from first row from result set; then cast the value to the specified type.</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>cast value, if value is null, return null</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public long? QueryLong0(string sql, params object[] parameters) {
            return QueryScalar(sql, parameters).MakeLong0();
        }

        /// <summary>Enumerates query in this collection</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>An enumerator that allows foreach to be used to process the query.</returns>
        public IEnumerable<long> QueryLongs(string sql, params object[] parameters) {
            return Query(sql, parameters).Select(row => row[0].MakeLong()).ToArray();
        }

        /// <summary>Execute Query and return first row in table</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>first row, or null when there are no rows</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        [CanBeNull]
        public DataRow QueryOne(string sql, params object[] parameters) {
            return Query(sql, parameters).FirstOrDefault();
        }

        /// <summary>Execute SQL from string, and return a data-reader</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>A data reader over the results</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        [NotNull]
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IDataReader QueryReader(string sql, params object[] parameters) {
            Log.Current.Debug("SQLiteDatabase.QueryReader {0}", sql);
            // The lock covers only starting the query. The caller reads the returned rows outside
            // it.
            DbCommand command = NewCommand(sql, parameters);
            try
            {
                return command.ExecuteReader();
            } catch (Exception exception)
            {
                throw SqliteException.NewException(exception, sql);
            } finally
            {
                if (command != null)
                {
                    command.Dispose();
                }
            }
        }

        /// <summary>Execute a SQL statement and return first col from first row from result set</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>cast value</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public RowId QueryRowId(string sql, params object[] parameters) {
            return RowId.Create(QueryScalar(sql, parameters));
        }

        /// <summary>Enumerates query in this collection</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>An enumerator that allows foreach to be used to process the query.</returns>
        public IEnumerable<RowId> QueryRowIds(string sql, params object[] parameters) {
            return Query(sql, parameters).Select(row => RowId.Create(row[0])).ToArray();
        }

        /// <summary>Execute a SQL statement and return first col from first row from result set</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>
        ///   Result object, return type based on expression type of method, could be Int32,
        ///   string, object ...
        /// </returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        [CanBeNull]
        [MethodImpl(MethodImplOptions.Synchronized)]
        public object QueryScalar(string sql, params object[] parameters) {
            Log.Current.Debug("SQLiteDatabase.QueryScalar {0}", sql);
            DbCommand command = NewCommand(sql, parameters);
            try
            {
                // ExecuteScalar returns null when there are no rows and DBNull.Value when the
                // first column is NULL. The typed Query wrappers convert either.
                return command.ExecuteScalar();
            } catch (Exception exception)
            {
                throw SqliteException.NewException(exception, sql);
            } finally
            {
                if (command != null)
                {
                    command.Dispose();
                }
            }
        }

        /// <summary>Execute a SQL statement and return first col from first row from result set</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>cast value</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        [NotNull]
        public string QueryString(string sql, params object[] parameters) {
            return QueryScalar(sql, parameters).MakeString();
        }

        /// <summary>Enumerates query in this collection</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>An enumerator that allows foreach to be used to process the query.</returns>
        [NotNull]
        public IEnumerable<string> QueryStrings(string sql, params object[] parameters) {
            return Query(sql, parameters).Select(row => row[0].MakeString()).ToArray();
        }

        /// <summary>Get a <see cref="DataTable" /> from a query</summary>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>A DataTable containing query results</returns>
        [NotNull]
        [MethodImpl(MethodImplOptions.Synchronized)]
        public DataTable QueryTable(string sql, params object[] parameters) {
            Log.Current.Debug("SQLiteDatabase.QueryTable {0}", sql);
            var table = new DataTable();
            DbCommand command = NewCommand(sql, parameters);
            try
            {
                // The SQLite adapter is built around the command by reflection. Only errors from
                // Fill are wrapped in SqliteException.
                using (var adapter = (DbDataAdapter) AdapterConstructor.Invoke(new object[] {command}))
                {
                    try
                    {
                        adapter.Fill(table);
                    } catch (Exception exception)
                    {
                        throw SqliteException.NewException(exception, sql);
                    }
                }
            } finally
            {
                if (command != null)
                {
                    command.Dispose();
                }
            }
            return table;
        }

        /// <summary>Loads a single value from query where first value matches text provided.</summary>
        /// <param name="text">value to compare against.</param>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>
        ///   Second column of the first matching row, or null when no row matches
        /// </returns>
        [CanBeNull]
        [MethodImpl(MethodImplOptions.Synchronized)]
        public object QueryTextMatch(string text, string sql, params object[] parameters) {
            // Unlike QueryReader alone, this synchronized method holds the lock until all rows are
            // read. The first column must be non-null text, since GetString throws on NULL, and a
            // second column must exist.
            using (IDataReader reader = QueryReader(sql, parameters))
            {
                while (reader.Read())
                {
                    if (reader.GetString(0).EqualsIgnoreCase(text))
                    {
                        // Returns on the first match in result order; later matches are ignored.
                        return reader.GetValue(1);
                    }
                }
            }
            return null;
        }

        /// <summary>Loads all rows from query where first value matches text provided.</summary>
        /// <param name="text">value to compare against.</param>
        /// <param name="sql">text command to be executed.</param>
        /// <param name="parameters">Optional parameters to plugin dynamic parameters in statement.</param>
        /// <returns>
        ///   Second column of every matching row
        /// </returns>
        [NotNull]
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IEnumerable<object> QueryTextMatchAll(string text, string sql, params object[] parameters) {
            var list = new List<object>();
            using (IDataReader reader = QueryReader(sql, parameters))
            {
                while (reader.Read())
                {
                    if (reader.GetString(0).EqualsIgnoreCase(text))
                    {
                        list.Add(reader.GetValue(1));
                    }
                }
            }
            return list;
        }

        /// <summary>Rollback a given sqlite transaction</summary>
        /// <exception cref="SqliteException">SqliteException</exception>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RollbackTransaction() {
            // Rollback ignores nesting depth. One call abandons the whole transaction, including
            // work by outer callers that have not yet committed.
            if (TransactionCount > 0)
            {
                try
                {
                    Execute("rollback");
                }
                catch (Exception exception)
                {
                    throw SqliteException.NewException(exception, "rollback");
                }
            }
            // Gives back one monitor entry per counted BeginTransaction and leaves the count at
            // zero, so later Commit calls from outer nesting levels throw
            // InvalidOperationException. With no open transaction this loop does nothing.
            for (; TransactionCount > 0; TransactionCount--)
                Monitor.Exit(this);
        }

        /// <summary>Check if a table exists by name</summary>
        /// <param name="name">Name of the table to check</param>
        /// <param name="database">Optional name of the database to test existence in</param>
        /// <returns>Returns true if the table exists in the databse, or false</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public bool TableExists(string name, string database = "main") {
            string sql =
                Formatting.FormatWith(
                    "select 1 from {0}.sqlite_master where type = 'table' and lower(name) = lower(@0)",
                    database);
            // The query yields 1 when the table is found and no row otherwise. The name comparison
            // ignores case.
            return QueryBoolean(sql, name);
        }

        /// <summary>Check if a trigger exists by name</summary>
        /// <param name="name">Name of the trigger to check</param>
        /// <param name="database">Optional name of the database to test existence in</param>
        /// <returns>Returns true if the trigger exists in the databse, or false</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public bool TriggerExists(string name, string database = "main") {
            string sql =
                Formatting.FormatWith(
                    "select 1 from {0}.sqlite_master where type = 'trigger' and lower(name) = lower(@0)",
                    database);
            return QueryBoolean(sql, name);
        }

        /// <summary>Check if a view exists by name</summary>
        /// <param name="name">Name of the view to check</param>
        /// <param name="database">Optional name of the database to test existence in</param>
        /// <returns>Returns true if the view exists in the databse, or false</returns>
        /// <exception cref="SqliteException">SqliteException</exception>
        public bool ViewExists(string name, string database = "main") {
            string sql =
                Formatting.FormatWith(
                    "select 1 from {0}.sqlite_master where type = 'view' and lower(name) = lower(@0)", database);
            return QueryBoolean(sql, name);
        }
    }
}
