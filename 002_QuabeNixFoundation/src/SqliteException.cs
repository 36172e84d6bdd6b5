using System;
using System.Text.RegularExpressions;

namespace QuabeNix.Foundation
{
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
