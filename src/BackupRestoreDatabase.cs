/*
 * Defines the choices for backup and restore: the scope a backup file covers, the scope a restore
 * applies to, and how a backup name is formed, each value carrying an Italian display label
 * through Description.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data.SqlClient;
using Microsoft.Win32;

namespace BelriVel.BackupRestoreDatabase
{
	/// <summary>
	/// Tipo del file di backup
	/// </summary>
	public enum BackupType
	{
		[Description("Completo")]
		Completo,
		[Description("Licenziatario")]
		Licenziatario,
		[Description("Aziendale")]
		Aziendale,
		[Description("Nullo")]
		NonImpostato,
	}
	/// <summary>
	/// Tipo di ripristino
	/// </summary>
	public enum RestoreType
	{
		[Description("Completo")]
		Completo,
		[Description("Licenziatario")]
		Licenziatario,
		[Description("Aziendale")]
		Aziendale,
		[Description("Nullo")]
		NonImpostato,
	}
	
	/// <summary>
	/// Unlike the two scope enums, this one has no unset value, so its default value, zero, is
	/// Auto.
	/// </summary>
	public enum BackupNameType
	{
		[Description("Automatico")]
		Auto,
		[Description("Settimanale")]
		Week,
		[Description("Giornaliero")]
		Daily,
	}
}
