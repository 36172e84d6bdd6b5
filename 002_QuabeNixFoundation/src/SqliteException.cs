/*
 * Turns an exception from SQLite into a SqliteException that carries the failing SQL and keeps the
 * original as the inner exception. NewException picks the subtype by matching the message text
 * against a foreign key pattern, then a unique-column pattern, and otherwise uses the base type.
 */
using System;
using System.Text.RegularExpressions;

namespace QuabeNix.Foundation
{
	/// <summary>A failed SQLite statement: the library's exception as the inner one, with the SQL that failed.</summary>
	[Serializable]
	public class SqliteException : Exception
	{
		public SqliteException( Exception ex, string sql )
			: base( ex.Message, ex )
		{
			Sql = sql;
		}

		public string Sql { get; private set; }

		/// <summary>The most specific exception for <paramref name="ex"/>: foreign key, unique, or plain.</summary>
		public static SqliteException NewException( Exception ex, string sql )
		{
			var existing = ex as SqliteException;
			// An existing SqliteException is returned unchanged, so wrapping it again does not
			// nest it.
			if( existing != null )
				return existing;

			// Foreign key is tested first, so a message matching both patterns becomes a
			// SqliteForeignKeyException.
			if( SqliteForeignKeyException.IsError( ex ) )
				return new SqliteForeignKeyException( ex, sql );

			if( SqliteUniqeException.IsError( ex ) )
				return new SqliteUniqeException( ex, sql );

			return new SqliteException( ex, sql );
		}
	}

	[Serializable]
	public class SqliteForeignKeyException : SqliteException
	{
		public SqliteForeignKeyException( Exception ex, string sql )
			: base( ex, sql )
		{
			KeyName = GetKeyName( ex.Message );
		}

		public string KeyName { get; private set; }

		static string GetKeyName( string message )
		{
			// For the message "Foreign key fk_order failed" the group captures "fk_order"; a
			// message that does not match gives null.
			var match = Regex.Match( message, @"Foreign key (.+) failed" );

			if( match.Success )
				return match.Groups[ 1 ].Value;

			return null;
		}

		internal static bool IsError( Exception ex )
		{
			return GetKeyName( ex.Message ).IsNotEmpty();
		}
	}

	[Serializable]
	public class SqliteUniqeException : SqliteException
	{
		public SqliteUniqeException( Exception ex, string sql )
			: base( ex, sql )
		{
			ColumnName = GetColumnName( ex.Message );
		}

		public string ColumnName { get; private set; }

		private static string GetColumnName( string message )
		{
			// For "column email is not unique" the group captures "email"; with no match the
			// column name is null.
			var match = Regex.Match( message, @"column (.+) is not unique" );

			if( match.Success )
				return match.Groups[ 1 ].Value;

			return null;
		}

		internal static bool IsError( Exception ex )
		{
			return GetColumnName( ex.Message ).IsNotEmpty();
		}
	}
}
