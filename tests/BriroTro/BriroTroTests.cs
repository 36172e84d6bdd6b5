using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace QuabeNix.Tests.BriroTro
{
    // Runs the built BriroTro.exe under mono, as a user does, on a database made from its shipped schema.sql.
    public class BriroTroTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "brirotro-" + Guid.NewGuid().ToString("N"));

        public BriroTroTests()
        {
            Directory.CreateDirectory(_dir);
            var connection = (DbConnection)Activator.CreateInstance(Type.GetType(
                "Mono.Data.Sqlite.SqliteConnection, Mono.Data.Sqlite, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756", true),
                "Data Source=" + Path.Combine(_dir, "Test.sdf"));
            using (connection)
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")) + @"
insert into Computer values (1, 'PC1', 'Windows 10', 0, 8, '2024-05-01 10:00:00');
insert into Computer values (2, 'PC2', 'Windows 11', 0, 4, '2024-06-01 10:00:00');
insert into Computer values (3, 'SRV1', 'Windows Server 2019', 1, 32, '2024-06-02 10:00:00');
insert into Computer values (4, 'pc3', 'Windows 10', 0, 16, null);
insert into Computer values (5, 'LAB\PC5', 'Windows 10', 0, 2, null);
insert into Software values (1, 'Office & Co');
insert into Software values (2, '7-Zip');
insert into Software values (4, null);
insert into Collection values (1, 'Static', null, 'Pelrilor.QuabeNix.StaticCollection', null, null, 0);
insert into CollectionComputer values (1, 1);
insert into CollectionComputer values (1, 3);
insert into Collection values (2, 'Small', null, 'Pelrilor.QuabeNix.DynamicCollection', 'Name <@ ''pc'' and (RAM > ''6'' or Software @ ''office'')', null, 0);
insert into Collection values (3, 'Other', null, 'Pelrilor.QuabeNix.DynamicCollection', '(Server = ''yes'' or [Operating System] = ''windows 11'') and Collection != ''#1''', null, 0);
insert into Collection values (4, 'Broken', 2, 'Pelrilor.QuabeNix.DynamicCollection', 'Colour = ''red''', null, 0);
insert into Collection values (5, 'Groups', null, 'Pelrilor.QuabeNix.DynamicCollection', '((Name = ''PC1'')) or (Server = ''yes'')', null, 0);
insert into Collection values (6, 'Lab', null, 'Pelrilor.QuabeNix.DynamicCollection', 'Name ~ ''lab\pc*''', null, 0);";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private (int Code, string Out, string Error) Run(params string[] args)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BriroTro.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["AADBPath"] = _dir;
            start.EnvironmentVariables["AADBName"] = "Test.sdf";
            start.EnvironmentVariables["HOME"] = _dir;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_dir, "registry");
            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Main sets Console.OutputEncoding to UTF-8, which makes Mono write a BOM first.
                return (process.ExitCode, output.Trim('\uFEFF', '\r', '\n'), error.Result.Replace("\uFEFF", "").Trim());
            }
        }

        private string Computers(params string[] names)
        {
            return new XElement("Computers", Array.ConvertAll(names, name => new XElement("Computer", name))).ToString();
        }

        [Fact]
        public void GetCollections_ListsEveryCollection()
        {
            var result = Run("getcollections");

            Assert.Equal(0, result.Code);
            Assert.Equal(new XElement("Collections",
                                      new XElement("Collection", new XAttribute("CollectionID", 1), new XAttribute("Name", "Static"), new XAttribute("ParentID", "")),
                                      new XElement("Collection", new XAttribute("CollectionID", 2), new XAttribute("Name", "Small"), new XAttribute("ParentID", "")),
                                      new XElement("Collection", new XAttribute("CollectionID", 3), new XAttribute("Name", "Other"), new XAttribute("ParentID", "")),
                                      new XElement("Collection", new XAttribute("CollectionID", 4), new XAttribute("Name", "Broken"), new XAttribute("ParentID", "2")),
                                      new XElement("Collection", new XAttribute("CollectionID", 5), new XAttribute("Name", "Groups"), new XAttribute("ParentID", "")),
                                      new XElement("Collection", new XAttribute("CollectionID", 6), new XAttribute("Name", "Lab"), new XAttribute("ParentID", ""))).ToString(),
                         result.Out);
        }

        [Fact]
        public void GetCollection_GivesTheCollectionOrNone()
        {
            Assert.Equal("<Collection CollectionID=\"4\" Name=\"Broken\" ParentID=\"2\" />", Run("getcollection", "4").Out);
            Assert.Equal((0, "<None />", ""), Run("getcollection", "9"));
        }

        [Fact]
        public void GetComputers_FollowsStaticMembersAndFilters()
        {
            Assert.Equal(Computers("PC1", "SRV1"), Run("getcomputers", "1").Out);
            // "<@" starts with (case-insensitive), a group with "or", an integer comparison and a "like" on a detail table.
            Assert.Equal(Computers("PC1", "pc3"), Run("getcomputers", "2").Out);
            // A boolean, a bracketed field name compared without case, and "not member of" collection #1.
            Assert.Equal(Computers("PC2"), Run("getcomputers", "3").Out);
        }

        [Fact]
        public void GetComputers_NestedGroupAndGroupsInSequenceOrBackslashInMatch()
        {
            Assert.Equal((0, Computers("PC1", "SRV1"), ""), Run("getcomputers", "5"));
            // "~" matches a wildcard pattern: the backslash is a plain character.
            Assert.Equal((0, Computers("LAB\\PC5"), ""), Run("getcomputers", "6"));
        }

        [Fact]
        public void GetComputers_MissingCollectionOrUnknownField()
        {
            Assert.Equal((0, "<Computers />", ""), Run("getcomputers", "9"));
            Assert.Equal((255, "", "Unknown field 'colour' at 0"), Run("getcomputers", "4"));
        }

        [Fact]
        public void GetTable_WritesTheRowsUrlEncodedToATempFile()
        {
            var result = Run("gettable", "Software");

            var fileName = XElement.Parse(result.Out).Attribute("FileName").Value;
            try
            {
                Assert.Equal("ComputerID&Name\r\n1&Office%20%26%20Co\r\n2&7-Zip\r\n4&%00\r\n", File.ReadAllText(fileName));
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        [Fact]
        public void NoArgument_GivesTheErrorWithExitCodeMinusOne()
        {
            Assert.Equal((255, "", "No argument provided"), Run());
        }
    }
}
