using System;
using System.IO;

namespace braroRia.Lib.Debug.Journal
{
    /// <summary>
    /// Journal d'exécution : chaque événement est ajouté, daté, au fichier JournalExe.txt à côté du
    /// programme.
    /// </summary>
    public static class JournalExe
    {
        private static readonly object verrou = new object();

        public static void AddEvent(string evenement)
        {
            string fichier = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JournalExe.txt");
            lock (verrou)
            {
                File.AppendAllText(fichier, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " : " + evenement + Environment.NewLine);
            }
        }
    }
}
