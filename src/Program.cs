using System;
using System.Text;
using System.Windows.Forms;
using System.Data.OleDb;
using System.IO;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Xml;
using System.Security;
using System.Collections.Generic;
using System.ComponentModel;

namespace BelriVel.BackupRestoreDatabase
{
    public static class Program
    {
        #region Constants and Variables
        /// <summary>
        /// Il valore di default per l'utenza di accesso ai Prodotti installati è eFiscaliDB
        /// </summary>
        public const string DEFAULT_EFISCALI_LOGIN = "eFiscaliDB";

        /// <summary>
        /// Il valore di default per la Password di accesso ai Prodotti installati
        /// </summary>
        public const string DEFAULT_EFISCALI_PWD = "<DEFAULT_PASSWORD>";

        /// <summary>
        /// Il valore di default utilizzato per la stringa di connessione è ESASession.
        /// </summary>
        public const string DEFAULT_ESASESSION = "ESASession";

        /// <summary>
        /// Il valore di default utilizzato per ESAFramework è ESAFramework.
        /// </summary>
        public const string DEFAULT_ESAFRAMEWORK = "ESAFramework";

        public const string DEFAULT_ESIGIP = "eSigip"; //RQ per installazioni eSigip #12495

        /// <summary>
        /// ArgumentServer viene valorizzata a seconda del valore del parametro "-S" passato a linea di comando
        /// </summary>
        public static string ArgumentServer = string.Empty;

        /// <summary>
        /// ArgumentUser viene valorizzata a seconda del valore del parametro "-U" passato a linea di comando
        /// </summary>
        public static string ArgumentUser = string.Empty;

        /// <summary>
        /// ArgumentPassword viene valorizzata a seconda del valore del parametro "-P" passato a linea di comando
        /// </summary>
        public static string ArgumentPassword = string.Empty;

        /// <summary>
        /// ArgumentBoolWinAut viene valorizzata se il parametro "-E" viene passato a linea di comando
        /// </summary>
        public static bool ArgumentBoolWinAut = false;

        /// <summary>
        /// ArgumentDatabase viene valorizzata a seconda del valore del parametro "-L" passato a linea di comando
        /// </summary>
        public static string ArgumentDatabase = string.Empty;

        /// <summary>
        /// ArgumentDirBck viene valorizzata a seconda del valore del parametro "-D" passato a linea di comando
        /// </summary>
        public static string ArgumentDirBck = string.Empty;

        /// <summary>
        /// ArgumentDirLog viene valorizzata a seconda del valore del parametro "-G" passato a linea di comando
        /// </summary>
        public static string ArgumentDirLog = string.Empty;

        /// <summary>
        /// ArgumentOverwriteBck viene valorizzata a seconda del valore del parametro "-O" passato a linea di comando
        /// </summary>
        public static string ArgumentOverwriteBck = string.Empty;

        /// <summary>
        /// ArgumentSessionDb viene valorizzata a seconda del valore del parametro "-N" passato a linea di comando
        /// </summary>
        public static string ArgumentSessionDb = string.Empty;

        /// <summary>
        /// ArgumentTypeBck viene valorizzata a seconda del valore del parametro "-B" passato a linea di comando
        /// </summary>
        public static string ArgumentTypeBck = string.Empty;

        /// <summary>
        /// Legge il server memorizzato
        /// </summary>
        public static string RegDBServer = string.Empty;

        /// <summary>
        /// Legge il database di sessione memorizzato
        /// </summary>
        public static string DBSessioni = string.Empty;

        /// <summary>
        /// Legge il server utilizzato per fare il Backup/Restore
        /// </summary>
        public static string Server = string.Empty;

        /// <summary>
        /// Legge l'autenticazione utilizzata per il Backup/Restore
        /// </summary>
        public static bool bWinAut = false;

        /// <summary>
        /// Memorizza il valore dell'utente del DB
        /// </summary>
        public static string User = string.Empty;

        /// <summary>
        /// Memorizza il valore della password del DB
        /// </summary>
        public static string Password = string.Empty;

        /// <summary>
        /// Memorizza se occorre sovrascrivere il file Backup
        /// </summary>
        public static bool OverwriteBck = true;

        /// <summary>
        /// Memorizza il nome del database di sessione e lo inizializza con ESASession. Il valore della variabile viene impostato dalla lettura sul file di configurazione di eSigip.
        /// </summary>
        public static string SessionDb = DEFAULT_ESASESSION;

        /// <summary>
        /// Memorizza se esiste la tabella DataConnection nel database di sessione. Il valore viene impostato dalla funzione SessionData.LocateDatabase.
        /// </summary>
        public static bool existsSession = false;

        /// <summary>
        /// Memorizza il tipo del prodotto
        /// </summary>
        public static string productType = string.Empty;

        /// <summary>
        /// Memorizza in che modo creare il nome del file di backup
        /// </summary>
        public static BackupNameType backUpFileNameType = BackupNameType.Auto;
        #endregion

