/*
 * Stores descriptive strings for one database entry and links entries into a tree, where AddChild
 * both records the child and points the child's Parent back at this node.
 */
using System;
using System.Collections.Generic;

namespace BelriVel.BackupRestoreDatabase
{
	public class DatabaseInfo
	{
		private string database = String.Empty;
		private string codlic = String.Empty;
		private string ragsoc = String.Empty;
		private string server = String.Empty;
		private string dbsys = String.Empty;
		private string dbtype = String.Empty;

		/// <summary>
		/// Stays null until this node is passed to another node's AddChild.
		/// </summary>
		private DatabaseInfo parent;
		private List<DatabaseInfo> childs = new List<DatabaseInfo>();

		/// <summary>
		/// Duplicates are allowed, and the child is not removed from any earlier parent's list.
		/// </summary>
		public void AddChild(DatabaseInfo dbInfo)
		{
			childs.Add(dbInfo);
			dbInfo.Parent = this;
		}

		public DatabaseInfo Parent { get => parent; set => parent = value; }

		/// <summary>
		/// Assigning a new list here leaves the Parent of its items unchanged.
		/// </summary>
		public List<DatabaseInfo> Childs { get => childs; set => childs = value; }

		public String DatabaseType { get => dbtype; set => dbtype = value; }
		public String CodLic {get => codlic; set => codlic = value; }
		public String RagSoc {get => ragsoc; set => ragsoc = value; }
		public String Server {get => server; set => server = value; }
		public String Dbsys {get => dbsys; set => dbsys = value; }
		public String Database {get => database; set => database = value; }

        /// <summary>
        /// Shows only the database name, which is an empty string until set.
        /// </summary>
        public override string ToString()
        {
			return database;
		}
    }
}
