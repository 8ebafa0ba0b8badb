/*
 * Enables visual styles and runs the main menu form as the application.
 */
using System;
using System.Windows.Forms;

namespace PribeVo
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FrmMenuPrincipal());
        }
    }
}
