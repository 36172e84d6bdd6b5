using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace QuabeNix.Foundation
{
	/// <summary>
	/// SQL Server access with the same shape as <see cref="SqliteDatabase"/>: parameters are <c>@0</c>, <c>@1</c>, …
	/// Every command runs on one open connection, so a transaction begun with <c>Execute( "begin transaction" )</c> holds for the
	/// commands that follow.
	/// </summary>
	public class SqlServerDatabase : IDisposable
	{
		public SqlServerDatabase( SqlServerConnectionString connectionString )
		{
			Connection = new SqlConnection( connectionString.ToString() );
			Connection.Open();
		}

		SqlConnection Connection { get; set; }

		public void Dispose()
		{
			Connection.Dispose();
		}

		/// <summary>Drops every foreign key, view, routine, table and user schema of the database.</summary>
		public void ClearSchema()
		{
			var statements = new List<string>();

			statements.AddRange( QueryStrings(
				@"select 'alter table [' + schema_name(t.schema_id) + '].[' + t.name + '] drop constraint [' + fk.name + ']' from sys.foreign_keys fk inner join sys.tables t on fk.parent_object_id = t.object_id" ) );
			statements.AddRange( QueryStrings(
				@"select 'drop view [' + schema_name(schema_id) + '].[' + name + ']' from sys.views where is_ms_shipped = 0" ) );
			statements.AddRange( QueryStrings(
				@"select case when type = 'P' then 'drop procedure [' else 'drop function [' end + schema_name(schema_id) + '].[' + name + ']' from sys.objects where type in ('P', 'FN', 'IF', 'TF') and is_ms_shipped = 0" ) );
			statements.AddRange( QueryStrings(
				@"select 'drop table [' + schema_name(schema_id) + '].[' + name + ']' from sys.tables where is_ms_shipped = 0" ) );
			statements.AddRange( QueryStrings(
				@"select 'drop schema [' + schema_name + ']' from information_schema.schemata where schema_owner = 'dbo' and schema_name != 'dbo'" ) );

			foreach( var sql in statements )
				Execute( sql );
		}

		public int Execute( string sql, params object[] parameters )
		{
			using( var command = NewCommand( sql, parameters ) )
				return command.ExecuteNonQuery();
		}

		/// <summary>A reader over the results; the caller disposes it before the next command.</summary>
		public IDataReader ExecuteReader( string sql )
		{
			using( var command = NewCommand( sql ) )
				return command.ExecuteReader();
		}

		public DataRow[] Query( string sql, params object[] parameters )
		{
			var table = new DataTable();

			using( var command = NewCommand( sql, parameters ) )
			using( var adapter = new SqlDataAdapter( command ) )
				adapter.Fill( table );

			return table.Rows.Cast<DataRow>().ToArray();
		}

		public bool QueryBoolean( string sql, params object[] parameters )
		{
			return QueryScalar( sql, parameters ).MakeBool();
		}

		public DataRow QueryOne( string sql, params object[] parameters )
		{
			return Query( sql, parameters ).FirstOrDefault();
		}

		public object QueryScalar( string sql, params object[] parameters )
		{
			using( var command = NewCommand( sql, parameters ) )
				return command.ExecuteScalar();
		}

		public string QueryString( string sql, params object[] parameters )
		{
			return QueryScalar( sql, parameters ).MakeString();
		}

		public IEnumerable<string> QueryStrings( string sql, params object[] parameters )
		{
			return Query( sql, parameters ).Select( row => row[ 0 ].MakeString() ).ToArray();
		}

		SqlCommand NewCommand( string sql, params object[] parameters )
		{
			var command = Connection.CreateCommand();

			command.CommandText = sql;

			for( var i = 0; i < parameters.Length; i++ )
				command.Parameters.AddWithValue( "@" + i, parameters[ i ] ?? DBNull.Value );

			return command;
		}
	}
}
