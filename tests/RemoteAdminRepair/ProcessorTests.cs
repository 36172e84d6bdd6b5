using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using QuabeNix.RemoteAdminRepair.Engine;
using QuabeNix.RemoteAdminRepair.Engine.RemoteTests;
using QuabeNix.RemoteAdminRepair.Engine.Tests;
using Xunit;
using LocalAdminShare = QuabeNix.RemoteAdminRepair.Engine.Tests.TestAdminShare;
using RemoteAdminShare = QuabeNix.RemoteAdminRepair.Engine.RemoteTests.TestAdminShare;

namespace QuabeNix.Tests.RemoteAdminRepair
{
	// Changes the working folder, so it runs alone.
	[CollectionDefinition( "RemoteAdminRepair", DisableParallelization = true )]
	public class RemoteAdminRepairCollection
	{
	}

	[Collection( "RemoteAdminRepair" )]
	public class ProcessorTests
	{
		[Fact]
		public void RemoteTestsRunInOrderAndEachRecordsItsError()
		{
			Assert.Equal( new[] { typeof( TestFirewall ), typeof( TestServices ), typeof( TestSimpleFileSharing ), typeof( LocalAdminShare ) },
				new TestProcessor( null, "user", null ).GetTests().Select( test => test.GetType() ) );

			var processor = new TestProcessor( "target-host", @"DOMAIN\user", null );
			Assert.Equal( new[] { typeof( TestConnectToIPC ), typeof( RemoteAdminShare ), typeof( TestCreateService ), typeof( TestReadPrivileges ) },
				processor.GetTests().Select( test => test.GetType() ) );

			// Here \\target-host\ADMIN$ is read as a relative folder name; run where no folder can be made, as with an unreachable share.
			var folder = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory( "/proc" );
			try
			{
				processor.Run(); // TestConnectToIPC.Cleanup fails too (no mpr.dll); Run logs it and goes on
			}
			finally
			{
				Directory.SetCurrentDirectory( folder );
			}

			Assert.All( processor.GetTests(), test => Assert.True( test.Finished ) );
			Assert.IsType<DllNotFoundException>( processor.GetTests()[ 0 ].Error );
			Assert.IsType<DirectoryNotFoundException>( processor.GetTests()[ 1 ].Error );
			Assert.All( processor.GetTests().Skip( 2 ), test => Assert.IsAssignableFrom<DllNotFoundException>( test.Error ) );
			Assert.Empty( processor.GetRepairs() );
		}

		[Fact]
		public void RunRunsItemsInOrderThenCleansUpEveryItem()
		{
			var log = new List<String>();
			var processor = new ProbeProcessor( new ProbeItem( "a", log ) { FailCleanup = true }, new ProbeItem( "b", log ) { FailExecute = true } );

			processor.Run();

			Assert.Equal( new[] { "run a", "run b", "cleanup a", "cleanup b" }, log );
			Assert.All( processor.GetItems(), item => Assert.True( item.Finished ) );
			Assert.Null( processor.GetItems().First().Error );
			Assert.IsType<InvalidOperationException>( processor.GetItems().Last().Error );
		}

		[Fact]
		public void AbortFromAnotherThreadStopsBeforeTheNextItem()
		{
			var log = new List<String>();
			var first = new ProbeItem( "a", log ) { Block = new ManualResetEventSlim() };
			var processor = new ProbeProcessor( first, new ProbeItem( "b", log ) );

			var worker = new Thread( processor.Run );
			worker.Start();
			Assert.True( first.Started.Wait( 10000 ) );
			processor.Abort();
			first.Block.Set();
			Assert.True( worker.Join( 10000 ) );

			Assert.Equal( new[] { "run a", "cleanup a", "cleanup b" }, log );
			Assert.False( processor.GetItems().Last().Finished );
		}

		class ProbeProcessor : Processor
		{
			public ProbeProcessor( params ProcessorItem[] items )
			{
				AddItems( items );
			}
		}

		class ProbeItem : ProcessorItem
		{
			readonly String Name;
			readonly List<String> Log;

			public ProbeItem( String name, List<String> log )
			{
				Name = name;
				Log = log;
			}

			public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
			public ManualResetEventSlim Block;
			public bool FailExecute;
			public bool FailCleanup;

			protected override void Execute()
			{
				Log.Add( "run " + Name );
				Started.Set();
				Block?.Wait();
				if ( FailExecute )
					throw new InvalidOperationException( Name );
			}

			protected internal override void Cleanup()
			{
				Log.Add( "cleanup " + Name );
				if ( FailCleanup )
					throw new InvalidOperationException( Name );
			}

			protected internal override String GetHelpTopic()
			{
				return null;
			}

			protected internal override String GetTitle()
			{
				return Name;
			}
		}
	}
}
