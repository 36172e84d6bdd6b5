using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Linq;
using QuabeNix.Foundation;
using QuabeNix.Foundation.Diagnostics;
using Xunit;

namespace QuabeNix.Tests.Foundation
{
	/// <summary>Rules, branches and error paths that the Foundation jobs rest on.</summary>
	public class FoundationRuleTests
	{
		public FoundationRuleTests()
		{
			Assert.NotNull( TestEnvironment.Root );
		}

		[Fact]
		public void Conversions_GiveEmptyValuesInsteadOfFailing()
		{
			Assert.Equal( "", Types.MakeString( null ) );
			Assert.Equal( "", DBNull.Value.MakeString() );
			Assert.Equal( "\0", DBNull.Value.MakeString( "\0" ) );
			Assert.Equal( 0, "abc".MakeInt() );
			Assert.Equal( 7, "abc".MakeInt( 7 ) );
			Assert.Null( "".MakeInt0() );
			Assert.Equal( 2, AALicenseType.Full.MakeInt() );
			Assert.True( 1.MakeBool() );
			Assert.True( "True".MakeBool() );
			Assert.False( ( (bool?)null ).MakeBool() );
			Assert.True( "".MakeBool( true ) );
			Assert.Equal( DateTime.MinValue, ( (DateTime?)null ).MakeDateTime() );
			var guid = Guid.NewGuid();
			Assert.Equal( guid, guid.ToByteArray().MakeGuid() );
			Assert.Equal( guid, guid.ToString().MakeGuid() );
			Assert.Null( "1.x".MakeVersion() );
			Assert.Equal( new Version( 1, 0, 0, 17008 ), "1.0.0.17008".MakeVersion() );
			Assert.Null( "not xml".ToXElement() );
			Assert.Equal( "", new XElement( "License" ).GetElementValue( "Code" ) );
			Assert.Null( new Dictionary<string, string>().GetValue( "missing" ) );
			Assert.Null( "not base64!".Base64Decode() );
			Assert.Equal( AALicenseType.Full, "full".ToEnum( AALicenseType.Invalid ) );
			Assert.Equal( AALicenseType.Trial, 1.ToEnum( AALicenseType.Invalid ) );
			Assert.Equal( AALicenseType.Invalid, 99.ToEnum( AALicenseType.Invalid ) );
			Assert.Equal( "2 days", "1 day".Plural( "{0} days", 2 ) );
			Assert.Equal( "\"a\",\"say \"\"hi\"\"\"", Formatting.ToCsvLine( "a", "say \"hi\"" ) );
		}

		[Fact]
		public void CommandLineArguments_DecodeWhatUrlEncodeWrites()
		{
			var value = "C:\\Program Files\\a=b & c%.msi";
			var encoded = value.UrlEncode();
			Assert.DoesNotContain( " ", encoded );

			var args = new CommandLineArguments( new[] { "install", "file=" + encoded, "Mode=quiet=yes" }, true );
			Assert.Equal( value, args[ "file" ] );
			Assert.Equal( "quiet=yes", args[ "mode" ] );
			Assert.Equal( "", args[ "missing" ] );
			Assert.Equal( "install", args.GetEither( 0, "command" ) );
			Assert.Equal( "quiet=yes", args.GetEither( 1, "Mode" ) );
			Assert.Equal( "a%20b", new CommandLineArguments( new[] { "x=a%20b" } )[ "x" ] );
		}

