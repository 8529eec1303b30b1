using System;
using System.Windows.Forms;

namespace UPDATER
{
    static class Program
    {
        /// <summary>
        /// Punto di ingresso principale per l'applicazione.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until the updater form closes; Application.Exit after a successful update
            // also returns here.
            Application.Run(new Updater());
        }
    }
}
