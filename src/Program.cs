using System;
using System.Windows.Forms;
using org.mbed.RPC;

namespace mbedRPC.Test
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
            // Must run before the first control is created, or it throws
            // InvalidOperationException.
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until the test form closes, pumping its messages on this STA thread.
            Application.Run(new mbedRCPTest());
        }
    }
}