        /// <summary>
        /// Punto di ingresso principale dell'applicazione.
        /// </summary>
        [STAThread]
        static void Main(String[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            //recupero il tipo prodotto (efiscali o esigip)
            productType = BackupRestore.ProductType();
            backUpFileNameType = BackupRestore.BackUpFileNameType();

            string strCommandLine = GetCommandLine();
            // Any non-blank text after the executable name selects unattended mode; with no
            // arguments the login window opens instead.
            bool bCommandLine = (!string.IsNullOrEmpty(strCommandLine) && !string.IsNullOrWhiteSpace(strCommandLine));

            #region Punto di ingresso se viene avviata l'applicazione standard
            if (!bCommandLine)
            {
                //CARICO NOME DATABASE DI SESSIONE DA FILE DI CONFIGURAZIONE.
                // A seconda del prodotto il file di configurazione può essere eSigip.exe.config o eFiscali_3.exe.config
                StringBuilder errMessage = new StringBuilder();
                // Interactive mode stops before the login window when the session database name
                // cannot be read from the product configuration.
                if (!GetDBESASession(errMessage))
                {
                    System.Windows.Forms.MessageBox.Show(errMessage.ToString(), "Backup e Restore Archivi", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                SessionDb = DBSessioni;
                OpenVisualLoginForm();
                return;
            }
            #endregion

            // InternalMain reads the command line again itself; args is used there only for the
            // option check.
            InternalMain(args);
        }

        private static void InternalMain(String[] args)
        {
            #region Inizializiamo le Variabili

            StringBuilder errMessage = new StringBuilder();
            BackupType typeBackup = BackupType.NonImpostato;

            string strCommandLine = GetCommandLine();

            #endregion

            #region Invocazione Automatica

            // la stringa di commanda non può essere vuota in quanto nel parametro Main è già
            // presente gli argomenti passati per backup automatico

            if (CheckHelpCommandLine(strCommandLine) == false)
            {
                // A help request shows the help box and ends without writing a log or running a
                // backup.
                Application.Exit(); //ANNULLIAMO OPERAZIONE
                return;
            }

            SetParametersByCommandLine(strCommandLine);
            typeBackup = DecodeArgumentTypeBackup();

            #endregion

            #region VERIFICHE PARAMETRI IN LINEA DI COMANDO

            //Ricava i nomi dei file di LOG Completo 
            string backupRestoreLog = GetLogFileNameFull(typeBackup, null, null);

            //verifica lo scrivibilità del file di log del backup
            if (AccessFileWrite(backupRestoreLog, errMessage) == false)
            {
                // Without a writable log there is nowhere to record the outcome, so the run stops
                // here.
                ManageStandardError(GetDescriptionFromEnumValue(typeBackup), strCommandLine, backupRestoreLog, errMessage);
                Application.Exit(); //ANNULLIAMO OPERAZIONE
                return;
            }

            //1) CARICO NOME DATABASE DI SESSIONE DA FILE DI CONFIGURAZIONE.
            if (GetDBESASession(errMessage) == false)
            {
                // A missing session database name is logged but does not stop the run; -N can
                // still supply it later.
                ManageStandardError(GetDescriptionFromEnumValue(typeBackup), strCommandLine, backupRestoreLog, errMessage);
            }

            //CONTROLLO PARAMETRI. I - Parametri in input non riconosciuti
            if (strCommandLine.Length > 0)
            {
                // Options are checked only after SetParametersByCommandLine has already parsed
                // them, so values from unknown options are ignored rather than used.
                if (OptionControl.VerifyBackUpArguments(args, errMessage) == true)
                {
                    //scrivo il log di errore
                    ManageStandardError(GetDescriptionFromEnumValue(typeBackup), strCommandLine, backupRestoreLog, errMessage);

                    #region chiudo l'applicazione correttamente

                    Application.Exit();

                    #endregion

                    return;
                }
            }

            //CONTROLLO PARAMETRI. II - Controllo del nome del Database passati a linea di comando
            if (ArgumentServer.Length > 0)
            {
                // A connection is tested only when -S comes with either -U or -E; otherwise Server
                // and the credentials keep the values read from configuration.
                if ((ArgumentUser.Length > 0) || ArgumentBoolWinAut)
                {
                    if (SqlUtil.TestConnection(ArgumentServer, ArgumentUser, ArgumentPassword, ArgumentBoolWinAut, true, errMessage))
                    {
                        Server = ArgumentServer;
                        bWinAut = ArgumentBoolWinAut;
                        User = ArgumentUser;
                        Password = ArgumentPassword;
                    }
                    else
                    {
                        //scrivo il log di errore
                        errMessage.Append("Errore in fase di connessione.");
                        ManageStandardError(GetDescriptionFromEnumValue(typeBackup), strCommandLine, backupRestoreLog, errMessage);

                        #region chiudo l'applicazione correttamente

                        Application.Exit();

                        #endregion

                        return;
                    }
                }
            }

            //CONTROLLO PARAMETRI. III - Controllo la directory di LOG
            if (ArgumentDirLog.Length > 0)
            {
                // GetDirectoryName on a path that already ends in a backslash returns the folder
                // itself, so this checks the folder given with -G, not its parent.
                string parentDirLog = Path.GetDirectoryName(ArgumentDirLog);
                // A bare "\\" means the path reduced to a drive root without a drive letter, which
                // is rejected.
                if (!(Directory.Exists(parentDirLog)) || parentDirLog == "\\")
                {
                    errMessage.Append("La directory di LOG indicata non è valida/esistente. Valore passato: " + parentDirLog);
                    ManageStandardError(GetDescriptionFromEnumValue(typeBackup), strCommandLine, backupRestoreLog, errMessage);

                    #region chiudo l'applicazione correttamente

                    Application.Exit();

                    #endregion

                    return;
                }
            }

            //CONTROLLO PARAMETRI. IV - Controllo la directory di BACKUP
            if (ArgumentDirBck.Length > 0 && !(BackupRestore.IsRemoteBackup(Server)))
            {
                String parentDirBck = Path.GetDirectoryName(ArgumentDirBck);
                if (!(Directory.Exists(parentDirBck)) || parentDirBck == "\\")
                {
                    errMessage.Append("La directory di BACKUP indicata non è valida/esistente. Valore passato: " + parentDirBck);
                    ManageStandardError(GetDescriptionFromEnumValue(typeBackup), strCommandLine, backupRestoreLog, errMessage);

                    #region chiudo l'applicazione correttamente

                    Application.Exit();

                    #endregion

                    return;
                }
            }

            //CONTROLLO PARAMETRI. V - Controllo del nome del Database di sessione passati a linea di comando
            if (ArgumentSessionDb.Length > 0)
            {
                OleDbConnection dbConn = new OleDbConnection();
                // If the connection fails, the -N check is skipped silently and the run continues.
                if (SqlUtil.ConnectSQLServer(ref dbConn, ArgumentServer, ArgumentUser, ArgumentPassword, ArgumentBoolWinAut, errMessage))
                {
                    if (SqlUtil.ExistDatabase(dbConn, ArgumentSessionDb) == false)
                    {
                        SqlUtil.DisconnectSQLServer(ref dbConn);
                        errMessage.Append("Database di sessione indicato nel parametro -N inesistente.");

                        //scrivo il log di errore
                        ManageStandardError(GetDescriptionFromEnumValue(typeBackup), strCommandLine, backupRestoreLog, errMessage);

                        #region chiudo l'applicazione correttamente

                        Application.Exit();

                        #endregion

                        return;
                    }
                    SqlUtil.DisconnectSQLServer(ref dbConn);
                }
            }

            // -N takes precedence over the session database read from the configuration file.
            String tmpDbSession = String.Empty;
            if (ArgumentSessionDb.Length > 0)
            {
                tmpDbSession = ArgumentSessionDb;
            }
            else
            {
                tmpDbSession = DBSessioni;
            }

            #endregion

            #region Controllo e preparazione nome del file di Backup

            string completeBackupFileName;
            String lic = String.Empty;
            String cDb = String.Empty;

            switch (typeBackup)
            {
                #region NonImpostato
                case BackupType.NonImpostato:
                    errMessage.Append("Non è stato indicato il tipo di backup nel parametro -B.");

                    //scrivo il log di errore
                    ManageStandardError(GetDescriptionFromEnumValue(typeBackup), strCommandLine, backupRestoreLog, errMessage);

                    #region chiudo l'applicazione correttamente

                    Application.Exit();

                    #endregion

                    return;
                #endregion
                #region Backup Completo, Licenziatario e Aziendale
                case BackupType.Completo:
                case BackupType.Licenziatario:
                case BackupType.Aziendale:
                    #region LICENZIATARIO
                    // A licensee backup needs the licensee code in -L; without it there is nothing
                    // to select.
                    if ((typeBackup == BackupType.Licenziatario) && (ArgumentDatabase == string.Empty))
                    {
                        errMessage.Append("Non è stato indicato il licenziatario nel parametro -L.");

                        //scrivo il log di errore
                        ManageStandardError(GetDescriptionFromEnumValue(typeBackup), strCommandLine, backupRestoreLog, errMessage);

                        #region chiudo l'applicazione correttamente

                        Application.Exit();

                        #endregion

                        return;
                    }

                    if ((typeBackup == BackupType.Licenziatario) && (ArgumentDatabase.Length > 0))
                    {
                        lic = ArgumentDatabase;
                        if (SqlUtil.VerifyLicensorDb(ArgumentServer, ArgumentUser, ArgumentPassword, tmpDbSession, ArgumentBoolWinAut, lic, errMessage) == false)
                        {
                            errMessage.Append("Licenziatario indicato nel parametro -L inesistente.");

                            //scrivo il log di errore
                            ManageStandardError(GetDescriptionFromEnumValue(typeBackup), strCommandLine, backupRestoreLog, errMessage);

                            #region chiudo l'applicazione correttamente

                            Application.Exit();

                            #endregion

                            return;
                        }
                    }
                    #endregion
                    #region AZIENDALE
                    // A company backup reuses -L for the company database name.
                    if ((typeBackup == BackupType.Aziendale) && (ArgumentDatabase == string.Empty))
                    {
                        errMessage.Append("Non è stato indicato il database aziendale nel parametro -L.");

                        //scrivo il log di errore
                        ManageStandardError(GetDescriptionFromEnumValue(typeBackup), strCommandLine, backupRestoreLog, errMessage);

                        #region chiudo l'applicazione correttamente

                        Application.Exit();

                        #endregion

                        return;
                    }

                    if ((typeBackup == BackupType.Aziendale) && (ArgumentDatabase.Length > 0))
                    {
                        cDb = ArgumentDatabase;
                        if (!SqlUtil.VerifyCompanyDb(ArgumentServer, ArgumentUser, ArgumentPassword, cDb, ArgumentBoolWinAut, errMessage))
                        {
                            errMessage.Append("Database aziendale indicato nel parametro -L inesistente.");

                            //scrivo il log di errore
                            ManageStandardError(GetDescriptionFromEnumValue(typeBackup), strCommandLine, backupRestoreLog, errMessage);

                            #region chiudo l'applicazione correttamente

                            Application.Exit();

                            #endregion

                            return;
                        }
                    }
                    #endregion

                    #region preparazione del nome del database di backup

                    if (!string.IsNullOrEmpty(strCommandLine))
                    {
                        if (ArgumentSessionDb.Length > 0)
                        {
                            tmpDbSession = ArgumentSessionDb;
                        }
                        else
                        {
                            tmpDbSession = DBSessioni;
                        }

                        //creo il nome prefisso
                        if (typeBackup == BackupType.Aziendale)
                        {
                            OleDbDataReader dr = BackupRestore.ReadLicensor(ArgumentServer, ArgumentUser, ArgumentPassword, tmpDbSession, ArgumentBoolWinAut, errMessage);
                            if (dr != null)
                            {
                                if (dr.HasRows)
                                {
                                    // If several rows come back, the last code read wins; with
                                    // none, lic stays empty and the file name carries no licensee
                                    // part.
                                    while (dr.Read())
                                    {
                                        lic = dr["Code"].ToString();
                                    }//end while
                                }//end if
                                // Closing the reader also closes the connection behind it.
                                dr.Close();
                            }//end if

                        }//end if
                    }

                    // With -D empty, Path.Combine returns just the file name, so the backup file
                    // is relative to the server's default location.
                    completeBackupFileName = GetBackUpFileNameFull(typeBackup, lic, cDb);

                    #endregion
                    break;
                #endregion
                #region default
                default:
                    errMessage.Append("Il tipo backup richiesto non è valido");

                    //scrivo il log di errore
                    ManageStandardError(GetDescriptionFromEnumValue(typeBackup), strCommandLine, backupRestoreLog, errMessage);

                    #region chiudo l'applicazione correttamente

                    Application.Exit();

                    #endregion

                    return;
                #endregion
            }//end switch

            #endregion

            #region Backup del file

            // RegDBServer keeps the server from configuration before -S overrides it.
            RegDBServer = Server;
            // The two assignments keep ArgumentServer and Server equal after this point, whichever
            // one was set.
            if (ArgumentServer.Length == 0)
            {
                ArgumentServer = Server;
            }
            else
            {
                Server = ArgumentServer;
            }

            SessionDb = DBSessioni;
            if (!string.IsNullOrEmpty(ArgumentSessionDb))
            {
                SessionDb = ArgumentSessionDb;
            }

            try
            {
                List<DatabaseInfo> dbList = new List<DatabaseInfo>();
                // User, Password and bWinAut are still the configuration defaults unless the
                // connection test above succeeded with -U or -E.
                BackupRestore.GetAvailableDatabaseList(Server, User, Password, SessionDb, bWinAut, typeBackup, lic, cDb, out dbList, errMessage);

                #region ESEGUO OPERAZIONE DI BACKUP
                if (!BackupRestore.Backup(dbList, User, Password, bWinAut, completeBackupFileName, OverwriteBck, GetDescriptionFromEnumValue(typeBackup), backupRestoreLog, errMessage))
                {
                    errMessage.Append("Errore durante il backup dei database.");
                    //scrivo il log di errore
                    ManageStandardError(GetDescriptionFromEnumValue(typeBackup), strCommandLine, backupRestoreLog, errMessage);

                    #region chiudo l'applicazione correttamente

                    Application.Exit();

                    #endregion
                }
                else
                {
                    #region chiudo l'applicazione correttamente

                    Application.Exit();

                    #endregion

                }//end if
                #endregion
                
            }
            catch
            {
                errMessage.Append("Errore durante il backup automatico.");
                //scrivo il log di errore
                ManageStandardError(GetDescriptionFromEnumValue(typeBackup), strCommandLine, backupRestoreLog, errMessage);

                #region chiudo l'applicazione correttamente

                Application.Exit();

                #endregion
            }
            finally
            {
                #region chiudo l'applicazione correttamente

                // Exit runs on every path, including after the explicit calls above; in unattended
                // mode no message loop is running, so returning from Main ends the process.
                Application.Exit();

                #endregion
            }
            #endregion

        }

        private static void OpenVisualLoginForm()
        {
            // apertura form maschera principale standard
            frmLogin frmLog = new frmLogin();
            // The main window is run only after a successful login; the login form is disposed
            // before the message loop starts.
            if (frmLog.ShowDialog() == DialogResult.OK)
            {
                frmLog.Dispose();

                frmMain frmMain = new frmMain();
                Application.Run(frmMain);
            }
            else
            {
                frmLog.Dispose();
            }
        }

        /// <summary>
        /// Decodifica la tipologia di Backup passata a linea di comando
        /// </summary>
        /// <returns>Restituisce il tipo di Backup</returns>
        private static BackupType DecodeArgumentTypeBackup()
        {
            BackupType typeBackup = BackupType.NonImpostato;

            if ((ArgumentTypeBck != null) && (ArgumentTypeBck.Length > 0))
            {
                // The comparison is case-sensitive: "-Bc" gives NonImpostato and the run stops
                // with the missing-type error.
                switch (ArgumentTypeBck)
                {
                    case "L":
                        typeBackup = BackupType.Licenziatario;
                        break;
                    case "C":
                        typeBackup = BackupType.Completo;
                        break;
                    case "A":
                        typeBackup = BackupType.Aziendale;
                        break;
                    default:
                        typeBackup = BackupType.NonImpostato;
                        break;
                }//end switch
            }//end if

            return typeBackup;
        }

        internal static string GetDescriptionFromEnumValue(Enum value)
        {
            // Indexing [0] needs a DescriptionAttribute on every BackupType member; a member
            // without one throws here instead of falling back to its name.
            DescriptionAttribute attribute = value.GetType()
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false)[0] as DescriptionAttribute;
            return attribute == null ? value.ToString() : attribute.Description;
        }

        /// <summary>
        /// Each error writes a complete header, error and footer block, so one log file can hold
        /// several runs appended one after another.
        /// </summary>
        private static void ManageStandardError(string strTypeBackUp, String strCommandLine, String backupRestoreLog, StringBuilder messageError)
        {
            BackupRestore.WriteHeaderLog(backupRestoreLog, strTypeBackUp, strCommandLine);
            BackupRestore.WriteLog(backupRestoreLog, "ERRO", messageError.ToString());
            BackupRestore.WriteLog(backupRestoreLog, "INFO", "");
            BackupRestore.WriteInfoLog(backupRestoreLog);
            BackupRestore.WriteFooterLog(backupRestoreLog);
        }

        private static Boolean AccessFileWrite(String fileToCheck, StringBuilder errMessage)
        {
            Boolean bRes = false;
            // Demand checks only code-access security permission, not NTFS rights on the file; an
            // actual write can still fail.
            FileIOPermission fw = new FileIOPermission(FileIOPermissionAccess.Write, fileToCheck);

            try
            {
                fw.Demand();
                bRes = true;
            }
            catch (SecurityException ex)
            {
                errMessage.AppendLine("Errore richiesta scrittura del file: " + fileToCheck + " Motivo: " + ex.Message);
                bRes = false;
            }

            return bRes;
        }

        #region PROCEDURE GETS
        private static Boolean GetDBESASession(StringBuilder errMessage)
        {
            bool bRes = true;
            String valueKey = String.Empty;
            String valueKeyName = String.Empty;

            // With a product type other than these two, the registry key stays empty and the
            // lookup fails with the "not found" message.
            if (productType == "EFISCALI")
            {
                //eFiscali
                valueKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\BelriVel\e/fiscali_3\";
                valueKeyName = "Path";
            }

            if (productType == "ESIGIP")
            {
                //RQ per installazioni eSigip #12495
                valueKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\BelriVel\e/sigip\";
                valueKeyName = "PercorsoInstallazione";
            }

            string dirInstallazione = GetRegistryKey(valueKey, valueKeyName);
            if (String.IsNullOrEmpty(dirInstallazione))
            {
                errMessage.Append("Impossibile recuperare il nome del database di sessione. Operazione annullata.");
                errMessage.Append("Directory di installazione del prodotto: " + productType + " non trovata nel registro di windows.");
                bRes = false;
            }

            // The configuration file is read only when the registry gave an installation folder.
            if (bRes && (productType == "ESIGIP"))
            {
                bRes = GetESigipSession(dirInstallazione);
            }

            if (bRes && (productType == "EFISCALI"))
            {
                bRes = GetEFiscaliSession(dirInstallazione);
            }

            if (bRes == false)
            {
                errMessage.Append("Impossibile recuperare il nome del database di sessione. Operazione annullata.");
                errMessage.Append("Nome del database di sessione del prodotto: " + productType + " non trovata nel file di configurazione.");
                return false;
            }

            return bRes;

        }
        #endregion

        #region PROCEDURE SET
        private static void SetParametersByCommandLine(String strCommandLine)
        {
            ArgumentServer = GetCommandLinePar(strCommandLine, "S");
            ArgumentUser = GetCommandLinePar(strCommandLine, "U");
            ArgumentPassword = GetCommandLinePar(strCommandLine, "P");
            ArgumentBoolWinAut = GetCommandLineParExist(strCommandLine, "E");
            ArgumentDirBck = GetCommandLinePar(strCommandLine, "D");
            ArgumentDirLog = GetCommandLinePar(strCommandLine, "G");
            ArgumentDatabase = GetCommandLinePar(strCommandLine, "L");
            ArgumentSessionDb = GetCommandLinePar(strCommandLine, "N");
            ArgumentOverwriteBck = GetCommandLinePar(strCommandLine, "O");
            ArgumentTypeBck = GetCommandLinePar(strCommandLine, "B");

            // Init
            OverwriteBck = (ArgumentOverwriteBck == "0") ? false : true;

            // Parsing
            ArgumentDirBck = ArgumentDirBck.Trim();
            // A trailing backslash is added so later code can append names by plain concatenation,
            // e.g. "c:\\backup" becomes "c:\\backup\\".
            if (ArgumentDirBck.Length > 0 && !ArgumentDirBck.EndsWith("\\")) 
                ArgumentDirBck += "\\";
            ArgumentDirLog = ArgumentDirLog.Trim();
            if (ArgumentDirLog.Length > 0 && !ArgumentDirLog.EndsWith("\\"))
                ArgumentDirLog += "\\";
        }
        #endregion

        #region PROCEDURE CHECK
        private static Boolean CheckHelpCommandLine(String strCommandLine)
        {
            Boolean rc = true;
            string strHelpArg = strCommandLine.Trim().ToUpper();
            // Help is recognised only when it is the whole command line, not mixed with other
            // options.
            if (strHelpArg == "?" || strHelpArg == "-?" || strHelpArg == "HELP" || strHelpArg == "-HELP")
            {
                System.Windows.Forms.MessageBox.Show(ShowTextualHelp().ToString(), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                rc = false;
            }
            return rc;
        }
        #endregion

        #region HELP
        /// <summary>
        /// Procedura di visualizzazione messaggio help di BackupRestoreDatabase.exe
        /// </summary>
        /// <see cref="CheckHelpCommandLine"/>
        public static StringBuilder ShowTextualHelp()
        {
            StringBuilder message = new StringBuilder();
            message.AppendLine("BackupRestore.exe");
            message.AppendLine("-S<Nome istanza SQL Server; Obbligatorio.>");
            message.AppendLine("-N<Nome database sessione (ES. ESASession); Default: file configurazione applicazione; Opzionale.>");
            message.AppendLine("-U<Nome utente; Obbligatorio.>");
            message.AppendLine("-P<Password; Obbligatorio>");
            message.AppendLine("-E<Usa autenticazione Windows; Opzionale.>");
            message.AppendLine("-D<Directory di backup; Obbligatorio.>");
            message.AppendLine("-G<Directory locale file di LOG; Default: %TEMP%\\LogBackupRestore; Opzionale.>");
            message.AppendLine("-B<tipo backup: C per completo; L per licenziatario; A per aziendale; Obbligatorio.>");
            message.AppendLine("-L<se -B=C parametro è opzionale; se -B=L passare il licenziatario; se -B=A passare il database aziendale>");
            message.AppendLine("-O<se 1 sovrascrive, se 0 non sovrascrive il backup esistente; default=1>");

            message.AppendLine("Esempi: ");
            message.AppendLine(" BackupRestore.exe -Snomeserver -E -BC -Dc:\\backup ");
            message.AppendLine(" BackupRestore.exe -Snomeserver -Usa -Ppwdsa -BC -Dc:\\backup ");
            message.AppendLine(" BackupRestore.exe -Snomeserver -Usa -Ppwdsa -NESASession -BC -Dc:\\backup ");
            message.AppendLine(" BackupRestore.exe -Snomeserver -Usa -Ppwdsa -BC -Dc:\\backup -Gc:\\temp ");
            message.AppendLine(" BackupRestore.exe -Snomeserver -Usa -Ppwdsa -BL -Dc:\\backup -LLICENZIATARIO_BASE ");
            message.AppendLine(" BackupRestore.exe -Snomeserver -Usa -Ppwdsa -BA -Dc:\\backup -Lesa3 ");
            message.AppendLine(" BackupRestore.exe -Snomeserver -Usa -Ppwdsa -BA -Dc:\\backup -Lesa3 -O1 ");
            return message;
        }
        #endregion

        #region FUNZIONI DI COMANDO

        /// <summary>
        /// Ritorna l'intera command-line, esclusa la parte iniziale relativa al processo
        /// lanciato attraverso la command-line.
        /// </summary>
        /// <returns>Stringa</returns>
        /// <remarks>
        /// Dalla documentazione:
        /// Ottiene la stringa di comando per il processo e compresi le vere e proprie
        /// variabili. Il formato del valore restituito è il seguente: 
        /// [exe][space][argument]
        /// Dove exe è il processo eseguibile, space è una spazio aggiunto automatico e 
        /// argument è una stringa contenente il resto della stringa di comando del processo. 
        /// Se aggiungiamo le due righe seguenti a un eseguibile .NET ed eseguiamo il processo dalla
        /// prompt dei comandi:
        ///
        /// Console.WriteLine(System.Environment.CommandLine);
        /// Console.ReadLine();
        /// 
        /// Quindi è possibile ottenere il seguente risultato, eseguendo lo stesso eseguibile da
        /// command-line con i parametri aggiunteivi:
        /// 
        /// "C:\app\MyApp.exe" "-sServer06" -nDatabase01 -uTecnico
        /// </remarks>
        private static string GetCommandLine()
        {
            bool inString = false;
            string strChar = "";

            //*** Get the entire command line
            string strCommandLine = System.Environment.CommandLine.Trim();

            //*** Remove the executable from the command line
            int n = 0;
            for (n = 0; n < strCommandLine.Length; n++)
            {
                strChar = strCommandLine.Substring(n, 1);
                // Quotes toggle so that an executable path with spaces, e.g. "C:\\Program
                // Files\\x.exe", is skipped as one token.
                if (strChar == "\"")
                {
                    inString = !inString;
                }
                else if (strChar == " " && !inString)
                {
                    // n stops at the first unquoted space; with no space it equals the length and
                    // the result is empty.
                    break;
                }
            }

            //*** Only keep the arguments
            strCommandLine = strCommandLine.Substring(n);

            //*** Trim any excess space characters before returning it
            return strCommandLine.Trim();
        }

        /// <summary>
        /// Controlla se esiste un parametro <see cref="par"/> all'interno dei parametri specificati
        /// sulla command-line <see cref="commandline"/>. Il valore passato all'interno di <see
        /// cref="par"/> può non essere dotato della sua parte iniziale che definisce il parametro
        /// passato per console se è valido uno dei seguenti caratteri: "-" "/" ; esempio: il valore
        /// di <see cref="par"/> può anche essere "sServer" oppure "-sServer" oppure "/sServer" e
        /// trovare sempre il parametro corretto.
        /// </summary>
        /// <param name="commandline">String</param>
        /// <param name="par">String</param>
        /// <returns>String</returns>
        private static string GetCommandLinePar(string commandline, string par)
        {
            bool bExist = false;
            return GetCommandLinePar(commandline, par, ref bExist);
        }

        /// <summary>
        /// Controlla l'esistenza di un parametro come nel caso della funzione <see
        /// cref="GetCommandLinePar(string, string, ref bool )"/>, ma ritornando il valore
        /// dell'esistenza del parametro piuttosto che il valore passato al parametro stesso. Ad
        /// esempio:
        /// 
        /// string server = "";
        /// string commandline = "-sServer01 -tMyDB -uTecnico2010";
        /// if ( GetCommandLinePar(commandline, "s") == false ) { MessageBox.Show("Non trovato il
        /// parametro 's'."); } else { server = GetCommandLinePar(commandline, "s"); }
        /// 
        /// Si può notare come il valore restituito dal metodo è il valore booleano che definisce
        /// presente o meno un parametro passato
        /// </summary>
        /// <param name="commandline">String</param>
        /// <param name="par">String</param>
        /// <returns>Boolean</returns>
        /// <remarks>
        /// Il valore di <see cref="par"/> si trova tra i valori possibili se esistono parametri con
        /// lettera uguale e maiuscole/minuscole differenti
        /// </remarks>
        private static bool GetCommandLineParExist(string commandline, string par)
        {
            bool bExist = false;
            GetCommandLinePar(commandline, par, ref bExist);
            return bExist;
        } //GetCommandLinePar

        /// <summary>
        /// Restituisce il valore passato al caratter specificato all'interno del valore <see
        /// cref="commandline"/> , ed è possibile misurare l'esistenza del parametro <see
        /// cref="par"/> passato al metodo stesso tramite la variabile <see cref="bExist"/> di
        /// output.
        /// </summary>
        /// <param name="commandline">String</param>
        /// <param name="par">String</param>
        /// <param name="bExist">Boolean</param>
        /// <returns>
        /// Se il metodo <see cref="GetCommandLineParExist(string, string)"/> viene utilizzato per
        /// controllare l'esistenza di un parametro, <see cref="GetCommandLinePar(string, string)"/>
        /// viene utilizzato per restituire il valore assegnato al parametro stesso.
        /// </returns>
        /// <remarks>
        /// Il valore di <see cref="par"/> si trova tra i valori possibili se esistono parametri con
        /// lettera uguale e maiuscole/minuscole differenti.
        /// </remarks>
        private static string GetCommandLinePar(string commandline, string par, ref bool bExist)
        {
            int n = 0;
            string strCurChar = "";
            bool bparChar = false;
            string strParam = "";
            bool inString = false;
            bool bIsChar = false;
            string strStoredParam = "";

            bExist = false;

            for (n = 0; n < commandline.Length; n++)
            {
                strCurChar = commandline.Substring(n, 1);
                if (strCurChar == "\"")
                {
                    // Quote characters only toggle the state and are never copied into a value, so
                    // -S"my server" yields my server.
                    inString = !inString;
                }
                else if (strCurChar == " " && !inString)
                {
                    bparChar = false;
                    bIsChar = false;
                    strStoredParam = "";
                }
                else
                {
                    // Either "-" or "/" starts an option, but only outside quotes and at the start
                    // of an argument; inside quotes or a value they are part of the value.
                    if (strCurChar == "-" || strCurChar == "/")
                    {
                        if (!inString && (n == 0 || commandline.Substring(n - 1, 1) == " "))
                        {
                            bparChar = true;
                            bIsChar = false;
                            strStoredParam = "";
                            continue;
                        }
                    }

                    if (bparChar && !bIsChar)
                    {
                        //*** Cerco fra i caratteri di comando per quello di mio interesse
                        strStoredParam += strCurChar;
                        // Matching is case-sensitive and built one character at a time, so par "S"
                        // does not match "-s", and a multi-letter name must match exactly.
                        bIsChar = (strStoredParam == par);
                        if (bIsChar)
                        {
                            bExist = true;
                            // Clearing here means that when an option is repeated the last
                            // occurrence wins.
                            strParam = ""; //*** Se no rimane il nome del server nella stringa
                        }
                    }
                    else if (bparChar)
                    {
                        if (bIsChar)
                        {
                            strParam += strCurChar;
                        }
                    }
                } //end if - if
            } //end for

            return strParam;
        } //end fnc _GetCommandLinePar

        /// <summary>
        /// Legge il valore di una Key partendo dal values name
        /// </summary>
        /// <param name="valueKey"></param>
        /// <param name="valueKeyName"></param>
        /// <returns></returns>
        private static string GetRegistryKey(string valueKey, string valueKeyName)
        {
            // A missing value returns the "" default; a missing key returns null. Either way the
            // caller's IsNullOrEmpty check catches it.
            return (String)Registry.GetValue(valueKey, valueKeyName, "");
        }//end func
        #endregion

        #region FUNZIONI G/S
        /// <summary>
        /// Riceve la cartella di installazione di eSigip e legge i valori della connessione Ad SQL
        /// </summary>
        /// <param name="eSigipInstallFolder"></param>
        public static bool GetESigipSession(string eSigipInstallFolder)
        {
            //variabili
            string exePathConfigFilePath = String.Empty;
            //creazione delle variabili xml folder specific
            String standardConfigFilePath = Path.Combine(eSigipInstallFolder + @"\bin\BelriVel.eSigip.Starter.exe.config");

            //verifica se standard file esiste
            if (File.Exists(standardConfigFilePath))
            {
                //create xml document
                XmlDocument config = new XmlDocument();
                config.Load(standardConfigFilePath);

                // The starter configuration only points to the real executable's configuration
                // file, where the connection values are kept.
                exePathConfigFilePath = ConfigUtility.GetKeyAppSettings(config);

                if (File.Exists(exePathConfigFilePath))
                {
                    //create exe xml document
                    XmlDocument exeConfig = new XmlDocument();
                    exeConfig.Load(exePathConfigFilePath);

                    //return the provider string
                    DBSessioni = ConfigUtility.FindKeyNode(exeConfig, "LoginSettings.DBSessione");
                    Server = ConfigUtility.FindKeyNode(exeConfig, "LoginSettings.DBServer");

                    return true;//ritornando false si esce dalla funzione
                }

                return false;
            }
            return false;
        }//end func

        /// <summary>
        /// Riceve la cartella di installazione di eFiscali e legge i valori della connessione Ad SQL
        /// </summary>
        /// <param name="eFiscaliInstallFolder"></param>
        public static bool GetEFiscaliSession(string eFiscaliInstallFolder)
        {
            //creazione delle variabili xml folder specific
            String exePathConfigFilePath = Path.Combine(eFiscaliInstallFolder + @"\eFiscali_3.exe.config");
            //verifica se standard file esiste
            if (File.Exists(exePathConfigFilePath))
            {
                //create xml document
                XmlDocument exeConfig = new XmlDocument();
                exeConfig.Load(exePathConfigFilePath);

                //return the provider string
                DBSessioni = ConfigUtility.FindKeyNode(exeConfig, "LoginSettings.DBSessione");
                Server = ConfigUtility.FindKeyNode(exeConfig, "LoginSettings.DBServer");

                return true;//ritornando false si esce dalla funzione
            }
            return false;
        }//end func
        #endregion

        #region funzioni di backup/restore

        /// <summary>
        /// Ritorna il nome del file di LOG utilizzato per il Backup
        /// </summary>
        /// <returns></returns>
        public static string GetLogFileName(BackupType typeBackUp, String lic, String cDb)
        {
            // The log shares the backup name's timestamp or day, e.g.
            // "BackupAuto#2020-01-31#08-05-09.log".
            return System.IO.Path.GetFileNameWithoutExtension(GetBackUpFileName(typeBackUp, lic, cDb)) + ".log";
        }

        /// <summary>
        /// Ritorna il nome completo del file di LOG utilizzato per il Backup
        /// </summary>
        /// <returns></returns>
        public static string GetLogFileNameFull(BackupType typeBackUp, String lic, String cDb)
        {
            string strFileNameFull = GetLogFileName(typeBackUp, lic, cDb);

            //preparo il percorso per memorizzare il log
            String baseDir = System.IO.Path.GetTempPath(); //RQ: esecuzione con utenza non dotata di permessi su directory TEMP
            // ArgumentDirLog ends with a backslash after parsing, which the concatenation below
            // relies on; without -G the temp path, which also ends in one, is used.
            if (ArgumentDirLog != null && Directory.Exists(ArgumentDirLog))
            {
                baseDir = ArgumentDirLog;
            }

            //verifica e creazione nuova cartella LogBackupRestore all'interno della cartella TEMP
            string parentFolder = baseDir + "LogBackupRestoreDatabase";
            if (!System.IO.Directory.Exists(parentFolder))
            {
                System.IO.Directory.CreateDirectory(parentFolder);
            }

            return System.IO.Path.Combine(parentFolder, strFileNameFull);
        }

        /// <summary>
        /// Ritorna il nome del file di Backup sulla base del tipo di backup da fare
        /// </summary>
        /// <param name="typeBackUp"></param>
        /// <returns></returns>
        private static string GetBackUpFileName(BackupType typeBackUp, String lic, String cDb)
        {
            string strFileName = String.Empty;
            switch (typeBackUp)
            {
                case BackupType.Completo:
                    strFileName = GetDefBackupFileName(null, null);
                    break;
                case BackupType.Licenziatario:
                    strFileName = GetDefBackupFileName(lic, null);
                    break;
                case BackupType.Aziendale:
                    strFileName = GetDefBackupFileName(lic, cDb);
                    break;
                case BackupType.NonImpostato:
                    strFileName = GetDefBackupFileName(null, null);
                    break;
            }

            return strFileName;
        }

        /// <summary>
        /// Ritorna il nome completo file dove verrà scritto il file di Backup
        /// </summary>
        /// <param name="typeBackUp">Indica il tipo di backup</param>
        /// <param name="lic">Indica il licenziatario da backuppare</param>
        /// <param name="cDb">Indica il database aziendale da backuppare</param>      
        /// <returns></returns>
        private static string GetBackUpFileNameFull(BackupType typeBackUp, String lic, String cDb)
        {
            string strFileName = GetBackUpFileName(typeBackUp, lic, cDb);
            return System.IO.Path.Combine(ArgumentDirBck, strFileName);
        }

        /// <summary>
        /// Ritorna il nome di default del file di backup
        /// </summary>
        /// <returns></returns>
        public static string GetDefBackupFileName(string licensor, string company)
        {
            string defBackupFileName = string.Empty;

            //prefisso per tutti i file di backup
            if (string.IsNullOrEmpty(licensor) && string.IsNullOrEmpty(company))
            {
                defBackupFileName = GetPrefixBackupFileName() + ".bck";
            }

            //prefisso per tutti i backup di un dato licenziatario
            if (!string.IsNullOrEmpty(licensor) && string.IsNullOrEmpty(company))
            {
                defBackupFileName = GetPrefixBackupFileName() + "#" + licensor + ".bck";
            }

            //prefisso per tutti i backup di un dato licenziatario/azienda
            if (!string.IsNullOrEmpty(licensor) && !string.IsNullOrEmpty(company))
            {
                // Licensee and company are joined with "#", e.g. "BackupDaily#LIC#esa3.bck".
                defBackupFileName = GetPrefixBackupFileName() + "#" + licensor + "#" + company + ".bck";
            }

            return defBackupFileName;
        }

        public static string GetPrefixBackupFileName()
        {
           string prefix = string.Empty;
           
            //prefisso per il file di backup
            switch (backUpFileNameType)
            {
                case BackupNameType.Auto:
                    // A new name every second, so automatic backups never overwrite each other.
                    prefix = "BackupAuto#" + DateTime.Now.ToString("yyyy-MM-dd#HH-mm-ss");
                    break;
                case BackupNameType.Week:
                    DayOfWeek dayofWeek = DateTime.Today.DayOfWeek;
                    // The English day name is used, e.g. "BackupMonday", so files rotate weekly
                    // and are overwritten after seven days.
                    prefix = "Backup" + dayofWeek;
                    break;
                case BackupNameType.Daily: //consente di sovrascrivere sempre lo stesso file
                    prefix = "BackupDaily";
                    break;
            }

            return prefix;
        }
        #endregion

    } //end class
} //end namespace
