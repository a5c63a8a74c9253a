using System;
using System.Windows.Forms;

namespace FileTranClient
{
    static class Program
    {
        /// <summary>
        /// Runs Form2; the argument Form1 runs Form1 instead.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length > 0 && args[0] == "Form1") Application.Run(new Form1());
            else Application.Run(new Form2());
        }
    }
}
