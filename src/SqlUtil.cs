/*
 * Wraps SQL Server administration over OLE DB, plus one SqlClient variant: opening and testing
 * connections, checking databases and logins, creating logins and database users, and running
 * commands in a chosen database. Most methods work on an already open OleDbConnection owned by the
 * caller, while TestConnection and VerifyCompanyDb open and close their own. Each opener builds
 * its connection string the same way, using either integrated security or a user id and password.
 * Most failures come back as false plus text in a StringBuilder or ref string, but ExistDatabase,
 * GetSQLServerVersionMajor and the opening steps of CreateLogin and CreateUserLogin let exceptions
 * propagate.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace BelriVel.BackupRestoreDatabase
{
	internal static class SqlUtil
	{
		/// <summary>
		/// Opens a short-lived connection, optionally reads the login name and sysadmin membership,
		/// then rejects servers whose major version is below 8. Error text is appended to
		/// errorMessage and false is returned, and the finally block closes the connection on every
		/// path, including the early returns.
		/// </summary>
		public static bool TestConnection(string strServer, string strUser, string strPwd, bool bWinAut, bool bCheckIfAdmin, System.Text.StringBuilder errorMessage)
		{
			OleDbConnection con = new OleDbConnection();
			OleDbCommand cmd = new OleDbCommand();
			OleDbDataReader rdr;
			string loginname = "";
			int dbversion = 0;
			bool check_if_admin = false;
			
			try
			{
				// With bWinAut set, the process's Windows identity is used and strUser and strPwd
				// are ignored.
				if (bWinAut)
					con.ConnectionString = "provider=sqloledb;data source=" + strServer + ";integrated security=sspi;";
				else
					con.ConnectionString = "provider=sqloledb;data source=" + strServer + ";user id=" + strUser + ";password=" + strPwd + ";"; 
				con.Open();
				
				/* 2007/06/12: Se l'utente ha deselezionato la spunta di controllo privilegi viene saltata questa parte */
				if (bCheckIfAdmin == true)
				{
					cmd.Connection = con;
					cmd.CommandTimeout = 0;
					// suser_sname gives the login the connection runs as, and is_srvrolemember
					// returns 1 when that login is in sysadmin.
					cmd.CommandText = "select suser_sname() loginname, is_srvrolemember('sysadmin') check_if_admin";
					
					rdr = cmd.ExecuteReader();
					if (rdr.HasRows)
						if (rdr.Read() == true)
						{
							loginname = rdr["loginname"].ToString();
							check_if_admin = (int)rdr["check_if_admin"] == 1;
						}
					rdr.Close();
					rdr.Dispose();
				}
				
				// The version check comes before the stored admin result is acted on, so an
				// unsupported version is reported instead of missing privileges when both apply.
				dbversion = SqlUtil.GetSQLServerVersionMajor(con);
				if (dbversion < 8)
				{
					errorMessage.Append("Versione di SQL Server non supportata (" + dbversion.ToString() + ").");
					return false;
				}
				
				/* 2007/06/12: Se l'utente ha deselezionato la spunta di controllo privilegi viene saltata questa parte */
				if (bCheckIfAdmin == true)
					if (check_if_admin == false)
					{
						errorMessage.Append("L'utente " + loginname + " non è amministratore di SQL Server.");
						return false;
					}
					
				return true;
			}
			catch (Exception ex)
			{
				errorMessage.Append(ex.Message);
				return false;
			}
			finally
			{
				con.Close();
			}
		}
		
		/// <summary>
		/// Reuses the caller's connection object, which stays open on success. An open connection
		/// is closed first because ConnectionString cannot be changed while the connection is open.
		/// </summary>
		public static bool ConnectSQLServer(ref OleDbConnection con, string strServer, string strUser, string strPwd, bool bWinAut, System.Text.StringBuilder errorMessage)
		{
			try
			{
				/* se la connessione è già aperta la chiudo */
				if (con.State == ConnectionState.Open)
					con.Close();
				
				/* apro la nuova connessione */
				if (bWinAut)
					con.ConnectionString = "provider=sqloledb;data source=" + strServer + ";integrated security=sspi;";
				else
					con.ConnectionString = "provider=sqloledb;data source=" + strServer + ";user id=" + strUser + ";password=" + strPwd + ";";
				con.Open();
				return true;
			}
			catch (Exception e)
			{
				errorMessage.Append(e.Message);
				return false;
			}
		}
		/* 2009/12/10 */
		public static bool SqlConnetionServer(ref SqlConnection con, string strServer, string strUser, string strPwd, bool bWinAut, ref string strErrMsg)
		{
			// Same steps as ConnectSQLServer but for SqlClient, whose connection string has no
			// provider keyword. The error message replaces strErrMsg instead of being appended.
			try
			{
				/* se la connessione è già aperta la chiudo */
				if (con.State == ConnectionState.Open)
					con.Close();
				
				/* apro la nuova connessione */
				if (bWinAut)
					con.ConnectionString = "data source=" + strServer + ";integrated security=sspi;";
				else
					con.ConnectionString = "data source=" + strServer + ";user id=" + strUser + ";password=" + strPwd + ";";
				// With this set, server errors of severity 16 or lower raise InfoMessage events
				// instead of throwing, so commands on this connection keep running past them.
				con.FireInfoMessageEventOnUserErrors = true;
				con.Open();
				return true;
			}
			catch (Exception e)
			{
				strErrMsg = e.Message;
				return false;
			}
		}

		public static void DisconnectSQLServer(ref OleDbConnection con)
		{
			con.Close();
			con.Dispose();
		}
		
		public static bool ExistDatabase(OleDbConnection con, string strDatabase)
		{
			OleDbCommand cmd = new OleDbCommand();
			
			cmd.Connection = con;
			cmd.CommandTimeout = 0;
			// Quotes in the name are doubled so it stays one SQL string literal, and the answer
			// depends only on whether any row comes back.
			cmd.CommandText = "select 1 from master.dbo.sysdatabases where name = '" + strDatabase.Replace("'", "''") + "'";
			
			OleDbDataReader rdr = cmd.ExecuteReader();
			if (rdr.HasRows == true)
			{
				rdr.Close();
				return true;
			}
			else
			{
				rdr.Close();
				return false;
			}
		}
		
		public static int GetSQLServerVersionMajor(OleDbConnection con)
		{
			OleDbCommand cmd = new OleDbCommand();
			int iResult = 0;
			
			cmd.Connection = con;
			cmd.CommandTimeout = 0;
			cmd.CommandText = "select (@@microsoftversion / 0x1000000) & 0xff AS [VersionMajor]";
			
			iResult = (int)cmd.ExecuteScalar();
			cmd.Dispose();
			return iResult;
		}

		/// <summary>
		/// Builds a SQL literal. DBNull, and any value whose text is empty, become the keyword
		/// null; everything else is quoted with embedded quotes doubled, so it's becomes 'it''s'
		/// and 5 becomes '5'.
		/// </summary>
		public static string SQLFmt(object objVal)
		{
			if (objVal == DBNull.Value || objVal.ToString() == "")
				return "null";
			else
				return "'" + objVal.ToString().Replace("'", "''") + "'";
		}
	
		/// <summary>
		/// Runs strSQL in strDatabase on the caller's connection. It switches database only when
		/// needed and switches back in finally, so the connection's current database is the same
		/// afterwards; errors are returned as text.
		/// </summary>
		public static bool ExecCommand(OleDbConnection con, string strDatabase, string strSQL, ref string strErrMsg)
		{
			string strSavedDatabase = "";
			bool bChangedDatabase = false;
			OleDbCommand cmd = new OleDbCommand();

			try
			{
				// The comparison is exact, so a name that differs only in case still causes a
				// switch and a switch back.
				if (con.Database != strDatabase)
				{
					strSavedDatabase = con.Database; 
					con.ChangeDatabase(strDatabase); 
					bChangedDatabase = true;
				}
				cmd.Connection = con;
				cmd.CommandTimeout = 0;
				cmd.CommandText = strSQL;
				cmd.ExecuteNonQuery();
				return true;
			}
			catch (OleDbException ex)
			{
				strErrMsg = ex.Message;
				return false;
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
				return false;
			}
			finally
			{
				cmd.Dispose();
				if (bChangedDatabase == true) 
					con.ChangeDatabase(strSavedDatabase);
			}
		}

		/// <summary>
		/// Any error, such as a closed connection, also yields false, so false doesn't tell absence
		/// apart from failure.
		/// </summary>
		public static bool ExistLogin(OleDbConnection con, string strLogin)
		{
			OleDbCommand cmd = new OleDbCommand();
			OleDbDataReader rdr = null;
			
			try
			{
				cmd.Connection = con;
				cmd.CommandTimeout = 0;
				cmd.CommandText = "select * from master.dbo.syslogins where name = '" + strLogin.Replace("'", "''") + "'";
				
				rdr = cmd.ExecuteReader();
				return rdr.HasRows;
			}
			catch
			{
				return false;
			}
			finally
			{
				if (rdr != null)
				{
					rdr.Close();
					rdr.Dispose();
				}
				cmd.Dispose();
			}
		}

		/// <summary>
		/// Ensures a SQL login with password strPwd exists: it creates the login when missing and
		/// otherwise resets its password, using stored procedures on major version 8 or lower and
		/// CREATE or ALTER LOGIN above, with password policy off. It then adds sysadmin, or tries
		/// to remove each listed fixed server role. Only failures of the create or alter step and
		/// of the sysadmin grant make it return false.
		/// </summary>
		public static bool CreateLogin(OleDbConnection con, string strLogin, string strPwd, bool bAdmin)
		{
			OleDbCommand cmd = new OleDbCommand();
			OleDbDataReader rdr;
			int iVersion = SqlUtil.GetSQLServerVersionMajor(con);
			bool bCompleted = true;
			bool loginExist = false;
			string quotedLogin = strLogin.Replace("'", "''");
			// Closing brackets are doubled because the newer statements put the name inside [ ]
			// instead of quotes.
			string bracketedLogin = strLogin.Replace("]", "]]");
			
			cmd.Connection = con;
			cmd.CommandTimeout = 0;
			cmd.CommandText = "select * from master.dbo.syslogins where name = '" + quotedLogin + "'";
				
			rdr = cmd.ExecuteReader();
			loginExist = rdr.HasRows;
			rdr.Close();
			rdr.Dispose();
	
			if (loginExist == false)
				if (iVersion <= 8)
					cmd.CommandText = "exec master.dbo.sp_addlogin '" + quotedLogin + "', '" + strPwd.Replace("'", "''") + "'";
				else
					cmd.CommandText = "create login [" + bracketedLogin + "] with password = '" + strPwd.Replace("'", "''") + "', check_policy = off";
			else
				if (iVersion <= 8)
					cmd.CommandText = "exec master.dbo.sp_password null, '" + strPwd.Replace("'", "''") + "', '" + quotedLogin + "'";
				else
					cmd.CommandText = "alter login [" + bracketedLogin + "] with password = '" + strPwd.Replace("'", "''") + "', check_policy = off";
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch
			{
				bCompleted = false;
			}

			if (bAdmin == true)
			{
				cmd.CommandText = "exec master.dbo.sp_addsrvrolemember '" + quotedLogin + "', 'sysadmin'";
				try
				{
					cmd.ExecuteNonQuery();
				}
				catch
				{
					bCompleted = false;
				}

			}
			else
			{
				// Each role is removed separately, so one failure doesn't stop the others. These
				// failures are ignored and don't affect the result.
				string[] roles = { "sysadmin", "securityadmin", "serveradmin", "setupadmin", "processadmin", "diskadmin", "dbcreator", "bulkadmin" };
				foreach (string role in roles)
				{
					cmd.CommandText = "exec master.dbo.sp_dropsrvrolemember '" + quotedLogin + "', '" + role + "'";
					try
					{
						cmd.ExecuteNonQuery();
					}
					catch
					{}
				}
			}
			
			return bCompleted;
		}
		
		/// <summary>
		/// In strDatabase, gives the database user named login access for the server login of the
		/// same name, then grants read on the FW tables and full rights on FW_Sessions. Every
		/// statement's failure is ignored, so reaching the end always returns true, after the
		/// previous database has been restored.
		/// </summary>
		public static bool CreateUserLogin(OleDbConnection con, string strDatabase)
		{
			OleDbCommand cmd = new OleDbCommand();
			OleDbDataReader rdr;
			int iVersion = SqlUtil.GetSQLServerVersionMajor(con);
			string databaseBackup = con.Database;
			bool loginExist = false;
			bool databaseChange = false;
			
			if (strDatabase != con.Database)
				databaseChange = true;
			
			if (databaseChange == true)
				con.ChangeDatabase(strDatabase);
			
			cmd.Connection = con;
			cmd.CommandTimeout = 0;
			// sysusers is read from the current database, which is why the switch above must
			// happen first.
			cmd.CommandText = "select * from sysusers where name = 'login'";
			
			rdr = cmd.ExecuteReader();
			loginExist = rdr.HasRows;
			rdr.Close();
			rdr.Dispose();

			if (loginExist == false)
				if (iVersion <= 8)
					cmd.CommandText = "exec sp_grantdbaccess login, login";
				else
					cmd.CommandText = "create user [login] for login [login] with default_schema = dbo";
			else
				cmd.CommandText = "exec sp_change_users_login 'update_one', 'login', 'login'";
			
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch
			{}
			
			cmd.CommandText = "grant select on FW_Licensors to login";
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch
			{}
			cmd.CommandText = "grant select on FW_UserLicensor to login";
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch
			{}
			cmd.CommandText = "grant select on FW_Companies to login";
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch
			{}
			cmd.CommandText = "grant select on FW_UsersCompanies to login";
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch
			{}
			cmd.CommandText = "grant select on FW_Users to login";		
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch
			{}
			cmd.CommandText = "grant all on FW_Sessions to login";		
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch
			{}
			cmd.CommandText = "grant select on FW_SessionLicensorConfigurations to login";		
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch
			{}
			cmd.CommandText = "grant select on FW_SessionConfigurations to login";		
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch
			{}
			
			if (databaseChange == true)
				con.ChangeDatabase(databaseBackup);
			
			return true;
		}
		/// <summary>
		/// Returns an open reader over the names of databases containing session, or the fixed
		/// pattern when session is null or empty, and the caller must close it. LIKE wildcards in
		/// session are not escaped, so an underscore matches any character. If execution fails,
		/// null is returned.
		/// </summary>
		public static OleDbDataReader ReadESession(OleDbConnection con, string session)
		{
			OleDbDataReader rdr = null; 
			OleDbCommand cmd = new OleDbCommand();
			
			try 
			{
				cmd.Connection = con;
				cmd.CommandTimeout = 0;
				if (!String.IsNullOrEmpty(session))
					cmd.CommandText = "select name from master.dbo.sysdatabases where name like '%" + session.Replace("'", "''") + "%'";
				else
					cmd.CommandText = "select name from master.dbo.sysdatabases where name like '%ALRILIXSession%'";
				rdr = cmd.ExecuteReader();
				return rdr;
			}
			catch
			{
				if (rdr != null)
				{
					rdr.Close();
					rdr.Dispose();
				}
				cmd.Dispose();
			}
			return rdr;
		}

		/// <summary>
		/// Reads every row from BackupRestore.ReadLicensor, even after a match, looking for a Code
		/// exactly equal to licensorDb with case counted. A null reader or an error gives false,
		/// and the error text is appended.
		/// </summary>
		public static bool VerifyLicensorDb(string server, string user, string pass, string sessionDb, bool winAut, string licensorDb, System.Text.StringBuilder errorMessage)
		{
			bool retValue = false;
			OleDbDataReader rdr = null;	
			try
			{
				rdr = BackupRestore.ReadLicensor(server, user, pass, sessionDb, winAut,  errorMessage);
				if (rdr != null)
				{
					if (rdr.HasRows==true)
					{
						while (rdr.Read())
						{
							if (licensorDb == rdr["Code"].ToString())
							{
								retValue = true;
							}
						}
					}
				}
			
			}
			catch (Exception e)
			{
				errorMessage.Append(e.Message);
			}
			finally
			{
				// Closing the reader also closes the connection that ReadLicensor opened for it.
				if (rdr != null)
					rdr.Close();
			}
			return retValue;
		}
		/// <summary>
		/// Verifica se il database aziendale esiste sul server
		/// </summary>
		/// <returns>il valore ritornato è true o false</returns>
		public static bool VerifyCompanyDb(string server, string user, string pass,  string companyDb, bool winAut,  System.Text.StringBuilder errorMessage)
		{
			// Opens its own connection, which the finally block always closes and disposes, even
			// when the connect fails and false is returned early.
			OleDbDataReader rdr = null;	// dati da servizi di framework
			bool retValue = false;  //valore di ritorno
			System.Text.StringBuilder sb = null;	//sql da eseguire
			OleDbConnection conn = new OleDbConnection(); 
			OleDbCommand cmd = new OleDbCommand();
			
			try 
			{
				
				/* Connessione al db server */
				if (SqlUtil.ConnectSQLServer(ref conn, server, user, pass, winAut, errorMessage) == false)
					return false;
				sb = new System.Text.StringBuilder();	
				
				sb.Append(" select\tname \r\n");
				sb.Append(" from\tmaster.dbo.sysdatabases \r\n");
				// A null companyDb concatenates as nothing, so the query then looks for an empty
				// name.
				sb.Append(" where   name = '" + (companyDb == null ? null : companyDb.Replace("'", "''")) + "'\r\n");
				
				cmd.Connection = conn;
				cmd.CommandTimeout = 0;
				cmd.CommandText = sb.ToString();
				rdr = cmd.ExecuteReader();
						
				if (rdr != null)
				{
					if (rdr.HasRows==true)
					{
						while (rdr.Read())
						{
							// This comparison counts case even where the server's collation may
							// not, so a returned row that differs only in case doesn't count as
							// found.
							if ((companyDb == rdr["Name"].ToString()))
							{
								retValue=true;
								return retValue;
							}
						}
					}
				
				}
			
			}
			catch ( Exception e) 
			{
				// log dell'eccezione
				errorMessage.Append(e.Message);
			}
			finally
			{
				if (rdr != null)
				{
					rdr.Close();
					rdr.Dispose();
				}
				cmd.Dispose();
				SqlUtil.DisconnectSQLServer(ref conn);
			}
			return retValue;
		}
		
	}
}
