/*
 * Checks the console arguments of an automatic backup and returns true when any is rejected,
 * appending one message per rejected argument to the caller's builder. An argument passes when its
 * first two upper-cased characters name a known option or when it is exactly
 * BACKUPRESTOREDATABASE; "-F" gets its own message.
 */
using System;
using System.Text;

namespace BelriVel.BackupRestoreDatabase
{
    public static class OptionControl
    {
        /// <summary>
        /// Gestione delle opzioni in input
        /// </summary>
        /// <param name="args">Opzioni passate in console</param>
        /// <param name="errorMessage">Eventuale messaggio di errore</param>
        public static Boolean VerifyBackUpArguments(String[] args, StringBuilder errorMessage)
        {
            Boolean bError = false;

            for (int i = 0; i < args.Length; i++)
            {
                // Upper-casing lets "-s" match "-S".
                String strselArg = args[i].ToUpper();
                // Only the prefix is compared, so "-Sserver01" matches "-S"; a one-character
                // argument is compared whole and falls to default.
                switch (strselArg.Length >= 2 ? strselArg.Substring(0, 2) : strselArg)
                {
                    case "-S":
                        continue;
                    case "-U":
                        continue;
                    case "-P":
                        continue;
                    case "-E":
                        continue;
                    case "-D":
                        continue;
                    case "-L":
                        continue;
                    case "-N":
                        continue;
                    case "-O":
                        continue;
                    case "-B":
                        continue;
                    case "-G":
                        continue;
                    case "-F"://prev vers ritorna errore su opzione non più supportate
                        bError = true;
                        errorMessage.AppendLine("Attenzione: l'opzione inserita -F non è più supportata.");
                        continue;
                    default:
                        if (strselArg.CompareTo("BACKUPRESTOREDATABASE") == 0)
                        {
                            continue;
                        }
                        else
                        {
                            bError = true;
                            errorMessage.AppendLine("Attenzione: opzioni inserite non riconosciute.");
                            // This break leaves only the switch; the loop goes on, so two unknown
                            // arguments append two lines.
                            break;
                        }
                } //end select
            } //end for

            // True signals errors, not validity.
            return bError;
        }
    } //end
}
