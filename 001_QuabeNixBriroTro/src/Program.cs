/*
 * Command-line entry point that answers one query per run against the application's local database
 * by printing XML to standard output. Main sets UTF-8 output, hooks assembly resolution so the SQL
 * Server Compact library loads from the install directory recorded in the registry, connects
 * through Database, then dispatches on the first argument. Collection and computer queries build
 * XElement trees from data readers, while the table query writes rows to a temporary file and
 * prints only that file's path. Any exception is logged, its message goes to standard error and
 * the exit code is -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

using QuabeNix.Foundation;

namespace QuabeNix.BriroTro
{
    class Program
    {
        /// <summary>
        /// GetValue yields the "" default when the value is missing under an existing key, so an
        /// empty result means no usable install root.
        /// </summary>
        static string InstallRoot
        {
            get { return Types.MakeString(Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Pelrilor\\QuabeNix", "InstallRoot", "")); }
        }

        /// <summary>
        /// Both checks are needed: a non-empty root alone does not show the executable is present.
        /// </summary>
        public static bool IsQuabeNixInstalled
        {
            get { return InstallRoot != "" && System.IO.File.Exists(System.IO.Path.Combine(InstallRoot, "QuabeNix.exe")); }
        }

        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Returning null for every other name leaves those requests to normal resolution.
            if (!args.Name.StartsWith("System.Data.SqlServerCe"))
                return null;
            return Assembly.LoadFrom(System.IO.Path.Combine(InstallRoot, "System.Data.SqlServerCe.dll"));
        }

        /// <summary>
        /// Each row of the collection table becomes one Collection element, in reader order.
        /// </summary>
        static XElement[] GetAllCollectionXml()
        {
            var list = new List<XElement>();
            using (var cmd = Database.Current.CreateCommand())
            {
                cmd.CommandText = "select CollectionID, Name, ParentID from collection";
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        list.Add(new XElement("Collection",
                                              new XAttribute("CollectionID", r.GetInt32(0)),
                                              new XAttribute("Name", r.GetValue(1)),
                                              new XAttribute("ParentID", r.GetValue(2))));
                    }
                }
            }
            return list.ToArray();
        }

        static object[] GetAllComputersXml(int collectionId)
        {
            var collection = Collection.Open(collectionId);
            // An unknown collection id yields no elements, so the caller prints an empty Computers
            // root.
            if (null == collection)
                return new object[0];

            var list = new List<string>();
            using (var cmd = Database.Current.CreateCommand())
            {
                // The collection supplies the WHERE condition; the parentheses keep its operators
                // grouped as one clause.
                cmd.CommandText = "select Name from Computer where ({0})".FormatWith(collection.GetFilterSql());
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        list.Add(r.GetValue(0).MakeString());
                    }
                }
            }

            // Returned as object[] so the array can be passed straight in as XElement content.
            return (from item in list
                    select new XElement("Computer", item)).ToArray();
        }

        static void GetCollection(int collectionId)
        {
            Console.WriteLine(GetCollectionXml(collectionId).ToString());
        }

        static XElement GetCollectionXml(int collectionId)
        {
            using (var cmd = Database.Current.CreateCommand())
            {
                cmd.CommandText = "select CollectionID, Name, ParentID from collection where collectionId = " + collectionId;
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        // Only the first matching row is used; returning inside the loop ends the
                        // reader and command through their using blocks.
                        return new XElement("Collection",
                                            new XAttribute("CollectionID", r.GetInt32(0)),
                                            new XAttribute("Name", r.GetValue(1)),
                                            new XAttribute("ParentID", r.GetValue(2)));
                    }
                }
            }
            // Reached when the id matches no row, so callers always get an element to print.
            return new XElement("None");
        }

        static void GetCollections()
        {
            var root = new XElement("Collections", GetAllCollectionXml());
            Console.WriteLine(root.ToString());
        }

        static void GetComputers(int collectionId)
        {
            var root = new XElement("Computers", GetAllComputersXml(collectionId));
            Console.WriteLine(root.ToString());
        }

        static void GetTable(string tableName)
        {
            var tempFile = System.IO.Path.GetTempFileName();
            using (var cmd = Database.Current.CreateCommand())
            {
                // Doubling each closing bracket keeps the name a single bracketed identifier, e.g.
                // a]b becomes [a]]b]; a null name becomes [].
                cmd.CommandText = "select * from [" + (tableName ?? "").Replace("]", "]]") + "]";
                using (var r = cmd.ExecuteReader())
                {
                    var items = new List<string>();
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        items.Add(r.GetName(i));
                    }
                    // The first line is the header: URL-encoded column names joined with &, e.g.
                    // columns ID and Name give ID&Name, matching the row lines below.
                    System.IO.File.AppendAllText(tempFile, "{0}\r\n".FormatWith(items.Select(item => item.UrlEncode()).JoinWith("&")));
                    while (r.Read())
                    {
                        items.Clear();
                        for (int i = 0; i < r.FieldCount; i++)
                        {
                            items.Add(r.GetValue(i).MakeString("\0"));
                        }
                        System.IO.File.AppendAllText(tempFile, "{0}\r\n".FormatWith(items.Select(item => item.UrlEncode()).JoinWith("&")));
                    }
                }
            }

            // The printed path is a fresh copy of the finished file, not the file the rows were
            // written to.
            var newTempFile = System.IO.Path.GetTempFileName();
            System.IO.File.Copy(tempFile, newTempFile, true);
            var root = new XElement("Table", new XAttribute("FileName", newTempFile));
            Console.WriteLine(root.ToString());
        }

        static int Main(string[] args)
        {
            try
            {
                if (args.Length == 0)
                    throw new InvalidOperationException("No argument provided");

                // Set before any output so names outside ASCII survive in the printed XML.
                Console.OutputEncoding = Encoding.UTF8;

                // Attached before Database.Connect so any load of the compact database library it
                // triggers can be redirected to the install root.
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                Database.Connect();

                // An unrecognised command prints nothing and still returns 0; commands that take
                // an id or table name read args[1], and its absence throws into the catch below.
                switch (args[0])
                {
                    case "getcollections":
                        GetCollections();
                        break;
                    case "getcomputers":
                        GetComputers(args[1].MakeInt());
                        break;
                    case "getcollection":
                        GetCollection(args[1].MakeInt());
                        break;
                    case "gettable":
                        GetTable(args[1]);
                        break;
                }

                return 0;
            }
            catch (Exception ex)
            {
                Log.Current.Error(ex);
                Console.Error.WriteLine(ex.Message);
                return -1;
            }
        }
    }
}
