/*
 * Turns on visual styles, then runs the Windows Forms message loop with the monitor form as its
 * main window.
 */
using System;
using System.Windows.Forms;

namespace CalveNex.Tools.OfficeCommunicatorMonitor
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new frmOfficeCommunicatorMonitor());
        }
    }
}
