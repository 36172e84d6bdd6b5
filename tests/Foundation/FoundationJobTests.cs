using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using QuabeNix.Foundation;
using Xunit;

namespace QuabeNix.Tests.Foundation
{
	/// <summary>One test per job of the Foundation library, through its own code.</summary>
	public class FoundationJobTests
	{
		public FoundationJobTests()
		{
			Assert.NotNull( TestEnvironment.Root );
		}

		[Fact]
		public void SqliteDatabase_CreatesInsertsQueriesAndKeepsTransactions()
		{
			using( var db = new SqliteDatabase( Path.Combine( TestEnvironment.NewFolder(), "test.db" ) ) )
			{
				db.CreateTable( "Item", "Id+", "Name$", "Count#", "Seen?-" );
				db.CreateUniqueIndex( "Item", "Name" );

				var id = db.Insert( "Item", "Name, Count, Seen", "first", 3, true );
				Assert.Equal( 1L, id.MakeLong() );

				db.BeginTransaction();
				db.Insert( "Item", "Name, Count", "dropped", 1 );
				db.RollbackTransaction();

				db.BeginTransaction();
				db.Insert( "Item", "Name, Count", "kept", 2 );
				db.CommitTransaction();

				Assert.Equal( new[] { "first", "kept" }, db.QueryStrings( "select Name from Item order by Id" ) );
				var row = db.QueryOne( "select * from Item where Name = @0", "first" );
				Assert.Equal( 3, row[ "Count" ].MakeInt() );
				Assert.True( db.QueryBoolean( "select Seen from Item where Id = @0", id ) );
				Assert.Equal( 2, db.QueryInts( "select Count from Item where Name in (@0)", new System.Collections.Generic.List<string> { "kept", "first" } ).Count( c => c > 0 ) );

				var ex = Assert.ThrowsAny<SqliteException>( () => db.Insert( "Item", "Name", "first" ) );
				Assert.Contains( "insert into Item", ex.Sql );
			}
		}

		[Fact]
		public async Task MailClient_SendsTextAndHtmlToSmtpServer()
		{
			var listener = new TcpListener( IPAddress.Loopback, 0 );
			listener.Start();
			var received = Task.Run( () => ReceiveOneMail( listener ) );

			MailClient.Current.Host = "127.0.0.1:" + ( (IPEndPoint)listener.LocalEndpoint ).Port;
			MailClient.Current.Send( new MailAddress( "from@example.com" ), new MailAddress( "to@example.com" ), "Report\r\nready",
				"<html><body><p>Deployment <b>done</b></p></body></html>", null );

			var data = await received;
			listener.Stop();
			Assert.Contains( "RCPT TO:<to@example.com>", data );
			Assert.Contains( "Subject: Report ready", data );
			Assert.Contains( "text/plain", data );
			Assert.Contains( "text/html", data );
			Assert.Contains( "Deployment done", data );
		}

		/// <summary>A minimal SMTP server: accepts one message and returns the whole dialogue the client sent.</summary>
		static string ReceiveOneMail( TcpListener listener )
		{
			using( var socket = listener.AcceptTcpClient() )
			using( var stream = socket.GetStream() )
			using( var reader = new StreamReader( stream, Encoding.ASCII ) )
			using( var writer = new StreamWriter( stream, Encoding.ASCII ) { NewLine = "\r\n", AutoFlush = true } )
			{
				var log = new StringBuilder();
				writer.WriteLine( "220 localhost ready" );

				for( string line; ( line = reader.ReadLine() ) != null; )
				{
					log.AppendLine( line );
					var command = line.ToUpperInvariant();

					if( command.StartsWith( "EHLO" ) || command.StartsWith( "HELO" ) )
						writer.WriteLine( "250 localhost" );
					else if( command.StartsWith( "DATA" ) )
					{
						writer.WriteLine( "354 end with ." );
						while( ( line = reader.ReadLine() ) != null && line != "." )
							log.AppendLine( line );
						writer.WriteLine( "250 queued" );
					}
					else if( command.StartsWith( "QUIT" ) )
					{
						writer.WriteLine( "221 bye" );
						break;
					}
					else
						writer.WriteLine( "250 ok" );
				}

				// The text part is quoted-printable: join soft line breaks so the words can be found.
				return log.ToString().Replace( "=\r\n", "" );
			}
		}

		[Fact]
		public void Log_WritesToTheLocalEventLog()
		{
			var source = "QuabeNixTest" + Guid.NewGuid().ToString( "N" ).Substring( 0, 8 );
			var log = new Log( source );

			log.Error( new InvalidOperationException( "outer", new ArgumentException( "inner cause" ) ), "Step {0} failed", 7 );
			log.Debug( "not written while debug logging is off" );

			var entries = new EventLog( "Application" ).Entries.Cast<EventLogEntry>().Where( e => e.Source == source ).ToList();
			var entry = Assert.Single( entries );
			Assert.Equal( EventLogEntryType.Error, entry.EntryType );
			Assert.Contains( "Step 7 failed", entry.Message );
			Assert.Contains( "inner cause", entry.Message );
		}

		class OtherKeySettings : RegistrySettings
		{
			public OtherKeySettings( params string[] path ) : base( true, path ) { }

			protected override string GetSecureKey()
			{
				return Guid.Empty.ToString();
			}
		}

