/*
 * Keeps a SQL Server connection string in a SqlConnectionStringBuilder and exposes some of its
 * keywords as typed properties, with ToString giving the assembled string. New instances default
 * to integrated security, which the credential constructor switches off; Parse and the copy
 * constructor keep what the source string says.
 */
using System.Data.SqlClient;

namespace QuabeNix.Foundation
{
	public class SqlServerConnectionString
	{
		public SqlServerConnectionString()
		{
			_data = new SqlConnectionStringBuilder();

			// Windows authentication is the default, so a string built without credentials still
			// states how to authenticate.
			IntegratedSecurity = true;
		}

		public SqlServerConnectionString( string dataSource, string initialCatalog )
			: this()
		{
			DataSource = dataSource;
			InitialCatalog = initialCatalog;
		}

		public SqlServerConnectionString( string dataSource, string initialCatalog, string userId, string password )
			: this( dataSource, initialCatalog )
		{
			DataSource = dataSource;
			InitialCatalog = initialCatalog;
			UserId = userId;
			Password = password;
			// Must come after the chained constructors, which have set integrated security to
			// true.
			IntegratedSecurity = false;
		}

		/// <summary>
		/// Copy an existing builder
		/// </summary>
		public SqlServerConnectionString( SqlServerConnectionString connectionString )
		{
			// Going through the text gives the copy its own builder, so later setters on either
			// instance leave the other unchanged.
			_data = new SqlConnectionStringBuilder( connectionString.ToString() );
		}

		/// <summary>
		/// Skips the default constructor, so integrated security stays as the parsed string set it.
		/// </summary>
		private SqlServerConnectionString( SqlConnectionStringBuilder data )
		{
			_data = data;
		}

		public string ApplicationName
		{
			get { return _data.ApplicationName; }
			set { _data.ApplicationName = value; }
		}

		public int ConnectTimeout
		{
			get { return _data.ConnectTimeout; }
			set { _data.ConnectTimeout = value; }
		}

		public string DataSource
		{
			get { return _data.DataSource; }
			set { _data.DataSource = value; }
		}

		public string InitialCatalog
		{
			get { return _data.InitialCatalog; }
			set { _data.InitialCatalog = value; }
		}

		public bool IntegratedSecurity
		{
			get { return _data.IntegratedSecurity; }
			set { _data.IntegratedSecurity = value; }
		}

		public int MaxPoolSize
		{
			get { return _data.MaxPoolSize; }
			set { _data.MaxPoolSize = value; }
		}

		public string Password
		{
			get { return _data.Password; }
			set { _data.Password = value; }
		}

		public bool Pooling
		{
			get { return _data.Pooling; }
			set { _data.Pooling = value; }
		}

		public string UserId
		{
			get { return _data.UserID; }
			set { _data.UserID = value; }
		}

		public static SqlServerConnectionString Parse( string connectionString )
		{
			return new SqlServerConnectionString( new SqlConnectionStringBuilder( connectionString ) );
		}

		public override string ToString()
		{
			return _data.ToString();
		}

		readonly SqlConnectionStringBuilder _data;
	}
}
