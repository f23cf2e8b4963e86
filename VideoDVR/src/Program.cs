/*
 * Enables visual styles, makes GDI TextRenderer text the default, then runs MainWindow's message
 * loop until that window closes.
 */
using System;
using System.Windows.Forms;

namespace VideoDVR
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainWindow());
        }
    }
}
