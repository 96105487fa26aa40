// SQL Server stand-in (stubs/): what the server does with its own files. The xp_ procedures that
// show its drives and folders, and BACKUP / RESTORE, whose backup file holds one set after the other
// (position, database, name, description and the bytes of the database's files).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal class Procedures
    {
        private readonly Catalog catalog;

        public Procedures(Catalog catalog)
        {
            this.catalog = catalog;
        }

        public StatementResult Run(string name, List<object> args)
        {
            switch (name.ToLowerInvariant())
            {
                // Both registry procedures answer only the DefaultData value, taken from
                // Catalog.DefaultData, and any other value gives an empty table, whereas SQL
                // Server reads the actual registry key.
                case "xp_instance_regread":
                case "xp_regread":
                    {
                        var result = StatementResult.Table("Value", "Data");
                        string value = args.Count > 2 ? Convert.ToString(args[2]) : "";
                        if (value.Equals("DefaultData", StringComparison.OrdinalIgnoreCase))
                            result.Rows.Add(new object[] { value, Catalog.DefaultData });
                        return result;
                    }
                case "xp_fileexist":
                    {
                        string host = catalog.ToHost(Argument(name, args, 0));
                        bool file = host != null && File.Exists(host);
                        bool dir = host != null && Directory.Exists(host);
                        string parent = host == null ? null : Path.GetDirectoryName(host.TrimEnd('/'));
                        var result = StatementResult.Table("File Exists", "File is a Directory", "Parent Directory Exists");
                        result.Rows.Add(new object[] { file ? 1L : 0L, dir ? 1L : 0L, parent != null && Directory.Exists(parent) ? 1L : 0L });
                        return result;
                    }
                case "xp_availablemedia":
                    {
                        var result = StatementResult.Table("name", "low free", "high free", "media type");
                        foreach (string drive in catalog.Drives())
                            result.Rows.Add(new object[] { drive + @":\", 0L, 0L, 2L });
                        return result;
                    }
                case "xp_subdirs":
                    {
                        string path = Argument(name, args, 0);
                        string host = catalog.ToHost(path);
                        if (host == null || !Directory.Exists(host))
                            throw new SqlFailure(new SqlError(22006, 16, "xp_subdirs could not access '" + path + "': FindFirstFile() returned error 3, 'The system cannot find the path specified.'"));
                        var result = StatementResult.Table("subdirectory");
                        foreach (string dir in Sorted(Directory.GetDirectories(host)))
                            result.Rows.Add(new object[] { dir });
                        return result;
                    }
                case "xp_dirtree":
                    {
                        string host = catalog.ToHost(Argument(name, args, 0));
                        long depth = args.Count > 1 && args[1] is long ? (long)args[1] : 0;
                        bool files = args.Count > 2 && args[2] is long && (long)args[2] != 0;
                        var result = StatementResult.Table("subdirectory", "depth", "file");
                        if (host != null && Directory.Exists(host))
                            DirTree(host, 1, depth, files, result);
                        return result;
                    }
                default:
                    throw new SqlFailure(new SqlError(2812, 16, "Could not find stored procedure '" + name + "'."));
            }
        }

        private static string Argument(string procedure, List<object> args, int index)
        {
            if (args.Count <= index || args[index] == null)
                throw new SqlFailure(new SqlError(22027, 16, "Usage: EXECUTE " + procedure + " <path>"));
            return Convert.ToString(args[index], CultureInfo.InvariantCulture);
        }

        private static IEnumerable<string> Sorted(string[] paths)
        {
            return paths.Select(Path.GetFileName).OrderBy(n => n, StringComparer.OrdinalIgnoreCase);
        }

        private static void DirTree(string host, long level, long depth, bool files, StatementResult result)
        {
            foreach (string dir in Sorted(Directory.GetDirectories(host)))
            {
                result.Rows.Add(new object[] { dir, level, 0L });
                if (depth == 0 || level < depth)
                    DirTree(Path.Combine(host, dir), level + 1, depth, files, result);
            }
            if (files)
            {
                foreach (string file in Sorted(Directory.GetFiles(host)))
                    result.Rows.Add(new object[] { file, level, 1L });
            }
        }
    }

    /// <summary>One backup set of a backup file.</summary>
    internal class BackupSet
    {
        /// <summary>
        /// The backup file is this stub's own BinaryWriter layout of sets that each begin with this
        /// marker, not the Microsoft Tape Format that SQL Server writes, so SQL Server cannot
        /// restore from it and ReadAll rejects a real backup file.
        /// </summary>
        private const string Mark = "SQL-STAND-IN-BACKUP-SET";
        public int Position;
        public string DatabaseName, BackupName, BackupDescription, StartDate;
        public List<string[]> Files = new List<string[]>();
        public List<byte[]> Contents = new List<byte[]>();

        public static List<BackupSet> ReadAll(string hostFile)
        {
            var sets = new List<BackupSet>();
            using (var reader = new BinaryReader(File.OpenRead(hostFile)))
            {
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    if (reader.ReadString() != Mark)
                        throw new InvalidDataException();
                    var set = new BackupSet
                    {
                        Position = reader.ReadInt32(), DatabaseName = reader.ReadString(), BackupName = reader.ReadString(),
                        BackupDescription = reader.ReadString(), StartDate = reader.ReadString(),
                    };
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        set.Files.Add(new[] { reader.ReadString(), reader.ReadString(), reader.ReadString() });
                        set.Contents.Add(reader.ReadBytes(reader.ReadInt32()));
                    }
                    sets.Add(set);
                }
            }
            return sets;
        }

        public void Append(string hostFile, bool init)
        {
            using (var writer = new BinaryWriter(new FileStream(hostFile, init ? FileMode.Create : FileMode.Append)))
            {
                writer.Write(Mark);
                writer.Write(Position);
                writer.Write(DatabaseName);
                writer.Write(BackupName);
                writer.Write(BackupDescription);
                writer.Write(StartDate);
                writer.Write(Files.Count);
                for (int i = 0; i < Files.Count; i++)
                {
                    foreach (string field in Files[i])
                        writer.Write(field);
                    writer.Write(Contents[i].Length);
                    writer.Write(Contents[i]);
                }
            }
        }
    }

    internal class BackupRestore
    {
        private const string NameToken = @"(\[(?:[^\]]|\]\])*\]|[^\s\[]+)";
        private const string TextToken = @"N?'((?:[^']|'')*)'";
        private readonly Catalog catalog;

        public BackupRestore(Catalog catalog)
        {
            this.catalog = catalog;
        }

        public StatementResult Run(string s)
        {
            const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            Match m;
            if ((m = Regex.Match(s, @"^backup\s+database\s+" + NameToken + @"\s+to\s+disk\s*=\s*" + TextToken + @"(?:\s+with\s+(.*))?$", options)).Success)
                return Backup(Session.Name(m.Groups[1].Value), Text(m.Groups[2]), Options(m.Groups[3].Value));
            if ((m = Regex.Match(s, @"^restore\s+(headeronly|filelistonly)\s+from\s+disk\s*=\s*" + TextToken + @"(?:\s+with\s+(.*))?$", options)).Success)
                return m.Groups[1].Value.Equals("headeronly", StringComparison.OrdinalIgnoreCase)
                    ? HeaderOnly(Text(m.Groups[2]))
                    : FileListOnly(Text(m.Groups[2]), Options(m.Groups[3].Value));
            if ((m = Regex.Match(s, @"^restore\s+database\s+" + NameToken + @"\s+from\s+disk\s*=\s*" + TextToken + @"(?:\s+with\s+(.*))?$", options)).Success)
                return Restore(Session.Name(m.Groups[1].Value), Text(m.Groups[2]), Options(m.Groups[3].Value));
            throw new SqlFailure(new SqlError(102, 15, "Incorrect syntax near '" + s.Split(' ')[0] + "'."));
        }

        private static string Text(Group g)
        {
            return g.Value.Replace("''", "'");
        }

        /// <summary>WITH options: name = value pairs; MOVE 'a' TO 'b' as "move:a".</summary>
        private static Dictionary<string, string> Options(string with)
        {
            // This stub uses only INIT, NAME, DESCRIPTION, FILE, REPLACE and MOVE, and it parses
            // and then ignores any other WITH option, whereas SQL Server acts on them.
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string option in Session.Split(with, ','))
            {
                Match m = Regex.Match(option.Trim(), @"^move\s+" + TextToken + @"\s+to\s+" + TextToken + "$", RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    options["move:" + Text(m.Groups[1])] = Text(m.Groups[2]);
                    continue;
                }
                m = Regex.Match(option.Trim(), @"^(\w+)\s*(?:=\s*(.*))?$", RegexOptions.Singleline);
                if (m.Success)
                    options[m.Groups[1].Value] = Convert.ToString(Session.Literal(m.Groups[2].Value), CultureInfo.InvariantCulture);
            }
            return options;
        }

        private static SqlError Terminating(string statement)
        {
            return new SqlError(3013, 16, statement + " is terminating abnormally.");
        }

        private string Device(string path, string statement, bool forWriting)
        {
            string host = catalog.ToHost(path);
            bool usable = host != null && (forWriting ? Directory.Exists(Path.GetDirectoryName(host)) : File.Exists(host));
            if (!usable)
            {
                string reason = !forWriting && host != null && Directory.Exists(Path.GetDirectoryName(host))
                    ? "2(The system cannot find the file specified.)" : "3(The system cannot find the path specified.)";
                throw new SqlFailure(new SqlError(3201, 16, "Cannot open backup device '" + path + "'. Operating system error " + reason + "."), Terminating(statement));
            }
            return host;
        }

        private static string Pages(long bytes)
        {
            // Pages are counted from the whole file size, rounded up to 8 KB pages, so 10000 bytes
            // gives (10000 + 8191) / 8192 = 2, whereas SQL Server reports only the pages it
            // actually backed up.
            return ((bytes + 8191) / 8192).ToString(CultureInfo.InvariantCulture);
        }

        private StatementResult Backup(string database, string path, Dictionary<string, string> options)
        {
            string[] entry = catalog.Find(database);
            if (entry == null)
                throw new SqlFailure(new SqlError(911, 16, "Database '" + database + "' does not exist. Make sure that the name is entered correctly."), Terminating("BACKUP DATABASE"));
            string host = Device(path, "BACKUP DATABASE", true);
            bool init = options.ContainsKey("init") || !File.Exists(host);
            List<BackupSet> existing = init ? new List<BackupSet>() : BackupSet.ReadAll(host);
            var set = new BackupSet
            {
                Position = existing.Count + 1,
                DatabaseName = entry[0],
                BackupName = options.ContainsKey("name") ? options["name"] : "",
                BackupDescription = options.ContainsKey("description") ? options["description"] : "",
                StartDate = DateTime.Now.ToString("s", CultureInfo.InvariantCulture),
            };
            var result = new StatementResult();
            long total = 0;
            // Each set holds exactly one data file and one log file, each copied whole from the
            // catalog entry, whereas a real database may have several of each.
            string[][] files = { new[] { entry[0], entry[1], "D" }, new[] { entry[0] + "_log", entry[2], "L" } };
            foreach (string[] file in files)
            {
                byte[] bytes;
                using (var stream = new FileStream(catalog.ToHost(file[1]), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    bytes = copy.ToArray();
                }
                set.Files.Add(file);
                set.Contents.Add(bytes);
                total += bytes.Length;
                result.Messages.Add(new SqlError(4035, 0, "Processed " + Pages(bytes.Length) + " pages for database '" + entry[0] + "', file '" + file[0] + "' on file " + set.Position + "."));
            }
            set.Append(host, init);
            result.Messages.Add(new SqlError(3014, 0, "BACKUP DATABASE successfully processed " + Pages(total) + " pages."));
            return result;
        }

        private StatementResult HeaderOnly(string path)
        {
            // Only six of the many columns of SQL Server's RESTORE HEADERONLY result are returned,
            // and BackupType is always 1, a full database backup.
            var result = StatementResult.Table("BackupName", "BackupDescription", "BackupType", "Position", "DatabaseName", "BackupStartDate");
            foreach (BackupSet set in BackupSet.ReadAll(Device(path, "RESTORE HEADERONLY", false)))
                result.Rows.Add(new object[] { set.BackupName, set.BackupDescription, 1L, (long)set.Position, set.DatabaseName, set.StartDate });
            return result;
        }

        private BackupSet FindSet(string path, Dictionary<string, string> options, string statement)
        {
            int position = options.ContainsKey("file") ? int.Parse(options["file"]) : 1;
            BackupSet set = BackupSet.ReadAll(Device(path, statement, false)).FirstOrDefault(s => s.Position == position);
            if (set == null)
                throw new SqlFailure(new SqlError(4038, 16, "Cannot find file ID " + position + " on device '" + path + "'."), Terminating(statement));
            return set;
        }

        private StatementResult FileListOnly(string path, Dictionary<string, string> options)
        {
            BackupSet set = FindSet(path, options, "RESTORE FILELIST");
            // Only four of the columns of SQL Server's FILELISTONLY result are returned, and Size
            // is the byte count stored in the set.
            var result = StatementResult.Table("LogicalName", "PhysicalName", "Type", "Size");
            for (int i = 0; i < set.Files.Count; i++)
                result.Rows.Add(new object[] { set.Files[i][0], set.Files[i][1], set.Files[i][2], (long)set.Contents[i].Length });
            return result;
        }

        private StatementResult Restore(string database, string path, Dictionary<string, string> options)
        {
            BackupSet set = FindSet(path, options, "RESTORE DATABASE");
            string[] existing = catalog.Find(database);
            if (existing != null && !options.ContainsKey("replace") && !existing[0].Equals(set.DatabaseName, StringComparison.OrdinalIgnoreCase))
                throw new SqlFailure(new SqlError(3154, 16, "The backup set holds a backup of a database other than the existing '" + database + "' database."), Terminating("RESTORE DATABASE"));
            var targets = new List<string>();
            foreach (string[] file in set.Files)
            {
                string target;
                if (!options.TryGetValue("move:" + file[0], out target))
                    target = file[1];
                string host = catalog.ToHost(target);
                if (host == null || !Directory.Exists(Path.GetDirectoryName(host)))
                    throw new SqlFailure(new SqlError(5133, 16, "Directory lookup for the file \"" + target + "\" failed with the operating system error 3(The system cannot find the path specified.)."),
                                         new SqlError(3156, 16, "File '" + file[0] + "' cannot be restored to '" + target + "'. Use WITH MOVE to identify a valid location for the file."),
                                         Terminating("RESTORE DATABASE"));
                string user = catalog.UserOfFile(target);
                if (user != null && !user.Equals(database, StringComparison.OrdinalIgnoreCase))
                    throw new SqlFailure(new SqlError(1834, 16, "The file '" + target + "' cannot be overwritten.  It is being used by database '" + user + "'."),
                                         Terminating("RESTORE DATABASE"));
                targets.Add(target);
            }
            var result = new StatementResult();
            long total = 0;
            for (int i = 0; i < set.Files.Count; i++)
            {
                string host = catalog.ToHost(targets[i]);
                string temporary = host + ".restoring";
                File.WriteAllBytes(temporary, set.Contents[i]);
                if (File.Exists(host))
                    File.Delete(host);
                File.Move(temporary, host);
                total += set.Contents[i].Length;
                result.Messages.Add(new SqlError(4035, 0, "Processed " + Pages(set.Contents[i].Length) + " pages for database '" + database + "', file '" + set.Files[i][0] + "' on file " + set.Position + "."));
            }
            string data = targets[set.Files.FindIndex(f => f[2] == "D")];
            string log = targets[set.Files.FindIndex(f => f[2] == "L")];
            catalog.Register(existing != null ? existing[0] : database, data, log);
            result.Messages.Add(new SqlError(3014, 0, "RESTORE DATABASE successfully processed " + Pages(total) + " pages."));
            return result;
        }
    }
}
