/*
 * Starts the program through WindowsFormsApplicationBase, which sets up visual styles,
 * single-instance startup and Main as the main form.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic.ApplicationServices;

namespace PQSmart
{
    internal static class Program
    {
        
        /// <summary>
        ///     The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {

            // Must run before any window is created; Windows Forms throws
            // InvalidOperationException once one exists.
            Application.SetCompatibleTextRenderingDefault(false);
            var app = new SingleInstance();
            app.Run(new string[0]);
        }
    }


    public class SingleInstance : WindowsFormsApplicationBase
    {
        


        public SingleInstance()
        {
            EnableVisualStyles = true;
            IsSingleInstance = true;
            MainForm = new Main();
        }
    }
}
