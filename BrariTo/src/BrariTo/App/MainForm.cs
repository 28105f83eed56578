/*
 * Main window that shows the licence and hardware keys, lets the user edit the settings in a
 * property grid and the backed-up folders in a grid, and saves both through the library's settings
 * data classes. Saving writes both back and reloads them. The FTP test uses whatever the property
 * grid holds at that moment, saved or not.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using BackUp.App.Library;
using Domain = BackUp.App.Library.Domain;
using SettingsData = BackUp.App.Library.Data.Settings;

namespace BrariTo.App
{
    public partial class MainForm : Form
    {
        private BindingList<Domain.BackUpFile> backUpFiles;

        public MainForm()
        {
            InitializeComponent();
            this.Text = "BrariTo " + Program.version;

            string error = "";
            // Control reports a problem through error; an empty string means none, and the label
            // then shows the company and status instead of the error text.
            var licence = new BackUp.App.Library.Data.Licence().Control(ref error);
            Program.LicenceKey = licence.licenceKey.ToString();
            labelLicence.Text = "Donanım: " + Program.HardwareKey + "  Lisans: "
                + (error == "" ? licence.companyName + " (" + licence.status + ")" : error);

            LoadSettings();
        }

        private void LoadSettings()
        {
            propertyGridSettings.SelectedObject = SettingsData.Settings.Get();
            List<Domain.BackUpFile> files;
            try
            {
                // A null result and a read failure both end in an empty list, so the form still
                // opens.
                files = SettingsData.BackUpFile.Get() ?? new List<Domain.BackUpFile>();
            }
            catch (Exception)
            {
                files = new List<Domain.BackUpFile>();
            }
            backUpFiles = new BindingList<Domain.BackUpFile>(files);
            dataGridViewFolders.DataSource = backUpFiles;
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Commits a cell still being edited, so its value reaches backUpFiles before it is
                // saved.
                dataGridViewFolders.EndEdit();
                SettingsData.Settings.Set((Domain.Settings)propertyGridSettings.SelectedObject);
                SettingsData.BackUpFile.Set(backUpFiles);
                LoadSettings();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void buttonTestFtp_Click(object sender, EventArgs e)
        {
            var settings = (Domain.Settings)propertyGridSettings.SelectedObject;
            bool ok = Library.IsFtpLoginSuccessful(settings.ftpServer, settings.ftpUserName, settings.ftpPassword);
            MessageBox.Show(ok ? "Ftp bağlantısı başarılı." : "Ftp bağlantısı kurulamadı.");
        }
    }
}
