/*
 * Scripts a SQL Server database's schema and data as T-SQL batches separated by "go" lines,
 * sending them either to a text writer or file, or straight into another database. WriteBackup
 * enables snapshot isolation and opens a snapshot transaction, so every read sees one consistent
 * state. It then emits schemas, routines, tables, views and row inserts, followed by primary keys,
 * unique constraints, foreign keys and indexes, and finally rolls back. CreateTables must run
 * before CopyData, because scripting the columns fills the set of identity tables that CopyData
 * reads. Output goes through an IBackupWriter; the database variant buffers text and executes each
 * batch when a "go" line arrives.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;

namespace QuabeNix.Foundation
{
	public class SqlServerBackup
	{
		/// <summary>
		/// Holds full names in the form "[schema].[table]" for tables that have an identity column.
		/// CreateTableColumns fills it and CopyData reads it to decide whether to wrap the inserts
		/// in identity_insert. It is never cleared, so calling the backup again on the same
		/// instance keeps the earlier entries.
		/// </summary>
		readonly HashSet<string> _tablesWithIdentityColumns = new HashSet<string>();

		public SqlServerBackup( SqlServerDatabase database )
		{
			Database = database;
		}

		/// <summary>
		/// Holds a label for the step in progress, such as "Indexes" or "Data dbo.Orders". Each
		/// step sets it when it starts.
		/// </summary>
		public string CurrentItem { get; private set; }

		SqlServerDatabase Database { get; set; }
		/// <summary>
		/// ToWriter and ToDatabase assign this before WriteBackup runs, and every private scripting
		/// method writes through it.
		/// </summary>
		IBackupWriter Target { get; set; }

		/// <summary>
		/// Writes one insert statement per row, with values rendered by Escape in the column order
		/// returned by "select *". Each table ends with a "go". Within a table, a "go" also follows
		/// every 100th row, so batches stay bounded: 250 rows give a "go" after row 100, after row
		/// 200 and after the table.
		/// </summary>
		void CopyData()
		{
			var tables = Database.Query(
				@"select * from INFORMATION_SCHEMA.TABLES where TABLE_CATALOG = DB_NAME() and TABLE_TYPE = 'base table'" );

			foreach( var table in tables )
			{
				var schema = table[ "table_schema" ].MakeString();
				var name = table[ "table_name" ].MakeString();

				CurrentItem = "Data {0}.{1}".FormatWith( schema, name );

				var fullName = "[{0}].[{1}]".FormatWith( schema, name );
				var sql = "select * from {0}".FormatWith( fullName );
				var preface = "";
				// The lookup works only because this key uses the same "[schema].[table]" format
				// that CreateTableColumns stores.
				var hasIdentity = _tablesWithIdentityColumns.Contains( fullName );

				if( hasIdentity )
				{
					Target.WriteLine( "set identity_insert {0} on".FormatWith( fullName ) );
					// With identity_insert on, SQL Server requires an explicit column list. Other
					// tables get an empty preface and rely on the value order matching the table's
					// column order.
					preface = GetInsertFieldNames( schema, name );
				}

				var writePreface = "insert into {0} {1} values (".FormatWith( fullName, preface );

				var i = 1;
				using( var reader = Database.ExecuteReader( sql ) )
				{
					while( reader.Read() )
					{
						Target.Write( writePreface );

						for( var c = 0; c < reader.FieldCount; c++ )
						{
							if( c > 0 )
								Target.Write( ", " );

							Target.Write( Escape( reader.GetValue( c ) ) );
						}

						Target.WriteLine( ")" );

						// Because i starts at 1 and is post-incremented, the check fires after
						// rows 100, 200 and so on, never after row 0.
						if( i++ % 100 == 0 )
							Target.WriteLine( "go" );
					}
				}

				if( hasIdentity )
					Target.WriteLine( "set identity_insert {0} off".FormatWith( fullName ) );

				Target.WriteLine( "go" );
			}
		}

		/// <summary>
		/// Builds a list like "([Id], [Name])" ordered by ordinal_position, the same order "select
		/// *" returns, so the names line up with the values CopyData writes.
		/// </summary>
		string GetInsertFieldNames( string schema, string table )
		{
			var names = new List<string>();

			var columns = Database.Query(
				@"select * from information_schema.columns where table_catalog = db_name() and table_schema = @0 and table_name = @1 order by ordinal_position",
				schema, table );

			foreach( var column in columns )
			{
				var columnName = column[ "column_name" ].MakeString();
				names.Add( "[{0}]".FormatWith( columnName ) );
			}

			return "(" + names.JoinWith( ", " ) + ")";
		}

		/// <summary>
		/// For each foreign key, the local columns come from key_column_usage.
		/// referential_constraints then names the unique or primary key it points to. That
		/// constraint's table_constraints row gives the referenced table, and its key_column_usage
		/// rows give the referenced columns. The update and delete rules, such as "CASCADE" or "NO
		/// ACTION", are appended as the database reports them. WriteBackup runs this after primary
		/// and unique keys, so the referenced keys already exist.
		/// </summary>
		void CreateForeignKeys()
		{
			CurrentItem = "Foreign Keys";

			var constraints = Database.Query( "select * from information_schema.table_constraints where constraint_catalog = db_name() and constraint_type = 'foreign key'" );

			foreach( var constraint in constraints )
			{
				var schema = constraint[ "constraint_schema" ].MakeString();
				var name = constraint[ "constraint_name" ].MakeString();
				var table = constraint[ "table_name" ].MakeString();

				Target.Write( "alter table [{0}].[{1}] add constraint [{2}] foreign key (".FormatWith( schema, table, name ) );

				var names = Database.QueryStrings(
					@"select column_name from information_schema.key_column_usage where constraint_catalog = db_name() and constraint_schema = @0 and constraint_name = @1 order by ordinal_position",
					schema, name );

				Target.Write( names.Select( item => "[{0}]".FormatWith( item ) ).JoinWith( "," ) );

				Target.Write( ")" );

				var foreignKeyConstraint = Database.QueryOne(
					@"select * from information_schema.referential_constraints where constraint_catalog = db_name() and constraint_schema = @0 and constraint_name = @1",
					schema, name );

				var uniqueConstraint = Database.QueryOne(
					@"select * from information_schema.table_constraints where constraint_catalog = db_name() and constraint_schema = @0 and constraint_name = @1",
					foreignKeyConstraint[ "unique_constraint_schema" ], foreignKeyConstraint[ "unique_constraint_name" ] );

				var uniqueTableSchema = uniqueConstraint[ "table_schema" ];
				var uniqueTableName = uniqueConstraint[ "table_name" ];

				Target.Write( " references [{0}].[{1}] (".FormatWith( uniqueTableSchema, uniqueTableName ) );

				names = Database.QueryStrings(
					@"select column_name from information_schema.key_column_usage where constraint_catalog = db_name() and constraint_schema = @0 and constraint_name = @1 order by ordinal_position",
					foreignKeyConstraint[ "unique_constraint_schema" ], foreignKeyConstraint[ "unique_constraint_name" ] );

				Target.Write( names.Select( item => "[{0}]".FormatWith( item ) ).JoinWith( "," ) );

				Target.Write( ")" );

				Target.Write( " on update " + foreignKeyConstraint[ "update_rule" ] );
				Target.Write( " on delete " + foreignKeyConstraint[ "delete_rule" ] );

				Target.WriteLine();

				Target.WriteLine( "go" );
			}
		}

		/// <summary>
		/// Reads sys.indexes, skipping objects in the sys schema, heaps (index_id 0) and indexes
		/// backing primary keys or unique constraints, since other steps create those. index_id 1
		/// is the clustered index, so only that index gets "clustered ".
		/// </summary>
		void CreateIndexes()
		{
			CurrentItem = "Indexes";

			var records = Database.Query(
				@"select index_id, is_unique, OBJECT_SCHEMA_NAME(object_id) as table_schema, OBJECT_NAME(object_id) as table_name, name as index_name from sys.indexes where OBJECT_SCHEMA_NAME(object_id) != 'sys' and is_primary_key = 0 and is_unique_constraint = 0 and index_id > 0" );

			foreach( var record in records )
			{
				var id = record[ "index_id" ].MakeInt();
				var schema = record[ "table_schema" ].MakeString();
				var table = record[ "table_name" ].MakeString();
				var index = record[ "index_name" ].MakeString();

				// For a unique clustered index, for example, this gives "create unique clustered
				// index [IX] on [dbo].[T] (".
				Target.Write( "create {0}{1}index [{2}] on [{3}].[{4}] (".FormatWith( record[ "is_unique" ].MakeBool() ? "unique " : "", id == 1 ? "clustered " : "", index, schema, table ) );

				var fullName = "[{0}].[{1}]".FormatWith( schema, table );

				var names = Database.QueryStrings(
					@"select column_name from sys.index_columns inner join INFORMATION_SCHEMA.COLUMNS on ORDINAL_POSITION = column_id where index_id = @0 and is_included_column = 0 and TABLE_CATALOG = DB_NAME() and TABLE_SCHEMA = @1 and TABLE_NAME = @2 and object_id = object_id(@3) order by key_ordinal",
					id, schema, table, fullName );

				Target.Write( names.Select( item => "[{0}]".FormatWith( item ) ).JoinWith( "," ) );

				Target.Write( ")" );

				// Included columns go in a separate "include (...)" list, written only when at
				// least one exists.
				names = Database.QueryStrings(
					@"select column_name from sys.index_columns inner join INFORMATION_SCHEMA.COLUMNS on ORDINAL_POSITION = column_id where index_id = @0 and is_included_column = 1 and TABLE_CATALOG = DB_NAME() and TABLE_SCHEMA = @1 and TABLE_NAME = @2 and object_id = object_id(@3) order by key_ordinal",
					id, schema, table, fullName );

				if( names.IsNotEmpty() )
				{
					Target.Write( " include (" );
					Target.Write( names.Select( item => "[{0}]".FormatWith( item ) ).JoinWith( "," ) );
					Target.Write( ")" );
				}

				Target.WriteLine();

				Target.WriteLine( "go" );
			}
		}

		/// <summary>
		/// Scripts each primary key. It is marked clustered when a sys.indexes row with the
		/// constraint's name on that table has index_id 1, and nonclustered otherwise.
		/// </summary>
		void CreatePrimaryKeys()
		{
			CurrentItem = "Primary Keys";

			var constraints = Database.Query( "select * from information_schema.table_constraints where constraint_catalog = db_name() and constraint_type = 'primary key'" );

			foreach( var constraint in constraints )
			{
				var schema = constraint[ "constraint_schema" ].MakeString();
				var name = constraint[ "constraint_name" ].MakeString();
				var table = constraint[ "table_name" ].MakeString();

				var clustered = Database.QueryBoolean( "select 1 from sys.indexes where object_id = object_id(@0) and name = @1 and index_id = 1", "[{0}].[{1}]".FormatWith( schema, table ), name );

				Target.Write( "alter table [{0}].[{1}] add constraint [{2}] primary key {3} (".FormatWith( schema, table, name, clustered ? "clustered" : "nonclustered" ) );

				var names = Database.QueryStrings(
					@"select column_name from information_schema.key_column_usage where constraint_catalog = db_name() and constraint_schema = @0 and constraint_name = @1 order by ordinal_position",
					schema, name );

				Target.Write( names.Select( item => "[{0}]".FormatWith( item ) ).JoinWith( "," ) );

				Target.WriteLine( ")" );
				Target.WriteLine( "go" );
			}
		}

		/// <summary>
		/// Writes each routine's stored definition text exactly as object_definition returns it,
		/// followed by "go".
		/// </summary>
		void CreateRoutines()
		{
			CurrentItem = "Routines";

			var routines = Database.Query(
				@"select *, object_definition(object_id(quotename(routine_schema) + '.' + quotename(routine_name))) as full_definition from information_schema.routines where routine_catalog = db_name()" );

			foreach( var routine in routines )
			{
				var definition = routine[ "full_definition" ].MakeString();

				Target.WriteLine( definition );
				Target.WriteLine( "go" );
			}
		}

		/// <summary>
		/// Scripts only schemas owned by dbo, leaving out dbo itself.
		/// </summary>
		void CreateSchemas()
		{
			CurrentItem = "Schemas";

			var schemas = Database.QueryStrings( "select schema_name from information_schema.schemata where schema_owner = 'dbo' and schema_name != 'dbo'" );

			foreach( var schema in schemas )
			{
				Target.WriteLine( "create schema [{0}]".FormatWith( schema ) );
				Target.WriteLine( "go" );
			}
		}

		/// <summary>
		/// Writes one line per column: name, formatted type, nullability, an optional identity
		/// marker and an optional default. It records identity tables for CopyData along the way.
		/// </summary>
		void CreateTableColumns( string schema, string table )
		{
			var columns = Database.Query(
				"select * from information_schema.columns where table_catalog = db_name() and table_schema = @0 and table_name = @1 order by ordinal_position",
				schema, table );

			foreach( var column in columns )
			{
				var columnName = column[ "column_name" ].MakeString();
				var columnDefault = column[ "column_default" ].MakeString();
				var isNullable = column[ "is_nullable" ].MakeString() == "YES";
				var dataType = column[ "data_type" ].MakeString();
				var charLength = column[ "character_maximum_length" ].MakeInt();
				var precision = column[ "numeric_precision" ].MakeInt( column[ "datetime_precision" ].MakeInt() );
				var scale = column[ "numeric_scale" ].MakeInt();
				var fullname = "[{0}].[{1}]".FormatWith( schema, table );
				var isIdentity = Database.QueryBoolean(
					"select columnproperty(object_id(@0), @1, 'IsIdentity') ",
					fullname, columnName );

				var line = "\t[{0}] {1} {2}{3}{4}"
					.FormatWith(
						columnName,
						FormatDataType( dataType, charLength, precision, scale ),
						isNullable ? "null" : "not null",
						isIdentity ? " identity" : "",
						FormatColumnDefault( columnDefault )
					);

				Target.Write( line );

				// A comma goes only between columns, so the ")" that CreateTables writes follows
				// the last column directly.
				if( column != columns.Last() )
					Target.Write( "," );

				Target.WriteLine();

				if( isIdentity )
					_tablesWithIdentityColumns.Add( fullname );
			}
		}

		void CreateTables()
		{
			CurrentItem = "Tables";

			var tables = Database.Query(
				@"select * from INFORMATION_SCHEMA.TABLES where TABLE_CATALOG = DB_NAME() and TABLE_TYPE = 'base table'" );

			foreach( var table in tables )
			{
				var schema = table[ "table_schema" ].MakeString();
				var name = table[ "table_name" ].MakeString();

				Target.WriteLine( "create table [{0}].[{1}] (".FormatWith( schema, name ) );
				CreateTableColumns( schema, name );
				Target.WriteLine( ")" );
				Target.WriteLine( "go" );
			}
		}

		void CreateUniqueConstraints()
		{
			CurrentItem = "Unique Constraints";

			var constraints = Database.Query( "select * from information_schema.table_constraints where constraint_catalog = db_name() and constraint_type = 'unique'" );

			foreach( var constraint in constraints )
			{
				var schema = constraint[ "constraint_schema" ].MakeString();
				var name = constraint[ "constraint_name" ].MakeString();
				var table = constraint[ "table_name" ].MakeString();

				Target.Write( "alter table [{0}].[{1}] add constraint [{2}] unique (".FormatWith( schema, table, name ) );

				var names = Database.QueryStrings(
					@"select column_name from information_schema.key_column_usage where constraint_catalog = db_name() and constraint_schema = @0 and constraint_name = @1 order by ordinal_position",
					schema, name );

				Target.Write( names.Select( item => "[{0}]".FormatWith( item ) ).JoinWith( "," ) );

				Target.WriteLine( ")" );
				Target.WriteLine( "go" );
			}
		}

		/// <summary>
		/// Collects every view's definition and, for each view, the set of entities that reference
		/// it. It then repeatedly writes any remaining view that appears in no remaining view's
		/// set, meaning a view that refers to no view still unwritten. Example: if B selects from
		/// A, A's set is {B}. B waits until A is written and its entry removed.
		/// </summary>
		void CreateViews()
		{
			CurrentItem = "Views";

			var views = Database.Query(
				"select *, object_definition(object_id(quotename(table_schema) + '.' + quotename(table_name))) as full_definition from information_schema.views where table_catalog = db_name()" );

			var viewCreateSql = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
			var viewDependents = new Dictionary<string, HashSet<string>>( StringComparer.OrdinalIgnoreCase );

			foreach( var view in views )
			{
				var schema = view[ "table_schema" ].MakeString();
				var name = view[ "table_name" ].MakeString();

				var fullName = "[{0}].[{1}]".FormatWith( schema, name );

				var sql = view[ "full_definition" ].MakeString();

				viewCreateSql[ fullName ] = sql;

				var dependents = Database.QueryStrings(
					"select '[' + referencing_schema_name + '].[' + referencing_entity_name + ']' from sys.dm_sql_referencing_entities(@0, 'OBJECT')",
					fullName ).ToHashSet( StringComparer.OrdinalIgnoreCase );

				viewDependents[ fullName ] = dependents;
			}

			while( viewCreateSql.IsNotEmpty() )
			{
				// ToArray takes a snapshot, so entries can be removed from the dictionaries while
				// this pass runs.
				foreach( var view in viewCreateSql.ToArray() )
				{
					if( !viewDependents.Any( item => item.Value.Contains( view.Key ) ) )
					{
						Target.WriteLine( view.Value );
						Target.WriteLine( "go" );

						viewCreateSql.Remove( view.Key );
						viewDependents.Remove( view.Key );
					}
				}
			}
		}

		/// <summary>
		/// Renders a column value as a T-SQL literal. Strings become N'...' with quotes doubled, so
		/// O'Brien becomes N'O''Brien'. DBNull becomes null. DateTime uses an ISO format with
		/// milliseconds. bool becomes 1 or 0. byte[] becomes hex such as 0x0A1B. TimeSpan uses the
		/// "c" format and DateTimeOffset the round-trip "o" format. Anything else goes through the
		/// invariant culture, so decimals use a "." separator.
		/// </summary>
		static string Escape( object value )
		{
			if( value is string )
				return "N'" + value.MakeString().Replace( "'", "''" ) + "'";

			if( value is DBNull )
				return "null";

			if( value is DateTime )
				return "'" + value.MakeDateTime().ToString( "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture ) + "'";

			if( value is Guid )
				return "'{0}'".FormatWith( value );

			if( value is bool )
				return "{0}".FormatWith( value.MakeBool().ToString( "1", "0" ) );

			if( value is byte[] )
				return "0x" + BitConverter.ToString( (byte[])value ).Replace( "-", "" );

			if( value is TimeSpan )
				return "'{0:c}'".FormatWith( value );

			if( value is DateTimeOffset )
				return "'{0:o}'".FormatWith( value );

			return Convert.ToString( value, CultureInfo.InvariantCulture );
		}

		static string FormatColumnDefault( string columnDefault )
		{
			if( columnDefault.IsNotEmpty() )
				return " default {0}".FormatWith( columnDefault );
			return "";
		}

		/// <summary>
		/// Lengths from 1 to 8000 give a type like varchar(50). A length of -1 means max, as in
		/// nvarchar(max), except for xml, which reports -1 but takes no length. decimal and numeric
		/// get (precision,scale), and the time types get (precision). All other types, such as int,
		/// are returned bare.
		/// </summary>
		static string FormatDataType( string dataType, int charLength, int numericPrecision, int numericScale )
		{
			if( charLength > 0 && charLength <= 8000 )
				return "{0}({1})".FormatWith( dataType, charLength );

			if( charLength == -1 && dataType != "xml" )
				return "{0}(max)".FormatWith( dataType );

			if( dataType.IsOneOf( "decimal", "numeric" ) )
				return "{0}({1},{2})".FormatWith( dataType, numericPrecision, numericScale );

			if( dataType.IsOneOf( "time", "datetime2", "datetimeoffset" ) )
				return "{0}({1})".FormatWith( dataType, numericPrecision );

			return dataType;
		}

		/// <summary>
		/// FileMode.Create replaces any existing file with the same name.
		/// </summary>
		public void ToFile( string fileName )
		{
			using( var fileStream = new FileStream( fileName, FileMode.Create ) )
			using( var writer = new StreamWriter( fileStream ) )
				ToWriter( writer );
		}

		/// <summary>
		/// Clears the target database's schema before the script is replayed into it.
		/// </summary>
		public void ToDatabase( SqlServerDatabase db )
		{
			Target = new SqlBackupWriter( db );

			db.ClearSchema();

			WriteBackup();
		}

		public void ToWriter( TextWriter writer )
		{
			Target = new TextBackupWriter( writer );

			WriteBackup();
		}

		/// <summary>
		/// The snapshot transaction keeps every query below reading the same state. Rows are copied
		/// before keys, constraints and indexes are added, so the inserts need not follow
		/// foreign-key order. The closing rollback ends the read transaction.
		/// </summary>
		void WriteBackup()
		{
			var databaseName = Database.QueryString( "select db_name()" );

			// Snapshot isolation must be allowed on the database before a snapshot-level
			// transaction can read from it.
			Database.Execute( "ALTER DATABASE [{0}] SET ALLOW_SNAPSHOT_ISOLATION ON".FormatWith( databaseName ) );

			Database.Execute( "set transaction isolation level snapshot" );
			Database.Execute( "begin transaction" );

			CreateSchemas();
			CreateRoutines();
			CreateTables();
			CreateViews();

			CopyData();

			CreatePrimaryKeys();
			CreateUniqueConstraints();
			CreateForeignKeys();
			CreateIndexes();

			Database.Execute( "rollback" );
		}

		/// <summary>
		/// Passes all text straight through to the wrapped TextWriter.
		/// </summary>
		class TextBackupWriter : IBackupWriter
		{
			public TextBackupWriter( TextWriter writer )
			{
				_writer = writer;
			}

			public void WriteLine( string line )
			{
				_writer.WriteLine( line );
			}

			public void WriteLine()
			{
				_writer.WriteLine();
			}

			public void Write( string value )
			{
				_writer.Write( value );
			}

			readonly TextWriter _writer;
		}

		/// <summary>
		/// Assembles text into _sql entries and executes them as one batch once a "go" line
		/// completes. For example, Write("alter table ... ("), Write("[Id]") and WriteLine(")")
		/// build a single entry. A following WriteLine("go") then runs that entry and empties the
		/// buffer.
		/// </summary>
		class SqlBackupWriter : IBackupWriter
		{
			public SqlBackupWriter( SqlServerDatabase db )
			{
				_db = db;
			}

			public void WriteLine( string line )
			{
				// A new entry starts when the previous call ended a line or the buffer is empty.
				// Otherwise the line finishes the partial entry that earlier Write calls began.
				if( _lastWriteLine || _sql.Count == 0 )
					_sql.Add( line );
				else if( _sql.Count > 0 )
					_sql[ _sql.Count - 1 ] = _sql[ _sql.Count - 1 ] + line;

				_lastWriteLine = true;

				ProcessBuffer();
			}

			private void ProcessBuffer()
			{
				if( _sql.LastOrDefault().MakeString().EqualsIgnoreCase( "go" ) )
				{
					// The "go" entry itself is dropped and the rest are joined. An empty result,
					// such as from two "go" lines in a row, is not executed.
					var command = _sql.Take( _sql.Count - 1 ).JoinLines().Trim();
					_sql.Clear();

					if( command.IsNotEmpty() )
						_db.Execute( command );
				}
			}

			public void WriteLine()
			{
				WriteLine( "" );
			}

			public void Write( string value )
			{
				if( _lastWriteLine )
					_sql.Add( value );
				else if( _sql.Count > 0 )
					_sql[ _sql.Count - 1 ] = _sql[ _sql.Count - 1 ] + value;

				_lastWriteLine = false;

				ProcessBuffer();
			}

			readonly SqlServerDatabase _db;

			/// <summary>
			/// This flag is true when the last call was WriteLine, which means the next text starts
			/// a new entry.
			/// </summary>
			bool _lastWriteLine;
			readonly List<string> _sql = new List<string>();
		}

		interface IBackupWriter
		{
			void WriteLine( string line );
			void WriteLine();
			void Write( string value );
		}
	}
}
