/*
 * Entry point of the desktop app, which also holds static values that other classes read. It quits
 * when another process of the same name is running, stores the processor id as the hardware key,
 * and opens the main form.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BackUp.App.Library;
using BrariTo.App;

namespace BrariTo.App
{
    public static class Program
    {
        public static string HardwareKey = "";
        public static string LicenceKey = "";
        public static string version = "1.0.19";
        public static string Secure_Url = System.Configuration.ConfigurationManager.AppSettings["Secure_Url"] ?? "https://api.databackup.example/api/";
        /// <summary>
        /// Uygulamanın ana girdi noktası.
        /// </summary>
        [STAThread]
        static void Main()
        {
                var assemblyName = Assembly.GetEntryAssembly().GetName().Name;

            // The count includes this process, so more than one means another copy is running.
            if (Process.GetProcessesByName(assemblyName).Count() > 1)
            {
                Application.Exit();
                return;
            }
            HardwareKey = Library.GetProcessorId();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
