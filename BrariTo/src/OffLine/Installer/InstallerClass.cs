/*
 * Installer that runs with the Windows installation tools because of the RunInstaller attribute.
 * Once the install is committed, it registers BrariTo.App.exe to start at logon and launches it
 * from the installed folder. Install, Commit and Rollback only call the base class, and the
 * Committing handler does nothing. SetStartup adds or removes the Run value under the machine key
 * and the user key.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using BackUp.App.Library;
using BrariTo.App;

namespace OffLine.Installer
{
    [System.ComponentModel.RunInstaller(true)]
    public class InstallerClass : System.Configuration.Install.Installer
    {
        public InstallerClass() : base()
        {
            // Committed fires after the commit phase has finished, so startup registration and
            // launch happen only for a completed install.
            Committed += new InstallEventHandler(MyInstaller_Committed);
            Committing += new InstallEventHandler(MyInstaller_Committing);
        }
        private void MyInstaller_Committing(object sender, InstallEventArgs e)
        {

        }
        private void MyInstaller_Committed(object sender, InstallEventArgs e)
        {
            try
            {
                SetStartup("BrariTo", true);
                Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                Process.Start(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\BrariTo.App.exe");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public override void Install(System.Collections.IDictionary savedState)
        {
            base.Install(savedState);
        }

        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
        }

        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        private void SetStartup(string AppName, bool enable)
        {
            string runKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

            Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(runKey);
            Microsoft.Win32.RegistryKey registryKeyU = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(runKey);

            try
            {
                if (enable)
                {
                    // Both values are written only when the machine key has none. If it already
                    // exists, neither key is touched, even when the user key lacks the value.
                    if (registryKey.GetValue(AppName) == null)
                    {
                        registryKey.Close();

                        registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(runKey, true);
                        registryKey.SetValue(AppName, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\BrariTo.App.exe");
                        registryKey.Close();
                        registryKeyU.Close();
                        registryKeyU = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(runKey, true);
                        registryKeyU.SetValue(AppName, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\BrariTo.App.exe");
                        registryKeyU.Close();
                    }
                }
                else
                {
                    registryKey.Close();
                    registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(runKey, true);
                    // Disabling removes only the machine value; passing false means a missing
                    // value raises no error, and the user value stays.
                    registryKey.DeleteValue(AppName, false);
                    registryKey.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including being refused write access to the machine key,
                // shows this same administrator message.
                MessageBox.Show("UYGULAMAYI YÖNETİCİ OLARAK ÇALIŞTIRMANIZ GEREKMEKTEDİR");
            }
            finally
            {
                // Closing a key that was already closed has no effect, so both keys are closed
                // here whichever path was taken.
                if (registryKey != null)
                    registryKey.Close();
                if (registryKeyU != null)
                    registryKeyU.Close();
            }
        }
    }
}
