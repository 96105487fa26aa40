// SQL Server stand-in (stubs/): the server side of the statements that the program sends. Each
// database is a SQLite file (Mono.Data.Sqlite) registered in master.dbo.sysdatabases with a
// Windows-style physical name, reported as C:/Data/x.mdf; a drive letter maps to a folder under
// the data folder (C:\Data\x.mdf is DATA_FOLDER/C/Data/x.mdf). T-SQL is translated for SQLite;
// USE, EXEC of the xp_ procedures, BACKUP, RESTORE, IF, ALTER DATABASE and CREATE DATABASE are
// done here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Runs each session's statements the way SQL Server would, for a small set of statement forms,
    /// with SQLite files underneath. Session.ExecuteBatch binds the parameters and splits the
    /// batch. Execute handles USE, EXEC, BACKUP/RESTORE, IF, ALTER DATABASE and CREATE DATABASE in
    /// this code and rewrites any other statement for SQLite. Catalog keeps the list of databases
    /// in the master file and is shared by every session.
    /// </summary>
    public class SqlError
    {
        public int Number;
        public byte Class;
        public byte State = 1;
        public string Text;

        public SqlError(int number, byte severity, string text)
        {
            Number = number;
            Class = severity;
            Text = text;
        }
    }

    /// <summary>A statement that fails with the errors SQL Server would send.</summary>
    public class SqlFailure : Exception
    {
        public readonly SqlError[] Errors;

        public SqlFailure(params SqlError[] errors) : base(errors[0].Text)
        {
            Errors = errors;
        }
    }

    public class StatementResult
    {
        public List<string> Columns;
        public List<object[]> Rows = new List<object[]>();
        public long RowCount = -1;
        public List<SqlError> Messages = new List<SqlError>();
        public bool Failed;
        public string NewDatabase, OldDatabase;

        public static StatementResult Table(params string[] columns)
        {
            return new StatementResult { Columns = columns.ToList() };
        }
    }

    [SqliteFunction(Name = "tsql_left", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class LeftFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            string text = Convert.ToString(args[0], CultureInfo.InvariantCulture);
            int length = Convert.ToInt32(args[1]);
            return text.Length <= length ? text : text.Substring(0, Math.Max(0, length));
        }
    }

    /// <summary>The server: its logins, its data folder and the catalog of its databases.</summary>
    public class Catalog
    {
        public const byte VersionMajor = 11;
        public const int VersionBuild = 7001;
        public const string ProductVersion = "11.0.7001.0";
        public const string DefaultData = @"C:\Data";
        public readonly string Root;
        public readonly string ServerName;
        public readonly bool IsNew;
        public int Generation;
        private readonly string saPassword;
        private readonly object sync = new object();

        public Catalog(string root, string saPassword, string serverName)
        {
            Root = root;
            ServerName = serverName;
            this.saPassword = saPassword;
            SqliteFunction.RegisterFunction(typeof(LeftFunction));
            Directory.CreateDirectory(ToHost(DefaultData));
            Directory.CreateDirectory(ToHost(@"C:\Backup"));
            IsNew = !File.Exists(MasterFile);
            if (IsNew)
            {
                Run("create table sysdatabases (name text collate nocase primary key, filename text, logfile text)");
                Register("master", DefaultData + @"\master.mdf", DefaultData + @"\mastlog.ldf");
                File.WriteAllBytes(ToHost(DefaultData + @"\mastlog.ldf"), new byte[0]);
            }
        }

        public string MasterFile { get { return ToHost(DefaultData + @"\master.mdf"); } }

        /// <summary>
        /// Only the login sa can connect; any other user name fails, unlike SQL Server, where any
        /// SQL or Windows login defined on the server can connect.
        /// </summary>
        public bool CheckLogin(string user, string password)
        {
            return user.Equals("sa", StringComparison.OrdinalIgnoreCase) && password == saPassword;
        }

        /// <summary>
        /// Only sa counts as sysadmin, whatever server roles SQL Server would give other logins.
        /// </summary>
        public bool IsSysAdmin(string login)
        {
            return login.Equals("sa", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>C:\a\b becomes ROOT/C/a/b; a path without a drive letter has no place here (null).</summary>
        public string ToHost(string windowsPath)
        {
            Match m = Regex.Match(windowsPath ?? "", @"^([A-Za-z]):([\\/].*)?$");
            if (!m.Success)
            {
                return null;
            }
            string rest = m.Groups[2].Value;
            string path = Path.Combine(Root, m.Groups[1].Value.ToUpperInvariant());
            foreach (string part in rest.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                path = Path.Combine(path, part);
            }
            return path;
        }

        /// <summary>
        /// Physical names are kept and reported with '/' (C:/Data/x.mdf): Windows takes either
        /// separator, and the program, running under Mono on Linux, splits file names only at '/'.
        /// </summary>
        public static string Physical(string path)
        {
            return path.Replace('\\', '/');
        }

                public IEnumerable<string> Drives()
        {
            return Directory.GetDirectories(Root).Select(Path.GetFileName).Where(d => d.Length == 1 && char.IsLetter(d[0])).OrderBy(d => d);
        }

        /// <summary>The database's row in sysdatabases: name as registered, data file and log file.</summary>
        public string[] Find(string database)
        {
            lock (sync)
            {
                using (var con = OpenMaster())
                using (var cmd = new SqliteCommand("select name, filename, logfile from sysdatabases where name = @name", con))
                {
                    cmd.Parameters.AddWithValue("@name", database);
                    using (var reader = cmd.ExecuteReader())
                    {
                        return reader.Read() ? new[] { reader.GetString(0), reader.GetString(1), reader.GetString(2) } : null;
                    }
                }
            }
        }

        public bool Exists(string database) { return Find(database) != null; }

        /// <summary>The database that uses this physical file, if any.</summary>
        public string UserOfFile(string physical)
        {
            lock (sync)
            {
                using (var con = OpenMaster())
                using (var cmd = new SqliteCommand("select name from sysdatabases where filename = @f collate nocase or logfile = @f collate nocase", con))
                {
                    cmd.Parameters.AddWithValue("@f", Physical(physical));
                    return cmd.ExecuteScalar() as string;
                }
            }
        }

        public void Register(string database, string dataFile, string logFile)
        {
            lock (sync)
            {
                using (var con = OpenMaster())
                using (var cmd = new SqliteCommand("insert or replace into sysdatabases (name, filename, logfile) values (@n, @d, @l)", con))
                {
                    cmd.Parameters.AddWithValue("@n", database);
                    cmd.Parameters.AddWithValue("@d", Physical(dataFile));
                    cmd.Parameters.AddWithValue("@l", Physical(logFile));
                    cmd.ExecuteNonQuery();
                }
                Generation++;
            }
        }

        private void Run(string sql)
        {
            using (var con = OpenMaster())
            using (var cmd = new SqliteCommand(sql, con))
            {
                cmd.ExecuteNonQuery();
            }
        }

        private SqliteConnection OpenMaster()
        {
            var con = new SqliteConnection("Data Source=" + MasterFile + ";Version=3");
            con.Open();
            return con;
        }

        /// <summary>Runs a T-SQL script with GO between its batches; $(SERVERNAME) is this server.</summary>
        public void Seed(string script)
        {
            script = Regex.Replace(script.Replace("$(SERVERNAME)", ServerName), @"^\s*--.*$", "", RegexOptions.Multiline);
            using (var session = new Session(this, "sa"))
            {
                foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    foreach (StatementResult result in session.ExecuteBatch(batch, null))
                    {
                        foreach (SqlError e in result.Messages.Where(m => m.Class > 10))
                        {
                            Console.Error.WriteLine("seed: " + e.Number + " " + e.Text);
                        }
                    }
                }
            }
        }
    }

    /// <summary>A login's session: its current database and the statements it runs.</summary>
    public class Session : IDisposable
    {
        private readonly Catalog catalog;
        private readonly string login;
        private SqliteConnection connection;
        private string connectionKey;
        public string Database = "master";

        public Session(Catalog catalog, string login)
        {
            this.catalog = catalog;
            this.login = login;
        }

        public void Dispose()
        {
            connection?.Dispose();
        }

        public List<StatementResult> ExecuteBatch(string sql, Dictionary<string, object> parameters)
        {
            var results = new List<StatementResult>();
            // Statements are separated only at semicolons outside quotes and parentheses. SQL
            // Server needs no separator, so two statements written without a semicolon run here as
            // one.
            foreach (string statement in Split(Bind(sql, parameters), ';'))
            {
                if (statement.Trim().Length == 0)
                {
                    continue;
                }
                StatementResult result;
                try
                {
                    result = Execute(statement.Trim());
                }
                catch (SqlFailure f)
                {
                    result = new StatementResult { Failed = true };
                    result.Messages.AddRange(f.Errors);
                }
                catch (SqliteException e)
                {
                    result = new StatementResult { Failed = true };
                    result.Messages.Add(Translate(e));
                }
                results.Add(result);
                if (result.Failed)
                {
                    // Any failed statement ends the batch here, while SQL Server carries on after
                    // many statement-level errors, such as a constraint violation.
                    break;
                }
            }
            return results;
        }

        private StatementResult Execute(string s)
        {
            Match m;
            if ((m = Regex.Match(s, @"^use\s+(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
            {
                return Use(Name(m.Groups[1].Value));
            }
            if ((m = Regex.Match(s, @"^exec(?:ute)?\s+([\w\.\[\]]+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
            {
                string name = Name(m.Groups[1].Value.Split('.').Last());
                return new Procedures(catalog).Run(name, Split(m.Groups[2].Value, ',').Select(Literal).ToList());
            }
            if (Regex.IsMatch(s, @"^(backup|restore)\s", RegexOptions.IgnoreCase))
            {
                return new BackupRestore(catalog).Run(s);
            }
            if ((m = Regex.Match(s, @"^if\s+(.+?)\s+((?:alter|select|exec|execute|update|insert|delete|backup|restore|use)\b.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
            {
                StatementResult test = Query("select case when " + m.Groups[1].Value + " then 1 else 0 end");
                return Convert.ToInt64(test.Rows[0][0]) == 1 ? Execute(m.Groups[2].Value) : new StatementResult();
            }
            if ((m = Regex.Match(s, @"^alter\s+database\s+(\[(?:[^\]]|\]\])*\]|\S+)\s+set\s", RegexOptions.IgnoreCase)).Success)
            {
                string database = Name(m.Groups[1].Value);
                if (!catalog.Exists(database))
                {
                    throw new SqlFailure(new SqlError(5011, 14, "User does not have permission to alter database '" + database + "', the database does not exist, or the database is not in a state that allows access checks."),
                                         new SqlError(5069, 16, "ALTER DATABASE statement failed."));
                }
                // The SET option itself is ignored; only the existence check and its errors are
                // kept.
                return new StatementResult();
            }
            if ((m = Regex.Match(s, @"^create\s+database\s+(.+)$", RegexOptions.IgnoreCase)).Success)
            {
                return CreateDatabase(Name(m.Groups[1].Value));
            }
            return Query(s);
        }

        private StatementResult Use(string database)
        {
            string[] entry = catalog.Find(database);
            if (entry == null)
            {
                throw new SqlFailure(new SqlError(911, 16, "Database '" + database + "' does not exist. Make sure that the name is entered correctly."));
            }
            var result = new StatementResult { OldDatabase = Database };
            Database = entry[0];
            result.NewDatabase = Database;
            result.Messages.Add(new SqlError(5701, 0, "Changed database context to '" + Database + "'.") { State = 1 });
            return result;
        }

        private StatementResult CreateDatabase(string database)
        {
            if (catalog.Exists(database))
            {
                throw new SqlFailure(new SqlError(1801, 16, "Database '" + database + "' already exists. Choose a different database name."));
            }
            string data = Catalog.DefaultData + "\\" + database + ".mdf";
            string log = Catalog.DefaultData + "\\" + database + "_log.ldf";
            using (var con = new SqliteConnection("Data Source=" + catalog.ToHost(data) + ";Version=3"))
            {
                con.Open();
                new SqliteCommand("pragma user_version = 1", con).ExecuteNonQuery();
            }
            File.WriteAllBytes(catalog.ToHost(log), new byte[0]);
            catalog.Register(database, data, log);
            return new StatementResult();
        }

        /// <summary>Any other statement: translated for SQLite and run on the current database.</summary>
        private StatementResult Query(string sql)
        {
            using (var cmd = new SqliteCommand(ToSqlite(sql), Open()))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                if (reader.FieldCount == 0)
                {
                    return new StatementResult { RowCount = reader.RecordsAffected };
                }
                var result = StatementResult.Table(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray());
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    result.Rows.Add(row);
                }
                return result;
            }
        }

        private SqliteConnection Open()
        {
            string[] entry = catalog.Find(Database);
            if (entry == null)
            {
                throw new SqlFailure(new SqlError(911, 16, "Database '" + Database + "' does not exist. Make sure that the name is entered correctly."));
            }
            string key = catalog.ToHost(entry[1]) + "|" + catalog.Generation;
            if (connection == null || connectionKey != key)
            {
                connection?.Dispose();
                connection = new SqliteConnection("Data Source=" + catalog.ToHost(entry[1]) + ";Version=3");
                connection.Open();
                new SqliteCommand("attach database '" + catalog.MasterFile.Replace("'", "''") + "' as master", connection).ExecuteNonQuery();
                connectionKey = key;
            }
            return connection;
        }

        /// <summary>T-SQL to SQLite: names, N'' literals, system functions, TOP, column types.</summary>
        private string ToSqlite(string sql)
        {
            // Only these system functions are known, and each is replaced by a constant; any other
            // T-SQL function reaches SQLite unchanged.
            sql = Regex.Replace(sql, @"\bsuser_s?name\s*\(\s*\)", Quote(login), RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bis_srvrolemember\s*\(\s*'sysadmin'\s*\)", catalog.IsSysAdmin(login) ? "1" : "0", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bserverproperty\s*\(\s*'productversion'\s*\)", Quote(Catalog.ProductVersion), RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"@@microsoftversion\b", ((Catalog.VersionMajor << 24) | Catalog.VersionBuild).ToString(), RegexOptions.IgnoreCase);
            sql = OutsideQuotes(sql, part =>
            {
                part = Regex.Replace(part, @"(?<![\w'])N$", "");
                part = Regex.Replace(part, @"\b(\w+)\.dbo\.", "$1.", RegexOptions.IgnoreCase);
                part = Regex.Replace(part, @"\bdbo\.", "", RegexOptions.IgnoreCase);
                part = Regex.Replace(part, @"\bleft\s*\(", "tsql_left(", RegexOptions.IgnoreCase);
                part = Regex.Replace(part, @"\bn?(?:var)?char\s*\(\s*(?:\d+|max)\s*\)", "text collate nocase", RegexOptions.IgnoreCase);
                part = Regex.Replace(part, @"\b(?:datetime|smalldatetime|date)\b(?!\s*\()", "text", RegexOptions.IgnoreCase);
                return Regex.Replace(part, @"\bbit\b", "integer", RegexOptions.IgnoreCase);
            });
            List<string> branches = Split(sql, "union");
            for (int i = 0; i < branches.Count; i++)
            {
                // TOP is understood only with a literal number, as in TOP 5 or TOP (5); PERCENT,
                // WITH TIES or a variable, which SQL Server accepts, are not handled.
                Match top = Regex.Match(branches[i], @"^\s*select\s+top\s*\(?\s*(\d+)\s*\)?\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (top.Success)
                {
                    string limited = "select " + top.Groups[2].Value + " limit " + top.Groups[1].Value;
                    branches[i] = branches.Count > 1 ? " select * from (" + limited + ") " : limited;
                }
            }
            return string.Join("union", branches);
        }

        private static SqlError Translate(SqliteException e)
        {
            string text = e.Message.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Last().Trim();
            Match m;
            if ((m = Regex.Match(text, @"no such table: (?:\w+\.)?(\S+)")).Success)
                return new SqlError(208, 16, "Invalid object name '" + m.Groups[1].Value + "'.");
            if ((m = Regex.Match(text, @"no such column: (\S+)")).Success)
                return new SqlError(207, 16, "Invalid column name '" + m.Groups[1].Value + "'.");
            if ((m = Regex.Match(text, @"near ""([^""]*)"": syntax error")).Success)
                return new SqlError(102, 15, "Incorrect syntax near '" + m.Groups[1].Value + "'.");
            // Any other SQLite message passes through as error 50000 with SQLite's wording instead
            // of a SQL Server error number.
            return new SqlError(50000, 16, text);
        }

        /// <summary>Puts each @name parameter in the text as a literal (outside quoted text).</summary>
        private static string Bind(string sql, Dictionary<string, object> parameters)
        {
            // Parameters are written into the text as literals, where SQL Server compiles the
            // statement with typed parameters. A name that is not in the dictionary is left in the
            // text as it stands.
            if (parameters == null || parameters.Count == 0)
            {
                return sql;
            }
            return OutsideQuotes(sql, part => Regex.Replace(part, @"(?<!@)@\w+", m =>
            {
                object value;
                if (!parameters.TryGetValue(m.Value, out value))
                    return m.Value;
                if (value == null || value is DBNull)
                    return "NULL";
                if (value is string || value is byte[])
                    return Quote(Convert.ToString(value, CultureInfo.InvariantCulture));
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }));
        }

        public static string Quote(string text)
        {
            return "'" + text.Replace("'", "''") + "'";
        }

        /// <summary>An exec argument: 'text' or N'text', a number, NULL.</summary>
        public static object Literal(string token)
        {
            token = token.Trim();
            Match m = Regex.Match(token, @"^N?'(.*)'$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (m.Success)
                return m.Groups[1].Value.Replace("''", "'");
            long number;
            if (long.TryParse(token, out number))
                return number;
            return token.Equals("null", StringComparison.OrdinalIgnoreCase) ? null : token;
        }

        /// <summary>[name], "name" or name, as SQL Server reads a name.</summary>
        public static string Name(string token)
        {
            token = token.Trim();
            if (token.StartsWith("[") && token.EndsWith("]"))
                return token.Substring(1, token.Length - 2).Replace("]]", "]");
            if (token.StartsWith("\"") && token.EndsWith("\""))
                return token.Substring(1, token.Length - 2);
            return token;
        }

        /// <summary>Applies a change to the text outside '...' literals and [...] names.</summary>
        private static string OutsideQuotes(string sql, Func<string, string> change)
        {
            var result = new StringBuilder();
            var part = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '\'' || c == '[')
                {
                    result.Append(change(part.ToString()));
                    part.Clear();
                    char end = c == '[' ? ']' : '\'';
                    int j = i + 1;
                    while (j < sql.Length && !(sql[j] == end && (j + 1 >= sql.Length || sql[j + 1] != end)))
                        j += sql[j] == end ? 2 : 1;
                    result.Append(sql, i, Math.Min(j + 1, sql.Length) - i);
                    i = j + 1;
                }
                else
                {
                    part.Append(c);
                    i++;
                }
            }
            return result.Append(change(part.ToString())).ToString();
        }

        /// <summary>Splits at a separator (a character or a keyword) outside quotes and brackets.</summary>
        public static List<string> Split(string sql, object separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            int depth = 0;
            string keyword = separator as string;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '[')
                {
                    quote = c == '[' ? ']' : '\'';
                }
                else if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth--;
                }
                else if (depth == 0 && keyword == null && c == (char)separator)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                else if (depth == 0 && keyword != null && string.Compare(sql, i, keyword, 0, keyword.Length, StringComparison.OrdinalIgnoreCase) == 0
                         && (i == 0 || !char.IsLetterOrDigit(sql[i - 1])) && (i + keyword.Length >= sql.Length || !char.IsLetterOrDigit(sql[i + keyword.Length])))
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    i += keyword.Length - 1;
                    continue;
                }
                current.Append(c);
            }
            parts.Add(current.ToString());
            if (keyword == null && parts.Count == 1 && parts[0].Trim().Length == 0)
            {
                parts.Clear();
            }
            return parts;
        }
    }
}
