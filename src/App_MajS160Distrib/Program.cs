using System;
using System.Windows.Forms;

namespace App_MajS160Distrib
{
    static class Program
    {
        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        [STAThread]
        static int Main(string[] Args)// argument type programmation
        {
#if true
            if (Args.Length == 0) // pas d'argument
            {
                MainForm.ModeAuto = false;
                MainForm.ArgTypeProg = "";
            }
            else
			{
				MainForm.ArgTypeProg = Args[0];
			}

			Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());

			if (MainForm.FinTest)
			{
				return 1014;
			}
			else return 0;
#endif
        }

    }
}
