/*
 * Lists, backs up and restores the SQL Server databases of a session, licensee and application
 * hierarchy, and writes a timestamped log of each run. GetAvailableDatabaseList reads FW_Licensors
 * from the session database, then each licensee's framework database, with extra entries from
 * ManageOrtemsDatabase, and builds a List<DatabaseInfo> linked by Parent and filtered by
 * BackupType. Backup walks that list in order and writes each database as one backup set into a
 * single file; with overwrite on, the first set replaces the file's contents. ReadBackupSets and
 * Restore then address sets by their position in that file. The OleDb queries share one connection
 * and switch its default database with ChangeDatabase, so each unqualified query depends on the
 * switch made just before it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Configuration;



namespace BelriVel.BackupRestoreDatabase
{
    /// <summary>
    /// Static, so the log manager, the progress callback and the writer fields below are shared by
    /// every caller in the process.
    /// </summary>
    public static class BackupRestore
    {
        /// <summary>
        /// The single LogManagement instance that WriteLog uses to check, create and append to the
        /// log file named in each call.
        /// </summary>
        internal static LogManagement logManagement = new LogManagement();
        /// <summary>
        /// Signature of the progress callback; it takes one status line of text.
        /// </summary>
        public delegate void dInfoMessage(string message);

        /// <summary>
        /// Backup invokes this with a line per database and a final outcome line; when it is null
        /// those lines are skipped, and so is the closing summary that Backup appends to
        /// errorMessage.
        /// </summary>
        public static dInfoMessage infoMsg;
        /// <summary>
        /// Holds the writer that CreateLogFile returns when WriteLog finds no log file; each later
        /// creation replaces it.
        /// </summary>
        private static StreamWriter srwLog;
        /// <summary>
        /// Passed unchanged to every WriteLogFile call; no method of this class assigns it, so it
        /// stays null.
        /// </summary>
        private static TextWriter tw = null;

        /// <summary>
        /// Lettura della ALRILIXSession
        /// </summary>
        public static bool ReadSession(string Server, string User, string Password, string sessionDB, bool bWinAut, StringBuilder errorMessage)
        {
            // Opens its own connection and reads the session listing through SqlUtil.ReadESession;
            // the result is true only when some row's Name equals sessionDB exactly.
            OleDbConnection conReader = new OleDbConnection();
            OleDbDataReader reader = null;


            bool bRes = false;

            try
            {
                // On a failed connection the generic text is appended after whatever
                // ConnectSQLServer already wrote to errorMessage, and false is returned; the
                // finally block still runs.
                if (!SqlUtil.ConnectSQLServer(ref conReader, Server, User, Password, bWinAut, errorMessage))
                {
                    errorMessage.Append("Errore durante la connessione a SQL Server.");
                    return bRes;
                }
                reader = SqlUtil.ReadESession(conReader, sessionDB);
                if (reader != null && reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // The == operator compares ordinally and is case-sensitive: sessionDB
                        // "Sess" matches a row named "Sess" but not one named "SESS".
                        if (sessionDB == reader["Name"].ToString())
                        {
                            bRes = true; break;
                        }
                    }
                }
                return bRes;
            }
            catch (Exception fex)
            {
                // Any exception becomes false plus its message, so a missing session and a failed
                // query look the same except in errorMessage.
                errorMessage.Append(fex.Message);
                return bRes;
            }
            finally
            {
                // Runs on every path, including the early returns, so the reader and the
                // connection are released whether or not a row matched.
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                SqlUtil.DisconnectSQLServer(ref conReader);
            }
        }

        /// <summary>
        /// Elenco delle applicazioni
        /// </summary>
        public static OleDbDataReader ReadLicensor(string Server, string User, string Password, string sessionDB, bool bWinAut, StringBuilder errorMessage)
        {
            // Returns an open reader over Code and DBSystemName of FW_Licensors in sessionDB,
            // ordered by Code. It returns null when the connection or the query fails, and
            // errorMessage then holds the reason.
            OleDbDataReader reader = null;
            OleDbConnection conReader = new OleDbConnection();
            OleDbCommand cmd = new OleDbCommand();
            StringBuilder strSql = new StringBuilder();

            try
            {
                if (!SqlUtil.ConnectSQLServer(ref conReader, Server, User, Password, bWinAut, errorMessage))
                {
                    errorMessage.Append("Errore durante la connessione a SQL Server.");
                    return reader;
                }

                strSql = new StringBuilder();
                strSql.Append(" select	Code, DBSystemName \r\n");
                strSql.Append(" from	FW_Licensors \r\n");
                strSql.Append(" order by Code \r\n");

                // The query is unqualified, so the connection's default database must be sessionDB
                // before it runs.
                conReader.ChangeDatabase(sessionDB);
                cmd.Connection = conReader;
                cmd.CommandTimeout = 0;
                cmd.CommandText = strSql.ToString();
                // The caller closes the reader, and with it this method's connection.
                reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                return reader;
            }
            catch (Exception fex)
            {
                errorMessage.Append(fex.Message);

                // reader is assigned only by a successful ExecuteReader, which is followed at once
                // by the return, so on this path the connection is closed here and not through the
                // reader.
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                cmd.Dispose();
                SqlUtil.DisconnectSQLServer(ref conReader);

                return reader;
            }
        }

        /// <summary>
        /// Elenco delle applicazioni
        /// </summary>
        public static DataTable ReadCompany(string Server, string User, string Password, string sessionDB, string frameworkDb, bool bWinAut, StringBuilder errorMessage)
        {
            // Returns the application and company rows of frameworkDb. On any failure it returns
            // the table as filled so far, usually empty, with the reason in errorMessage.
            OleDbConnection conReader = new OleDbConnection();
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader reader = null;

            DataTable dtData = new DataTable();
            StringBuilder strSql = new StringBuilder();

            bool bExistApplComp = false;
            Version versionMinApplComp = new Version(3, 0, 0, 0);
            try
            {
                if (!SqlUtil.ConnectSQLServer(ref conReader, Server, User, Password, bWinAut, errorMessage))
                {
                    errorMessage.Append("Errore durante la connessione a SQL Server.");
                    return dtData;
                }

                // Both the count and the version query rely on frameworkDb being the default
                // database; GetALRILIXFrameworkVersion also switches to it itself.
                conReader.ChangeDatabase(frameworkDb);
                cmd.Connection = conReader;
                cmd.CommandTimeout = 0;
                cmd.CommandText = "select count(1) from FW_ApplicationsCompanies";
                // count(1) arrives as a boxed int; any row in FW_ApplicationsCompanies means the
                // link table is in use.
                object scObj = cmd.ExecuteScalar();
                if (scObj != null && ((int)scObj) > 0)
                {
                    bExistApplComp = true;
                }

                Version alrilixFrameworkVersion = GetALRILIXFrameworkVersion(conReader, frameworkDb);
                strSql = new StringBuilder();
                if ((alrilixFrameworkVersion != null) && (alrilixFrameworkVersion >= versionMinApplComp) && (bExistApplComp != false))
                {
                    strSql.Append(" select FW_ApplicationsCompanies.ApplicationCode AS ApplicationCode");
                    strSql.Append(" , FW_ApplicationsCompanies.CompanyCode AS CompanyCode");
                    strSql.Append(" , FW_Companies.Description AS CompanyDescription");
                    strSql.Append(" , FW_Companies.DBName AS DBName");
                    strSql.Append(" , FW_Companies.ECompanyCodeLink AS ECompanyCodeLink");
                    strSql.Append(" , FW_Applications.ApplicationType AS ApplicationType");
                    strSql.Append(" , FW_Applications.Description AS ApplicationDescription");
                    strSql.Append(" , FW_Applications.DBName AS ApplicationDBName");
                    strSql.Append(" from FW_ApplicationsCompanies ");
                    strSql.Append(" INNER JOIN FW_Applications ON FW_ApplicationsCompanies.ApplicationCode = FW_Applications.Code ");
                    strSql.Append(" INNER JOIN FW_Companies ON FW_ApplicationsCompanies.CompanyCode = FW_Companies.Code ");
                    strSql.Append(" order by FW_Companies.Code");
                }
                else
                {
                    // The fallback query puts FW_Applications columns under the join's aliases:
                    // DBName doubles as CompanyCode and Description as CompanyDescription. Callers
                    // therefore see the same column names either way.
                    strSql.Append(" select FW_Applications.Code AS ApplicationCode");
                    strSql.Append(" , FW_Applications.DBName AS DBName");
                    strSql.Append(" , FW_Applications.DBName AS CompanyCode");
                    strSql.Append(" , FW_Applications.ECompanyCodeLink AS ECompanyCodeLink");
                    strSql.Append(" , FW_Applications.ApplicationType AS ApplicationType");
                    strSql.Append(" , FW_Applications.Description AS ApplicationDescription");
                    strSql.Append(" , FW_Applications.DBName AS ApplicationDBName");
                    strSql.Append(" , FW_Applications.Description AS CompanyDescription");
                    strSql.Append(" from FW_Applications ");
                    strSql.Append(" order by FW_Applications.Code");
                }
                cmd.CommandText = strSql.ToString();
                reader = cmd.ExecuteReader();

                // Load consumes the whole reader; the finally block then closes it and the
                // connection.
                dtData.Load(reader);

                return dtData;
            }
            catch (Exception fex)
            {
                errorMessage.Append(fex.Message);
                return dtData;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                cmd.Dispose();
                SqlUtil.DisconnectSQLServer(ref conReader);
            }
        }

        /// <summary>
        /// Lettura dell'elenco dei database da sottoporre a backup
        /// </summary>
        public static bool GetAvailableDatabaseList(string Server, string User, string Password, string SessionDB, bool bWinAut, BackupType backUpType, string licensor, string company, out List<DatabaseInfo> ListDatabase, StringBuilder errorMessage)
        {
            #region private member variables

            // The out list is created before any connection attempt, so callers always get a
            // non-null list, empty on failure. An empty SessionDB falls back to the default
            // session name.
            ListDatabase = new List<DatabaseInfo>();
            if (string.IsNullOrEmpty(SessionDB))
                SessionDB = "ALRILIXSession";

            OleDbConnection conReader = new OleDbConnection();
            // Connecting happens before the try block, so on failure there is nothing to release
            // and false is returned at once.
            if (!SqlUtil.ConnectSQLServer(ref conReader, Server, User, Password, bWinAut, errorMessage))
            {
                errorMessage.Append("Errore durante la connessione a SQL Server.");
                return false;
            }
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader reader = null;
            StringBuilder strSql = new StringBuilder();

            DatabaseInfo dbInfo = null;
            DatabaseInfo dbPadre = null;
            DatabaseInfo dbFiglio = null;

            DataTable dtRicercaDB = new DataTable();
            DataTable dtParent = new DataTable();
            DataTable dtChild = new DataTable();
            DataTable dtOrtemsChild = new DataTable();

            #endregion

            try
            {
                strSql = new StringBuilder();
                strSql.Append(" select	name \r\n");
                strSql.Append(" from	master.dbo.sysdatabases \r\n");
                // OleDb parameters are positional: the ? placeholder takes the first parameter's
                // value, and the "@name" label is not matched by name.
                strSql.Append(" where   name = ?\r\n");

                strSql.Append(" order by name \r\n");

                cmd.Connection = conReader;
                cmd.CommandTimeout = 0;
                cmd.CommandText = strSql.ToString();
                cmd.Parameters.AddWithValue("@name", SessionDB);
                reader = cmd.ExecuteReader();
                // Parameters are cleared right away because cmd is reused for every later query in
                // this method, and none of those queries has placeholders.
                cmd.Parameters.Clear();

                dtRicercaDB.Clear();
                dtRicercaDB.Load(reader);
                reader.Close();
                reader.Dispose();

                int nFilePos = 0;
                // No row means the session database does not exist. Nothing is added, and the
                // method returns false without writing to errorMessage.
                if (dtRicercaDB.Rows.Count > 0)
                {
                    // Definizione della versione da considerare come minima per la gestione dell'organizzazione gerachica dei db licenziatario/aziendale (ApplicationsCompanies)
                    Version versionMinApplComp = new Version(3, 0, 0, 0);

                    // Aggiungo il db della Session
                    dbInfo = new DatabaseInfo();
                    dbInfo.Database = dtRicercaDB.Rows[nFilePos]["name"].ToString();
                    dbInfo.Server = Server;
                    // The session entry has no Parent and uses the session name as its type. Only
                    // a Completo backup includes it, but it still serves as Parent for every
                    // licensee entry.
                    dbInfo.DatabaseType = SessionDB;

                    if (backUpType == BackupType.Completo)
                    {
                        // Aggiungo il ALRILIXSession database all'intero del List<DatabaseInfo>
                        ListDatabase.Add(dbInfo);
                    }
                    #region licencors
                    strSql = new StringBuilder();
                    strSql.Append(" select	* \r\n");
                    strSql.Append(" from	FW_Licensors \r\n");
                    strSql.Append(" order by DBSystemName \r\n");

                    // Cambio DB di default della connessione
                    conReader.ChangeDatabase(dbInfo.Database);

                    // The licensee list lives in the session database, which is why the connection
                    // was switched there first.
                    cmd.Connection = conReader;
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = strSql.ToString();
                    // All licensee rows are loaded into dtParent before the loop, so the reader is
                    // closed before the connection is reused for other databases.
                    reader = cmd.ExecuteReader();

                    dtParent.Clear();
                    dtParent.Load(reader);
                    reader.Close();
                    reader.Dispose();

                    // Each FW_Licensors row becomes a framework entry on that licensee's own
                    // server (ServerName), with the session entry as Parent.
                    for (int i = 0; i < dtParent.Rows.Count; i++)
                    {
                        dbPadre = new DatabaseInfo();
                        dbPadre.Database = dtParent.Rows[i]["DBSystemName"].ToString();
                        dbPadre.CodLic = dtParent.Rows[i]["Code"].ToString();
                        dbPadre.RagSoc = dtParent.Rows[i]["Description"].ToString();
                        dbPadre.Server = dtParent.Rows[i]["ServerName"].ToString();
                        dbPadre.DatabaseType = "ALRILIXFramework";
                        dbPadre.Parent = dbInfo;

                        // Selection by backup type: Completo takes every licensee and
                        // Licenziatario only the one whose Code equals licensor. Aziendale scans
                        // every licensee's framework for the company but never adds the framework
                        // entries themselves. For example, Licenziatario with licensor "L02" skips
                        // L01 and L03 entirely.
                        if (backUpType == BackupType.Completo || (backUpType == BackupType.Licenziatario && dbPadre.CodLic == licensor) || backUpType == BackupType.Aziendale)
                        {
                            // Aggiungo il db padre di livello licenziatario solo se l'utente ha selezionato il Licenziatario
                            // oppure se la tipologia di backup è Completa
                            if (backUpType != BackupType.Aziendale)
                                ListDatabase.Add(dbPadre);

                            // Cambio DB di default della connessione
                            conReader.ChangeDatabase(dbPadre.Database);

                            // Per ogni database esito una query per verificare se all'interno esiste
                            #region eseguo una query su ogni db cotroifio per leggere le conmanie che appartengono al database interrogato
                            cmd.Connection = conReader;
                            cmd.CommandTimeout = 0;
                            // True when this framework's FW_ApplicationsCompanies has rows;
                            // together with the version check it picks the join query, with the
                            // same rule as ReadCompany.
                            bool isFrameworkDBUpgraded = false;
                            using (OleDbCommand checkIfFWDBisUpgraded = new OleDbCommand())
                            {
                                checkIfFWDBisUpgraded.Connection = conReader;
                                checkIfFWDBisUpgraded.CommandTimeout = 0;
                                checkIfFWDBisUpgraded.CommandText = "select count(1) from FW_ApplicationsCompanies";
                                object scObj = checkIfFWDBisUpgraded.ExecuteScalar();
                                if (scObj != null && ((int)scObj) > 0)
                                {
                                    isFrameworkDBUpgraded = true;
                                }
                            }
                            #endregion
                            // This call also makes dbPadre.Database the default database again,
                            // which the child query below relies on.
                            Version alrilixFrameworkVersion = GetALRILIXFrameworkVersion(conReader, dbPadre.Database);

                            strSql = new StringBuilder();
                            if ((alrilixFrameworkVersion != null) && (alrilixFrameworkVersion >= versionMinApplComp) && (isFrameworkDBUpgraded != false))
                            {
                                strSql.Append(" select FW_ApplicationsCompanies.ApplicationCode AS ApplicationCode");
                                strSql.Append(" , FW_ApplicationsCompanies.CompanyCode AS CompanyCode");
                                strSql.Append(" , FW_Companies.Description AS CompanyDescription");
                                strSql.Append(" , FW_Companies.DBName AS DBName");
                                strSql.Append(" , FW_Companies.ECompanyCodeLink AS ECompanyCodeLink");
                                strSql.Append(" , FW_Applications.ApplicationType AS ApplicationType");
                                strSql.Append(" , FW_Applications.Description AS ApplicationDescription");
                                strSql.Append(" , FW_Applications.DBName AS ApplicationDBName");
                                strSql.Append(" from FW_ApplicationsCompanies ");
                                strSql.Append(" INNER JOIN FW_Applications ON FW_ApplicationsCompanies.ApplicationCode = FW_Applications.Code ");
                                strSql.Append(" INNER JOIN FW_Companies ON FW_ApplicationsCompanies.CompanyCode = FW_Companies.Code ");
                                strSql.Append(" order by FW_Companies.Code");
                            }
                            else
                            {
                                // Unlike ReadCompany's fallback, this query has no CompanyCode or
                                // CompanyDescription columns. The loops below read only DBName and
                                // ApplicationType, which both queries provide.
                                strSql.Append(" select FW_Applications.Code AS ApplicationCode");
                                strSql.Append(" , FW_Applications.DBName AS DBName");
                                strSql.Append(" , FW_Applications.ECompanyCodeLink AS ECompanyCodeLink");
                                strSql.Append(" , FW_Applications.ApplicationType AS ApplicationType");
                                strSql.Append(" , FW_Applications.Description AS ApplicationDescription");
                                strSql.Append(" , FW_Applications.DBName AS ApplicationDBName");
                                strSql.Append(" from FW_Applications ");
                                strSql.Append(" order by FW_Applications.Code");
                            }//endif (alrilixFrameworkVersion >= versionMinApplComp)
                            cmd.CommandText = strSql.ToString();
                            reader = cmd.ExecuteReader();

                            // dtChild is cleared and reloaded for each licensee, and
                            // ManageOrtemsDatabase reads this same table, so the table must be
                            // loaded before that call.
                            dtChild.Clear();
                            dtChild.Load(reader);
                            reader.Close();
                            reader.Dispose();
                            #endregion
                            if (backUpType != BackupType.Aziendale)
                            {
                                // Rows with an empty DBName are skipped; a DBNull cell also gives
                                // "". Every other database is added as a child on the licensee's
                                // server.
                                for (int j = 0; j < dtChild.Rows.Count; j++)
                                {
                                    if (!string.IsNullOrEmpty(dtChild.Rows[j]["DBName"].ToString()))
                                    {
                                        dbFiglio = new DatabaseInfo();
                                        dbFiglio.Database = dtChild.Rows[j]["DBName"].ToString();
                                        dbFiglio.DatabaseType = dtChild.Rows[j]["ApplicationType"].ToString();
                                        dbFiglio.Server = dbPadre.Server;

                                        // The Parent link is what Backup later writes as each
                                        // child set's DESCRIPTION.
                                        dbFiglio.Parent = dbPadre;

                                        // Aggiungo il child database all'intero del List<DatabaseInfo>
                                        ListDatabase.Add(dbFiglio);
                                    }
                                }
                            }
                            // Aggiunta in modalità di lavoro aziendale delle sole command e storico documenti
                            if (backUpType == BackupType.Aziendale)
                            {
                                // Scorro all'interno dei risultati della chiamata per visualizzare i nome del DB aziendale
                                for (int j = 0; j < dtChild.Rows.Count; j++)
                                {
                                    // Verifico se il nome del database è uguale a quello della azineda
                                    if (!string.IsNullOrEmpty(dtChild.Rows[j]["DBName"].ToString()) && dtChild.Rows[j]["DBName"].ToString() == company)
                                    {
                                        // Only a database whose name equals company exactly is
                                        // taken. If no licensee holds it, nothing is added and the
                                        // method returns false.
                                        dbFiglio = new DatabaseInfo();
                                        dbFiglio.Database = dtChild.Rows[j]["DBName"].ToString();
                                        dbFiglio.DatabaseType = dtChild.Rows[j]["ApplicationType"].ToString();
                                        dbFiglio.Server = dbPadre.Server;

                                        dbFiglio.Parent = dbPadre;

                                        // Aggiungo il child database all'intero del List<DatabaseInfo>
                                        ListDatabase.Add(dbFiglio);
                                    }
                                }
                            }

                            // Adds the Ortems databases linked to eSigip applications of this
                            // licensee; rows gathered for earlier licensees are cleared first, so
                            // they are not added again under this one.
                            dtOrtemsChild.Clear();
                            ManageOrtemsDatabase(conReader, dtChild, ref dtOrtemsChild, backUpType, company);

                            // Each row left by ManageOrtemsDatabase becomes a child entry tagged
                            // with its ApplicationType, on the licensee's server.
                            for (int p = 0; p < dtOrtemsChild.Rows.Count; p++)
                            {
                                dbFiglio = new DatabaseInfo();
                                dbFiglio.Database = dtOrtemsChild.Rows[p]["DBName"].ToString();
                                dbFiglio.DatabaseType = dtOrtemsChild.Rows[p]["ApplicationType"].ToString();
                                dbFiglio.Server = dbPadre.Server;

                                dbFiglio.Parent = dbPadre;

                                // Aggiungo il child database all'intero del List<DatabaseInfo>
                                ListDatabase.Add(dbFiglio);
                            }
                        }
                    }
                }

                // An empty result counts as failure even without an exception; for example, a
                // Licenziatario run naming a code absent from FW_Licensors.
                if (ListDatabase.Count == 0)
                    return false;
                return true;
            }
            catch (Exception fex)
            {
                errorMessage.Append(fex.Message);
                return false;
            }
            finally
            {
                // Close and Dispose also accept a reader that the try block already closed.
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                cmd.Dispose();
                if (conReader != null)
                    SqlUtil.DisconnectSQLServer(ref conReader);
            }
        }

        /// <summary>
        /// Aggiungo ai database da elaborare anche quelli relativi ad un ambiente Ortems
        /// </summary>
        private static void ManageOrtemsDatabase(OleDbConnection con, DataTable dtAppl, ref DataTable dtOrtems, BackupType backUpType, string companyDb)
        {
            // For each dtAppl row whose ApplicationType is "eSigip" and whose DBName names an
            // existing database, appends up to three rows read from that database's eSigipOrtems
            // table, then prunes them. The connection's default database is left on the last
            // eSigip database, so callers must switch before their next unqualified query.
            StringBuilder strSql = new StringBuilder();
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader reader = null;


            // Controlli per l'utilizzo del modulo Ortems
            for (int i = 0; i < dtAppl.Rows.Count; i++)
            {
                // DataRow indexers return DBNull rather than null for empty cells, so
                // Convert.ToString yields "" for them and the type comparison below fails.
                object applicationTypeObj = dtAppl.Rows[i]["ApplicationType"];
                if (applicationTypeObj != null)
                {
                    String sApplicationType = Convert.ToString(applicationTypeObj);
                    // CompareTo uses the current culture and is case-sensitive, so "ESIGIP" does
                    // not qualify.
                    if (sApplicationType.CompareTo("eSigip") == 0)
                    {
                        object dbNameObj = dtAppl.Rows[i]["DBName"];
                        if (dbNameObj != null)
                        {
                            string sDBName = Convert.ToString(dbNameObj);

                            // Starts true and is cleared when the name is empty, when the database
                            // is absent on the server, or, for Aziendale backups, when the name
                            // differs from companyDb. For example, Aziendale with companyDb "AZ01"
                            // skips an application whose DBName is "AZ02".
                            bool bExistDatabase = true;
                            if (sDBName != null && sDBName.Length > 0)
                            {
                                if (!SqlUtil.ExistDatabase(con, sDBName))
                                    bExistDatabase = false;
                            }
                            else
                                bExistDatabase = false;

                            if (backUpType == BackupType.Aziendale && sDBName != null && sDBName != companyDb)
                            {
                                bExistDatabase = false;
                            }

                            if (bExistDatabase) // Se il database esiste vado a leggermi il nome di tutti database relativi
                            // alla gestione Ortems block Query per recuperare le info senza agganciare il campo in DB
                            {
                                // Three TOP 1 selects, one for each of EnvName, DBUsrName and
                                // ConfName in eSigipOrtems, produce rows with the same aliases as
                                // the application queries. UNION also merges identical rows, so
                                // the result has at most three rows.
                                strSql = new StringBuilder();

                                // Prendo il nome del database di ambiente Ortems
                                strSql.Append("SELECT TOP 1 EnvName AS ApplicationCode, ");
                                strSql.Append(" EnvName AS CompanyCode, ");
                                strSql.Append(" 'Database tecnico di Ortems' AS CompanyDescription, ");
                                strSql.Append(" EnvName AS DBName, ");
                                strSql.Append(" '' AS ECompanyCodeLink, ");
                                strSql.Append(" 'Ortems' AS ApplicationType, ");
                                strSql.Append(" 'Database tecnico di Ortems' AS ApplicationDescription, ");
                                strSql.Append(" EnvName AS ApplicationDBName ");
                                strSql.Append(" FROM eSigipOrtems ");
                                strSql.Append(" UNION ");
                                // Prendo il nome del database del modulo di Documenti di Ortems
                                strSql.Append("SELECT TOP 1 DBUsrName AS ApplicationCode, ");
                                strSql.Append(" DBUsrName AS CompanyCode, ");
                                strSql.Append(" 'Database utenti di Ortems' AS CompanyDescription, ");
                                strSql.Append(" DBUsrName AS DBName, ");
                                strSql.Append(" '' AS ECompanyCodeLink, ");
                                strSql.Append(" 'Ortems' AS ApplicationType, ");
                                strSql.Append(" 'Database utenti di Ortems' AS ApplicationDescription, ");
                                strSql.Append(" DBUsrName AS ApplicationDBName ");
                                strSql.Append(" FROM eSigipOrtems ");
                                strSql.Append(" UNION ");
                                // Prendo il nome del database delle configurazioni di Ortems
                                strSql.Append("SELECT TOP 1 ConfName AS ApplicationCode, ");
                                strSql.Append(" ConfName AS CompanyCode, ");
                                strSql.Append(" 'Database utenti di Ortems' AS CompanyDescription, ");
                                strSql.Append(" ConfName AS DBName, ");
                                strSql.Append(" '' AS ECompanyCodeLink, ");
                                strSql.Append(" 'Ortems' AS ApplicationType, ");
                                strSql.Append(" 'Database utenti di Ortems' AS ApplicationDescription, ");
                                strSql.Append(" ConfName AS ApplicationDBName ");
                                strSql.Append(" FROM eSigipOrtems ");

                                // Cambio DB di default della connessione
                                con.ChangeDatabase(sDBName);
                                // eSigipOrtems is named without a database, so the connection was
                                // switched to the eSigip database just before this command.
                                cmd.Connection = con;
                                cmd.CommandTimeout = 0;
                                cmd.CommandText = strSql.ToString();
                                reader = cmd.ExecuteReader();

                                // Load appends to whatever dtOrtems already holds. Rows from
                                // earlier eSigip applications in dtAppl therefore stay and are
                                // checked again by the loop below.
                                dtOrtems.Load(reader);
                                reader.Close();
                                reader.Dispose();

                                if (dtOrtems.Rows != null)
                                {
                                    bool confIsPresent = false;
                                    bool dbUserIsPresent = false;
                                    // nColSize tracks the live row count. Delete followed by
                                    // AcceptChanges removes the row at j at once and shifts later
                                    // rows down, so j and nColSize both step back to revisit the
                                    // same index.
                                    int nColSize = dtOrtems.Rows.Count;
                                    for (int j = 0; j < nColSize; j++)
                                    {
                                        // CompanyCode holds a database name read from
                                        // eSigipOrtems; rows naming a database that does not exist
                                        // on the server are dropped.
                                        sDBName = dtOrtems.Rows[j]["CompanyCode"].ToString();

                                        if (SqlUtil.ExistDatabase(con, sDBName))
                                        {
                                            // IndexOf > 0 needs "CONF" after the first character:
                                            // "PRD_CONF" (index 4) counts, but "CONF01" (index 0)
                                            // does not. The first matching row is kept and later
                                            // matches are deleted.
                                            if ((sDBName != null && sDBName.Length > 0) &&
                                                (sDBName.IndexOf("CONF") > 0))
                                            {
                                                if (confIsPresent == false)
                                                    confIsPresent = true;
                                                else
                                                {
                                                    dtOrtems.Rows[j].Delete();
                                                    dtOrtems.AcceptChanges();
                                                    nColSize--; j--;
                                                }
                                            }

                                            // The same keep-first rule applies to names containing
                                            // "DBUSR" after the first character, such as
                                            // "X_DBUSR".
                                            if ((sDBName != null && sDBName.Length > 0) &&
                                                (sDBName.IndexOf("DBUSR") > 0))
                                            {
                                                if (dbUserIsPresent == false)
                                                    dbUserIsPresent = true;
                                                else
                                                {
                                                    dtOrtems.Rows[j].Delete();
                                                    dtOrtems.AcceptChanges();
                                                    nColSize--; j--;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            dtOrtems.Rows[j].Delete();
                                            dtOrtems.AcceptChanges();
                                            nColSize--; j--;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Legge la versione del DB Framework
        /// </summary>
        public static Version GetALRILIXFrameworkVersion(OleDbConnection conn, string dbALRILIXFramework)
        {
            // Returns the newest FW_VERSION entry, the first row by version_date descending,
            // parsed as a Version. It returns null when the connection is not open or the value is
            // not a string, for example when there is no row (ExecuteScalar gives null) or the
            // value is NULL (DBNull).
            Version alrilixFrameworkVersion = null;
            if (conn.State == ConnectionState.Open)
            {
                OleDbCommand cmd = new OleDbCommand();

                string strSql = "";

                strSql += " select	version \r\n";
                strSql += " from	FW_VERSION \r\n";
                strSql += " order by version_date desc \r\n";

                // Side effect: the connection's default database stays on dbALRILIXFramework after
                // this call.
                conn.ChangeDatabase(dbALRILIXFramework);
                cmd.Connection = conn;
                cmd.CommandTimeout = 0;
                cmd.CommandText = strSql;

                object scObj = cmd.ExecuteScalar();
                if (scObj is String)
                {
                    alrilixFrameworkVersion = new Version((String)scObj);
                }
            }
            return alrilixFrameworkVersion;
        }

        /// <summary>
        /// Generazione del file di backup
        /// </summary>
        public static bool Backup(List<DatabaseInfo> ListDatabase, string User, string Password, bool bWinAut, string strFileBackup, bool bOverwriteBck, string typeBackup, string strFileLog, StringBuilder errorMessage)
        {
            // Counts the databases whose connection succeeded; it identifies the first set
            // written, which is the only one that may carry WITH INIT.
            int nFilePos = 0;
            // Set by the InfoMessage handler, by a failed connection or by a failed BACKUP. The
            // method returns its negation, so one failure makes the run false while the remaining
            // databases are still attempted.
            bool bError = false;
            string strSql = string.Empty;
            string sExceptionMsg = string.Empty;

            // Start the stopwatch
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // One SqlConnection and one command are reused for every database; the connection is
            // passed to SqlUtil.SqlConnetionServer for each entry and closed after each backup.
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();

            #region eventi sul server
            // Inizializzo le caratteristiche del Event Handler quando ricevo un'info dal server
            conn.InfoMessage += new SqlInfoMessageEventHandler(
                (object sender, SqlInfoMessageEventArgs e) =>
                    {
                        // Severities 11 to 16 are user errors, which SqlClient routes to this
                        // handler only while FireInfoMessageEventOnUserErrors is true; otherwise
                        // they arrive as the SqlException caught below. Lower severities, such as
                        // the progress messages that BACKUP prints, are logged as INFO.
                        foreach (SqlError err in e.Errors)
                        {
                            if ((err.Class >= 11 && err.Class <= 16))
                            {
                                bError = true;
                                errorMessage.Append("ERRORE: " + e.Message + " (" + err.Number.ToString() + ")");
                                WriteLog(strFileLog, "ERRO", e.Message + " (" + err.Number.ToString() + ")");
                            }
                            else
                            {
                                WriteLog(strFileLog, "INFO", e.Message);
                            }
                        }
                    });
            #endregion

            #region log
            // The header is written before the loop, so it appears even for an empty list. cmdLine
            // is empty, so the header rebuilds the launch parameters.
            WriteHeaderLog(strFileLog, typeBackup, string.Empty);
            #endregion

            #region ciclo sul elenco dei database da elaborare composto da padre e figli
            // Cicla sulla lista dei Database da elaborare all'interno del singolo processo
            foreach (DatabaseInfo dbInfo in ListDatabase)
            {
                //Cambio il messaggio informativo
                if (infoMsg != null)
                    infoMsg.Invoke("Backup database " + dbInfo.Database);
                #region log
                // errorMessage collects progress lines as well as errors, and each error write
                // below logs the whole accumulated text.
                errorMessage.Append("BACKUP database " + dbInfo.Database + " SERVER: " + dbInfo.Server);
                WriteLog(strFileLog, "INFO", "");
                WriteLog(strFileLog, "INFO", "Inizio operazione di Backup Database " + dbInfo.Database + ": " + SetTimeStamp());
                #endregion

                // Apro la connessione usando il server aggiornato e le informazioni del database
                if (!SqlUtil.SqlConnetionServer(ref conn, dbInfo.Server, User, Password, bWinAut, ref sExceptionMsg))
                {
                    // A failed connection marks the run as failed, but the loop continues.
                    // nFilePos is not advanced, so the next connected database may still get WITH
                    // INIT.
                    errorMessage.Append("ERRORE: durante la connessione a SQL Server (" + dbInfo.Server + ") - " + sExceptionMsg);
                    WriteLog(strFileLog, "ERRO", errorMessage.ToString());
                    bError = true;
                }
                else
                {
                    // Example with overwrite on, where session, framework and child all connect:
                    // they become set 1 (INIT, which drops the file's old sets), then sets 2 and 3
                    // (NOINIT, appended). These are the positions that Restore takes as nFilePos.
                    nFilePos++;
                    // Modifica della gestione del backup, inserimento della descrizione del DB Padre (Ragione Sociale, mediante DESCRIPTION) al
                    // interno della struttura del Backup
                    if (dbInfo.Parent != null)
                    {
                        // Entries with a Parent store the text Convert.ToString gives for the
                        // parent as the set DESCRIPTION. QuoteName brackets the database name, and
                        // SqlText doubles quotes so both values fit inside N'...' literals.
                        strSql = "backup database " + QuoteName(dbInfo.Database) + " to disk = " + SqlUtil.SQLFmt(strFileBackup);

                        if (bOverwriteBck && nFilePos == 1)
                            strSql += " with init, DESCRIPTION = N'" + SqlText(dbInfo.Parent) + "' ,NAME = N'" + SqlText(Program.productType) + "'";
                        else
                            // Non cancello i risultati precedenti, serve per le operazioni di ripristino
                            strSql += " with noinit, DESCRIPTION = N'" + SqlText(dbInfo.Parent) + "' ,NAME = N'" + SqlText(Program.productType) + "'";
                    }
                    else
                    {
                        // Entries without a Parent get WITH INIT only when they are the first set
                        // written with overwrite on. Otherwise no WITH clause is added, and SQL
                        // Server's default, NOINIT, appends the set without a NAME.
                        strSql = "backup database " + QuoteName(dbInfo.Database) + " to disk = " + SqlUtil.SQLFmt(strFileBackup);

                        if (bOverwriteBck && nFilePos == 1)
                            strSql += " with init ,NAME = N'" + SqlText(Program.productType) + "'";
                    }

                    // CommandTimeout 0 removes the client-side limit, because a backup can run far
                    // past the default timeout.
                    cmd.Connection = conn;
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = strSql;
                    #region log
                    WriteLog(strFileLog, "INFO", "Comando eseguito: " + strSql);
                    #endregion
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (SqlException err)
                    {
                        // A failed BACKUP is recorded and the loop moves on to the next database.
                        bError = true;
                        errorMessage.Append("ERRORE: durante il backup del database " + dbInfo.Database + " - " + err.Message);
                        WriteLog(strFileLog, "ERRO", errorMessage.ToString());
                    }
                    // The connection is closed after every entry because the next entry may be on
                    // another licensee's server.
                    conn.Close();
                    conn.FireInfoMessageEventOnUserErrors = false;
                }
            }
            #endregion

            #region log
            // The final status and the summary in errorMessage are produced only when a callback
            // is registered; the footer and timing lines are always logged.
            if (infoMsg != null)
            {
                if (bError)
                {
                    infoMsg.Invoke("Backup terminato con errori");
                    errorMessage.Append("BACKUP terminato con ERRORI");
                }
                else
                {
                    infoMsg.Invoke("Backup terminato con successo in " + strFileBackup);
                    errorMessage.Append("BACKUP terminato con successo in " + strFileBackup);
                }
            }
            WriteFooterLog(strFileLog);
            #endregion

            // Stop the stopwatch
            sw.Stop();

            // Write result.
            TimeSpan ts = sw.Elapsed;
            // Example: 1 h 2 min 3.456 s prints "01:02:03.45". Hours excludes whole days, so a run
            // longer than 24 hours wraps around.
            string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
            WriteLog(strFileLog, "INFO", "Tempo totale esecuzione operazione di Backup: " + elapsedTime);
            WriteLog(strFileLog, "INFO", "*********************************************************************************");

            return !bError;
        }

        /// <summary>
        /// Racchiude il nome di un database tra parentesi quadre
        /// </summary>
        private static string QuoteName(string name)
        {
            // Doubling ] keeps the closing bracket as the only end of the identifier: "a]b"
            // becomes "[a]]b]", and null gives "[]".
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Raddoppia gli apici di un valore da inserire in un testo SQL
        /// </summary>
        private static string SqlText(object value)
        {
            // Doubling single quotes lets the value sit inside an N'...' literal: "O'Neil" becomes
            // "O''Neil".
            string text = Convert.ToString(value);
            return text == null ? string.Empty : text.Replace("'", "''");
        }

        /// <summary>
        /// Ripristino di un database dal file di backup
        /// </summary>
        public static bool Restore(OleDbConnection con,
                                    string strFileBackup,
                                    string strDatabase,
                                    int nFilePos,
                                    string strPathServer,
                                    StringBuilder errorMessage)
        {
            // Restores set nFilePos of strFileBackup as strDatabase, moves every file into
            // strPathServer, then sets a recovery target on newer servers. con must be open, and
            // the file path is read by the server, not by this process.
            string strSql = "";
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader reader = null;
            List<string> listDataLogic = new List<string>();
            List<string> listDataPhysical = new List<string>();
            List<string> listLogLogic = new List<string>();
            List<string> listLogPhysical = new List<string>();

            try
            {
                // Imposto la stringa di caricamento dati
                strSql = "RESTORE FILELISTONLY FROM DISK = " + SqlUtil.SQLFmt(strFileBackup) + " WITH FILE = " + nFilePos.ToString();
                // FILELISTONLY lists the files of the chosen set. Its Type column is "D" for data
                // files, and every other type is grouped with the log files.
                cmd.Connection = con;
                cmd.CommandTimeout = 0;
                cmd.CommandText = strSql;
                reader = cmd.ExecuteReader();


                if (reader.HasRows)
                {
                    // Lettura dati
                    while (reader.Read())
                    {
                        if (reader["Type"].ToString() == "D")
                        {
                            listDataLogic.Add(reader["LogicalName"].ToString());
                            listDataPhysical.Add(reader["PhysicalName"].ToString());
                        }
                        else
                        {
                            listLogLogic.Add(reader["LogicalName"].ToString());
                            listLogPhysical.Add(reader["PhysicalName"].ToString());
                        }
                    }
                }
                else
                {
                    // No rows means the set or the file could not be read; the query is included
                    // in the message for diagnosis.
                    errorMessage.Append("Impossibile leggere i file di backup (" + strSql + ")");
                    return false;
                }
                // The reader must be closed before the same connection runs the RESTORE.
                reader.Close();

                // Compongo la query per restore database
                if (strPathServer.Substring(strPathServer.Length - 1) != "\\")
                    strPathServer += "\\";

                // REPLACE overwrites an existing database of that name, RECOVERY brings it online,
                // and each file keeps its name but moves to strPathServer. For example,
                // PhysicalName "C:\Old\Sales.mdf" with strPathServer "D:\Data" becomes
                // "D:\Data\Sales.mdf".
                strSql = "restore database " + QuoteName(strDatabase) + " from disk = " + SqlUtil.SQLFmt(strFileBackup) +
                        " with file = " + nFilePos.ToString() + ", nounload, recovery, replace ";

                // The logical-name and physical-name lists were filled together, so index i pairs
                // each logical name with its own physical file.
                for (int i = 0; i < listDataLogic.Count; i++)
                    strSql = strSql + ", move " + SqlUtil.SQLFmt(listDataLogic[i]) + " to " +
                        SqlUtil.SQLFmt(strPathServer + Path.GetFileName(listDataPhysical[i]));

                for (int j = 0; j < listLogLogic.Count; j++)
                    strSql = strSql + ", move " + SqlUtil.SQLFmt(listLogLogic[j]) + " to " +
                        SqlUtil.SQLFmt(strPathServer + Path.GetFileName(listLogPhysical[j]));

                cmd.Connection = con;
                cmd.CommandTimeout = 0;
                cmd.CommandText = strSql;
                cmd.ExecuteNonQuery();

                // Dopo il restore, con SQL Server versione 13.x o successiva imposto il parametro
                // per evitare recovery differita se non c'è traffico
                // (tutto in una unica query per evitare problemi col SQL)
                strSql = " IF (select left(cast(SERVERPROPERTY('productversion') as varchar),2)) >= '13' " +
                         "ALTER DATABASE " + QuoteName(strDatabase) + " SET TARGET_RECOVERY_TIME = 60 SECONDS ";
                // The version check and the ALTER run as one batch. The version's first two
                // characters are compared as text; for example, "15.0.2000.5" gives "15", which is
                // >= "13".
                cmd.CommandText = strSql;
                cmd.ExecuteNonQuery();
                // True only after both statements succeed. An exception from the ALTER after a
                // completed restore still returns false with its message.
                return true;
            }
            catch (Exception fex)
            {
                errorMessage.Append(fex.Message);
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Elenco dei set di backup contenuti nel file di backup (posizione, database, descrizione)
        /// </summary>
        public static DataTable ReadBackupSets(OleDbConnection con, string strFileBackup, StringBuilder errorMessage)
        {
            // RESTORE HEADERONLY returns one row per backup set in the file. Its Position column
            // is the set number that Restore expects, and BackupDescription holds what Backup
            // wrote from the parent entry.
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader reader = null;
            DataTable dtSets = new DataTable();

            try
            {
                cmd.Connection = con;
                cmd.CommandTimeout = 0;
                cmd.CommandText = "RESTORE HEADERONLY FROM DISK = ?";
                // The path is passed as a positional ? parameter. On error the empty table is
                // returned, with the message in errorMessage.
                cmd.Parameters.AddWithValue("@file", strFileBackup);
                reader = cmd.ExecuteReader();
                dtSets.Load(reader);
                return dtSets;
            }
            catch (Exception fex)
            {
                errorMessage.Append(fex.Message);
                return dtSets;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Legge il path di default per database in un SQL Server
        /// </summary>
        public static string GetServerDefaultDataPath(OleDbConnection con)
        {
            // Reads the instance's DefaultData setting through xp_instance_regread. When the value
            // is absent or the read fails, it falls back to the folder of master's data file.
            string strSql = "";
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader reader = null;
            string strPath = "";

            try
            {
                // Imposto la stringa di caricamento dati
                strSql = "exec master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE',N'Software\\Microsoft\\MSSQLServer\\MSSQLServer',N'DefaultData'";

                cmd.Connection = con;
                cmd.CommandTimeout = 0;
                cmd.CommandText = strSql;
                reader = cmd.ExecuteReader();

                // The procedure returns Value and Data columns, and Data holds the path. When the
                // setting does not exist no row comes back, and the else branch uses the fallback.
                if (reader.HasRows && reader.Read())
                {
                    // Aggiusto il path se necessario
                    strPath = reader["Data"].ToString().Trim();
                    // An empty Data value makes Substring(-1) throw; the catch then uses master's
                    // folder instead.
                    if (strPath.Substring(strPath.Length - 1) != "\\")
                        strPath += "\\";

                    return strPath;
                }
                else
                {
                    // Leggo il path dal databse master
                    reader.Close();
                    // The reader is closed first because GetDBPathName runs a new query on the
                    // same connection.
                    return GetDBPathName(con, "master");
                }
            }
            catch
            {
                // Leggo il path dal databse master; the registry reader is closed first, since the
                // fallback query runs on the same connection.
                if (reader != null)
                    reader.Close();
                return GetDBPathName(con, "master");
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Verifica se una specifica esiste sul server
        /// </summary>
        public static bool ExistServerFile(OleDbConnection con, string strDir)
        {
            // xp_fileexist returns one row whose first column is 1 when the path is an existing
            // file; a directory gives 0 there. Any error counts as not found.
            string strSql = "";
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader reader = null;

            try
            {
                // Imposto la stringa di verifica
                strSql = "exec master.dbo.xp_fileexist " + SqlUtil.SQLFmt(strDir);

                cmd.Connection = con;
                cmd.CommandTimeout = 0;
                cmd.CommandText = strSql;
                reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    // Lettura dati
                    if (reader.Read() && reader[0].ToString() == "1")
                        return true;
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Verifica se una dir esiste sul server
        /// </summary>
        public static bool ExistServerDir(OleDbConnection con, string strDir)
        {
            // Uses the same procedure as ExistServerFile but reads the second column, which is 1
            // when the path is an existing directory.
            string strSql = "";
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader reader = null;

            try
            {
                // Imposto la stringa di verifica
                strSql = "exec master.dbo.xp_fileexist " + SqlUtil.SQLFmt(strDir);

                cmd.Connection = con;
                cmd.CommandTimeout = 0;
                cmd.CommandText = strSql;
                reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    // Lettura dati
                    if (reader.Read() && reader[1].ToString() == "1")
                        return true;
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Legge il path del database
        /// </summary>
        public static string GetDBPathName(OleDbConnection con, String strDatabase)
        {
            string strFile = "";
            string strPath = "";

            // Ricava il nome completo di file
            strFile = GetDBFileName(con, strDatabase);
            // Example: "C:\MSSQL\DATA\master.mdf" gives "C:\MSSQL\DATA" plus a backslash. A file
            // in a drive root gives "C:\", which already ends with the separator.
            if (strFile.Length > 0)
            {
                // Estraggo il path
                strPath = Path.GetDirectoryName(strFile);

                // Sistemo il path (SQL non mette il backslash)
                if (strPath.Substring(strPath.Length - 1) != "\\")
                    strPath += "\\";

                return strPath;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Legge il nome del file del database
        /// </summary>
        public static string GetDBFileName(OleDbConnection con, String strDatabase)
        {
            // sysdatabases.filename is the path of the database's primary data file; a missing
            // database or any error gives "" instead of an exception.
            string strSql = "";
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader reader = null;

            try
            {
                // Imposto la stringa di caricamento dati
                strSql = "select filename from master.dbo.sysdatabases where name = " + SqlUtil.SQLFmt(strDatabase);
                cmd.Connection = con;
                cmd.CommandTimeout = 0;
                cmd.CommandText = strSql;
                reader = cmd.ExecuteReader();

                if (reader.HasRows && reader.Read())
                {
                    // Lettura dati
                    return reader["filename"].ToString().Trim();
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return "";
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Verifica se il file specificato esiste
        /// </summary>
        public static bool CheckServerFileExist(OleDbConnection con, string strFile, StringBuilder errorMessage)
        {
            // Unlike ExistServerFile, this appends a reason to errorMessage and scans every
            // returned row for a first column of 1.
            string strSql = "";
            OleDbCommand cmd = new OleDbCommand();
            OleDbDataReader reader = null;

            try
            {
                strSql = "exec master.dbo.xp_fileexist " + SqlUtil.SQLFmt(strFile);

                cmd.Connection = con;
                cmd.CommandText = strSql;
                cmd.CommandTimeout = 0;
                reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    // Lettura dati
                    while (reader.Read())
                        if (reader[0].ToString() == "1")
                            return true;
                }

                // Reached both when no row came back and when no row had 1 in the first column.
                errorMessage.Append("File non trovato sul server.");
                return false;
            }
            catch (Exception fex)
            {
                errorMessage.Append(fex.Message);
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                cmd.Dispose();
            }
        }

        #region metodi ESAFRAMEWORK
        /// <summary>
        /// Read the product name (Release) in app.config file <add key="Product" value="*****"/>
        /// </summary>
        public static string ProductType()
        {
            // AppSettings returns null for a missing "Product" key, so callers can get null as
            // well as ""; the catch covers configuration errors.
            string strReturn = string.Empty;
            try
            {
                strReturn = ConfigurationManager.AppSettings["Product"];

            }
            catch
            {
                strReturn = string.Empty;
            }

            return strReturn;
        }
        /// <summary>
        /// metodo per la lettura dell'opzione nel file app.config sul tipo di formatto per 
        /// le date nominazione dei backup
        /// es. FileNameType="A" (default) --> es.  BackupRestoreDatabase_2007_03_09_14_54.bak
        /// FileNameType="W"  --> es. BackupRestoreDatabase_2007_03_09.Wxxx .bak
        /// FileNameType="D"  --> es. BackupRestoreDatabase_2007_03_09.Dxxx .bak
        /// </summary>
        public static BackupNameType BackUpFileNameType()
        {
            // Only exact "A", "W" or "D" map to a type. A missing, lowercase or other value, or a
            // configuration error, leaves Auto.
            BackupNameType backupType = BackupNameType.Auto;
            try
            {
                string typeBackup = ConfigurationManager.AppSettings["FileNameType"];
                if (!string.IsNullOrEmpty(typeBackup))
                {
                    if (typeBackup.CompareTo("A") == 0)
                        backupType = BackupNameType.Auto;
                    else if (typeBackup.CompareTo("W") == 0)
                        backupType = BackupNameType.Week;
                    else if (typeBackup.CompareTo("D") == 0)
                        backupType = BackupNameType.Daily;
                }
            }
            catch { }

            return backupType;
        }

        /// <summary>
        /// Assegna il nome della macchina in esecuzione
        /// </summary>
        private static string GetMachineName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Treats the server as local when its host part, before any backslash and instance name,
        /// equals this machine's name ignoring case. For example, "PC01\SQLEXPRESS" on PC01 is
        /// local, while "." or "localhost" compare as different names and count as remote.
        /// </summary>
        public static bool IsRemoteBackup(string server)
        {
            string[] instServerName = server.Split('\\');
            string servername = instServerName[0];

            return !(servername.ToUpper().CompareTo(GetMachineName().ToUpper()) == 0);
        }

        /// <summary>
        /// Each line is "timestamp type message". The file is created first when CheckLogFile
        /// reports it missing, and strFileBackup here names the log file, not the backup.
        /// </summary>
        public static void WriteLog(string strFileBackup, string type, string message)
        {
            if (!logManagement.CheckLogFile(strFileBackup))
            {
                srwLog = logManagement.CreateLogFile(strFileBackup);
            }

            logManagement.WriteLogFile(tw, strFileBackup, SetTimeStamp() + " " + type + " " + message);
        }

        private static string SetTimeStamp()
        {
            // Uses the current culture's date and time format, so log timestamps vary with the
            // machine's regional settings.
            return DateTime.Now.ToString();
        }

        /// <summary>
        /// Header del file di Log.
        /// </summary>
        public static void WriteHeaderLog(string backupRestoreLog, string typeBackup, string cmdLine)
        {
            // Builds the header from Program's settings: ArgumentUser, when given, replaces
            // Program.User, and the -D folder is ArgumentDirBck or else the log file's own folder.
            string sUser = Program.User;
            string currentTypeBackup = Program.ArgumentTypeBck;

            string strDirLog = string.Empty;

            WriteLog(backupRestoreLog, "INFO", "*********************************************************************************");
            // WriteLog creates the log file on the first of these calls when it does not exist
            // yet.
            WriteLog(backupRestoreLog, "INFO", "Inizio operazione di Backup: " + SetTimeStamp());

            if (!string.IsNullOrEmpty(Program.ArgumentUser)) //argument user
            {
                sUser = Program.ArgumentUser;
            }

            if (!string.IsNullOrEmpty(Program.ArgumentDirBck))
            {
                strDirLog = Program.ArgumentDirBck;
            }
            else
                strDirLog = Path.GetDirectoryName(backupRestoreLog);

            // With no cmdLine the launch line is rebuilt, for example "-SSRV01 -Uadmin -DC:\Logs
            // -B" followed by typeBackup; otherwise cmdLine is logged as given.
            if (string.IsNullOrEmpty(cmdLine))
                WriteLog(backupRestoreLog, "INFO", "Parametri di lancio: -S" + Program.ArgumentServer + " -U" + sUser + " -D" + strDirLog + " -B" + typeBackup);
            else
                WriteLog(backupRestoreLog, "INFO", "Parametri di lancio: " + cmdLine);
            WriteLog(backupRestoreLog, "INFO", "Server: " + Program.ArgumentServer);
            WriteLog(backupRestoreLog, "INFO", "Tipo autenticazione: User-Password (Sql Server)");
            WriteLog(backupRestoreLog, "INFO", "Tipo Backup richiesto: " + currentTypeBackup);
        }

        /// <summary>
        /// Footer del file di Log.
        /// </summary>
        public static void WriteFooterLog(string backupRestoreLog)
        {
            // A blank INFO line first separates the footer from the last database's entries.
            WriteLog(backupRestoreLog, "INFO", "");
            WriteLog(backupRestoreLog, "INFO", "Fine operazione di Backup: " + SetTimeStamp());
        }

        /// <summary>
        /// Scrittura di un blocco di testo nelle output LOg in caso di richiesta di Help (-?)
        /// </summary>
        public static void WriteInfoLog(string backupRestoreLog)
        {
            // Splitting on both CR and LF with RemoveEmptyEntries gives one log line per help
            // line; without it, each CRLF would leave an empty item.
            foreach (string rowText in Program.ShowTextualHelp().ToString().Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                WriteLog(backupRestoreLog, "INFO", rowText);
        }
        #endregion
    }
}
