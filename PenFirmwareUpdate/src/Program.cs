/*
 * Runs the firmware update form as the app's single-threaded main window.
 */
using System;
using System.Windows.Forms;

namespace PenFirmwareUpdate
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FormFWUpdate());
        }
    }
}
