using System;
using System.IO;

namespace BelriVel.BackupRestoreDatabase
{
    /// <summary>
    /// Classe di gestione del LOG
    /// </summary>
    public class LogManagement
    {
        /// <summary>
        /// Metodo di creazione del file di LOG
        /// </summary>
        /// <param name="nameFileLog">Percorso del file di LOG da creare</param>
        /// <returns>Restituisce il TextWriter per la scrittura del file di LOG</returns>
        internal StreamWriter CreateLogFile(String nameFileLog)
        {
            // The writer is closed before it is returned, so callers cannot write through it;
            // opening in append mode only makes sure the file exists without truncating it.
            StreamWriter textWriterLog = new StreamWriter(nameFileLog, true);
            textWriterLog.Close();
            return textWriterLog;
        }

        /// <summary>
        /// Scrive il file di LOG
        /// </summary>
        /// <param name="textWriterLog">Oggetto TextWriter per la scrittura del file di Log</param>
        /// <param name="fileLog">Percorso del file di Log</param>
        /// <param name="Message">Testo del messaggio da inserire nel file di Log</param>
        internal void WriteLogFile(TextWriter textWriterLog, String fileLog, String Message)
        {
            // The passed writer is replaced, not used: each call reopens the file in append mode
            // and closes it, so no handle stays open between messages.
            textWriterLog = File.AppendText(fileLog);
            textWriterLog.WriteLine(Message);
            textWriterLog.Close();
        }

        /// <summary>
        /// Metodo di controllo dell'esistenza del file di LOG
        /// </summary>
        /// <param name="fullPartsLog">Percorso del file di log</param>
        /// <returns>Restituisce True se il file di LOG esiste, segnala False in caso contrario</returns>
        internal Boolean CheckLogFile(String fullPartsLog)
        {
            if (File.Exists(fullPartsLog))
            {
                return true;
            }
            return false;
        }

    } //end
}
