/*
 * Runs the player's main form and passes it the command-line arguments.
 */
using System;
using System.Windows.Forms;

namespace SwfScrollPlayer
{
    static class Program
    {
        /// <summary>
        /// Windows Forms requires its UI thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new MainForm(args));
        }
    }
}