		[Fact]
		public void RegistrySettings_RoundTripsSecureValues()
		{
			var path = new[] { "Software", "QuabeNixTests", Guid.NewGuid().ToString( "N" ) };
			new RegistrySettings( true, path ).WriteSecureString( "Password", "p@ss wörd".ToSecureString() );
			new RegistrySettings( true, path ).WriteString( "Name", "admin" );

			var settings = new RegistrySettings( true, path );
			Assert.Equal( "p@ss wörd", settings.ReadSecureString( "Password" ).ToUnsecureString() );
			Assert.Equal( "admin", settings.ReadString( "Name", "" ) );
			Assert.Equal( "", settings.ReadSecureString( "Missing" ).ToUnsecureString() );
			// Read with another cipher key the value does not decrypt and reads as empty.
			Assert.Equal( "", new OtherKeySettings( path ).ReadSecureString( "Password" ).ToUnsecureString() );
		}

		[Fact]
		public void Error_RoundTripsThroughXml()
		{
			Exception thrown;
			try
			{
				throw new InvalidOperationException( "Copy failed\n\nsecond line", new IOException( "disk full" ) ) { Data = { { "File", "a.msi" } } };
			}
			catch( Exception ex )
			{
				thrown = ex;
			}

			var parsed = Error.Parse( new Error( thrown ).ToXmlString() );

			Assert.Equal( "Copy failed\n\nsecond line", parsed.Message );
			Assert.Equal( "Copy failed", parsed.MessageFirstLine );
			Assert.Equal( typeof( InvalidOperationException ).FullName, parsed.Type );
			Assert.Equal( "a.msi", parsed.Data[ "File" ] );
			Assert.Contains( "Error_RoundTripsThroughXml", parsed.StackTrace );
			Assert.Equal( "disk full", parsed.InnerError.Message );
			Assert.Null( Error.Parse( "not xml" ) );
			Assert.Null( Error.Parse( "<Other/>" ) );
		}

		[Fact]
		public void Exporter_WrapsElementsInTheProductEnvelope()
		{
			var app = AppInfo.Executing;
			var export = Exporter.Export( app, new XElement( "Item", "1" ), new XElement( "Item", "2" ) );
			var reread = XElement.Parse( export.ToString() );

			Assert.True( Exporter.IsExport( reread ) );
			Assert.True( Exporter.IsExport( reread, app.ProductCode ) );
			Assert.False( Exporter.IsExport( reread, "OtherProduct" ) );
			Assert.False( Exporter.IsExport( new XElement( "Other" ) ) );
			Assert.Equal( app.Version, Exporter.GetVersion( reread ) );
			Assert.Equal( 2, reread.Elements( "Item" ).Count() );
		}

		[Fact]
		public void XElementValidator_AndTransformWith()
		{
			var validator = new XElementValidator( XElement.Parse( @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>
				<xs:element name='Target'><xs:complexType><xs:attribute name='Name' type='xs:string' use='required'/></xs:complexType></xs:element>
				</xs:schema>" ) );

			Assert.Null( validator.TryValidate( new XElement( "Target", new XAttribute( "Name", "pc1" ) ) ) );
			Assert.NotNull( validator.TryValidate( new XElement( "Target" ) ) );
			Assert.ThrowsAny<Exception>( () => validator.Validate( new XElement( "Other" ) ) );

			const string xsl = @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
				<xsl:output method='text'/>
				<xsl:template match='/Targets'><xsl:for-each select='Target'><xsl:value-of select='@Name'/>;</xsl:for-each></xsl:template>
				</xsl:stylesheet>";
			var targets = new XElement( "Targets", new XElement( "Target", new XAttribute( "Name", "pc1" ) ), new XElement( "Target", new XAttribute( "Name", "pc2" ) ) );
			Assert.Equal( "pc1;pc2;", targets.TransformWith( xsl ).TrimStart( '\uFEFF' ) );
		}

		[Theory]
		[InlineData( "<License><Name>n</Name><Code>QuaneVik</Code><E-Mail>a@b.c</E-Mail><Expires>9000</Expires><ID>6f1c3bd0-3f1e-4f57-9d0b-111111111111</ID><Type>2</Type><Signature>AAECAwQ=</Signature></License>" )]
		[InlineData( "<License><Name>n</Name><Code>OtherProduct</Code><E-Mail>a@b.c</E-Mail><Expires>9000</Expires><ID>6f1c3bd0-3f1e-4f57-9d0b-111111111111</ID><Type>2</Type><Signature>not base64!</Signature></License>" )]
		[InlineData( "<License><Code>QuaneVik</Code><Expires>9000</Expires><Type>2</Type></License>" )]
		[InlineData( "--- START LICENSE --- <License><Type>2 --- END LICENSE ---" )]
		public void AALicense_RefusesKeysItCannotVerify( string key )
		{
			var license = AALicense.Parse( key, "QuaneVik" );

			Assert.True( license.IsEntered );
			Assert.False( license.IsValid );
			Assert.True( license.IsExpired );
			Assert.False( license.IsFullUnexpired );
		}

		[Fact]
		public void NotifyCollection_AndObservableAggregateCollection()
		{
			var notify = new NotifyCollection<string> { "a", "b" };
			var actions = new System.Collections.Generic.List<NotifyCollectionChangedAction>(); // Clear removes item by item: no Reset
			notify.CollectionChanged += ( s, e ) => actions.Add( e.Action );
			notify.Add( "c" );
			notify.Move( 2, 0 );
			notify.Clear();
			Assert.Equal( "Add Move Remove Remove Remove", string.Join( " ", actions ) );

			var first = new ObservableCollection<int> { 1, 2 };
			var second = new NotifyCollection<int> { 10 };
			var all = new ObservableAggregateCollection<int>();
			all.AddSource( first );
			all.AddSource( second );
			first.Add( 3 );
			second[ 0 ] = 11;
			first.Remove( 1 );
			Assert.Equal( new[] { 2, 11, 3 }.OrderBy( i => i ), all.OrderBy( i => i ) );

			first.Clear();
			Assert.Equal( new[] { 11 }, all );
			all.RemoveSource( second );
			Assert.Empty( all );
		}
	}
}
