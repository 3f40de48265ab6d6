/*
 * Starts the application on an STA thread with visual styles enabled and runs Form1 until it
 * closes.
 */
using System;
using System.Windows.Forms;

namespace Cloudflare_Dynamic_IP
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Form1());
        }
    }
}