		[Fact]
		public void PathsAndAccountNames_SplitWindowsForms()
		{
			Assert.Equal( "setup.EXE", @"C:\Program Files\App\setup.EXE".TryGetFileName() );
			Assert.Equal( @"C:\Program Files\App", @"C:\Program Files\App\setup.EXE".TryGetDirectoryName() );
			Assert.Equal( @"C:\", @"C:\setup.exe".TryGetDirectoryName() );
			Assert.Equal( ".EXE", @"C:\App.d\setup.EXE".TryGetExtension() );
			Assert.Equal( "", @"C:\App.d\setup".TryGetExtension() );
			Assert.True( FileSystem.HasExtension( "report.CSV", "csv" ) );
			Assert.Equal( "a_b_c_.txt", FileSystem.MakeSafeFileName( "a/b:c?.txt" ) );

			Assert.Equal( "CORP", Parsing.ParseDomain( @"CORP\admin" ) );
			Assert.Equal( "admin", Parsing.ParseUserName( @"CORP\admin" ) );
			Assert.Equal( "corp.example", Parsing.ParseDomain( "admin@corp.example" ) );
			Assert.Equal( "admin", Parsing.ParseUserName( "admin@corp.example" ) );
			Assert.Equal( ".", Parsing.ParseDomain( "admin" ) );
		}

		[Fact]
		public void Encryption_RoundTripsAndRejectsWrongKeys()
		{
			var data = "secret".Utf8Encode();
			var encrypted = Encryption.Encrypt( data, "key one" );
			Assert.Equal( "secret", Encryption.Decrypt( encrypted, "key one" ).Utf8Decode() );
			Assert.Throws<CryptographicException>( () => Encryption.Decrypt( new byte[ 5 ], "key one" ) );
			Assert.Equal( "secret", Encryption.UnprotectForUser( Encryption.ProtectForUser( data ).Base64Encode() ) );
			Assert.Equal( "", ( (System.Security.SecureString)null ).ToUnsecureString() );
		}

		[Fact]
		public void RsaSignatures_VerifyOnlyTheSignedText()
		{
			string privateXml, publicXml;
			using( var rsa = new RSACryptoServiceProvider( 1024 ) )
			{
				privateXml = rsa.ToXmlString( true );
				publicXml = rsa.ToXmlString( false );
			}

			var signature = RsaEncryption.GetSignature( "2.quanevik.1.a@b.c.9000", new RsaPrivateKey( XElement.Parse( privateXml ) ) );
			var key = new RsaPublicKey( XElement.Parse( publicXml ) );

			Assert.True( RsaEncryption.VerifySignature( "2.quanevik.1.a@b.c.9000", signature, key ) );
			Assert.False( RsaEncryption.VerifySignature( "2.quanevik.1.a@b.c.9001", signature, key ) );
			Assert.False( RsaEncryption.VerifySignature( "2.quanevik.1.a@b.c.9000", "AAEC", key ) );
			Assert.False( RsaEncryption.VerifySignature( "2.quanevik.1.a@b.c.9000", null, key ) );
		}

		[Fact]
		public void SqliteDatabase_ReportsTriggerForeignKeysByName()
		{
			using( var db = new SqliteDatabase( Path.Combine( TestEnvironment.NewFolder(), "fk.db" ) ) )
			{
				db.CreateTable( "Parent", "ParentId+" );
				db.CreateTable( "Child", "Id+", "ParentId#-" );
#pragma warning disable 612
				db.CreateForeignKeyConstraint( "FK_Child_Parent", "Child", "Parent", false, "ParentId" );
#pragma warning restore 612
				var parent = db.Insert( "Parent", "ParentId", 5 );
				db.Insert( "Child", "ParentId", parent );

				var missing = Assert.Throws<SqliteForeignKeyException>( () => db.Insert( "Child", "ParentId", 6 ) );
				Assert.Equal( "FK_Child_Parent", missing.KeyName );
				Assert.Throws<SqliteForeignKeyException>( () => db.Execute( "delete from Parent" ) );
			}
		}

		[Fact]
		public void SqliteDatabase_KeysNamedColumnsAndStoresBlobs()
		{
			using( var db = new SqliteDatabase( Path.Combine( TestEnvironment.NewFolder(), "blob.db" ) ) )
			{
				db.CreateTable( "File", "Name=text", "Data$-" );
				db.Insert( "File", "Name, Data", "a", new byte[] { 1, 2, 3 } );

				Assert.Equal( "blob 010203", db.QueryString( "select typeof(Data) || ' ' || hex(Data) from File where Name = @0", "a" ) );
				Assert.ThrowsAny<SqliteException>( () => db.Insert( "File", "Name", "a" ) );
			}
		}

		[Fact]
		public void SqliteDatabase_OtherThreadsWaitForATransaction()
		{
			using( var db = new SqliteDatabase( Path.Combine( TestEnvironment.NewFolder(), "threads.db" ) ) )
			{
				db.CreateTable( "Item", "Id+", "Name$" );
				db.BeginTransaction();
				db.Insert( "Item", "Name", "dropped" );
				var other = Task.Run( () => db.Insert( "Item", "Name", "kept" ) );

				Assert.False( other.Wait( 500 ) );
				db.RollbackTransaction();
				other.Wait();
				Assert.Equal( new[] { "kept" }, db.QueryStrings( "select Name from Item" ) );
			}
		}

		class Notifier : INotifyPropertyChanged
		{
			public event PropertyChangedEventHandler PropertyChanged;

			public void Raise()
			{
				PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "Value" ) );
			}
		}

		[Fact]
		public void ObservableCollectionExtensions_ReleaseItemsOnReset()
		{
			var item = new Notifier();
			var items = new ObservableCollection<Notifier> { item };
			var all = new ObservableAggregateCollection<Notifier>();
			all.AddSource( items );
			var changes = 0;
			var removed = new List<Notifier>();
			items.BindPropertyChanged( ( s, e ) => changes++ );
			all.BindPropertyChanged( ( s, e ) => changes++ );
			items.DoOnRemove<Notifier>( removed.Add );

			items.Clear();
			item.Raise();

			Assert.Equal( 0, changes );
			Assert.Equal( new[] { item }, removed );
		}

		[Fact]
		public void RegistrySettings_ReadsNoChildNamesOfAMissingKey()
		{
			Assert.Empty( new RegistrySettings( true, "Software", "QuabeNixTests", Guid.NewGuid().ToString( "N" ) ).ReadChildNames() );
		}

		[Fact]
		public void Win32Errors_AreFoundInWrappedExceptions()
		{
			var notFound = new COMException( "There is no such object on the server.", unchecked( (int)0x80072030 ) );
			Assert.True( Win32.IsWin32ErrorMessage( notFound, 8240L ) );
			Assert.True( Win32.IsWin32ErrorMessage( new InvalidOperationException( "lookup", new System.ComponentModel.Win32Exception( 8240 ) ), 8240L ) );
			Assert.False( Win32.IsWin32ErrorMessage( new COMException( "other", unchecked( (int)0x80070005 ) ), 8240L ) );
			Assert.NotEmpty( Win32.GetWin32ErrorMessage( Win32ErrorCodes.ERROR_ACCESS_DENIED ) );
		}

		[Fact]
		public void Executable_CapturesExitCodeAndOutput()
		{
			var executable = new Executable( "/bin/sh", "-c \"echo out; echo err >&2; exit 3\"" );
			executable.Run();

			Assert.Equal( 3, executable.ExitCode );
			Assert.Contains( "out", executable.OutputData );
			Assert.Contains( "err", executable.OutputData );
		}
	}
}
