/*
 * Sets up the app's local SQLite file and declares the row type of its one table.
 */
using System;
using System.IO;
using SQLite;

namespace App6.baza
{
    public class baza
    {
        /// <summary>
        /// The file sits under local application data, and kreiraj must run before any page opens
        /// it.
        /// </summary>
        public static string _pathToDatabase = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "App6", "baza.db3");

        public static void kreiraj()
        {
            // The folder is made first so that the connection can create the file inside it; the
            // call does nothing if the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(_pathToDatabase));
            var db = new SQLiteConnection(_pathToDatabase);
            // CreateTable keeps an existing table, so running this at each start preserves stored
            // rows.
            db.CreateTable<tblAllApps>();
            db.Close();
        }
    }

    public class tblAllApps
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string IDH { get; set; }
        public string Projekt { get; set; }
        public string description { get; set; }
        public string version { get; set; }
        public string Icon { get; set; }
        public string shortcut { get; set; }
        public string i_private { get; set; }
        public int storno { get; set; }
        public string xml { get; set; }
    }
}
