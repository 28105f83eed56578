/*
 * Opens MainForm over a prepared Settings.json and backup-file list. It checks that the window
 * title, licence label, settings grid and folders grid show that data. It then edits a setting
 * through the grid's selected object, clicks Save, and reads both files back after the form
 * closes.
 */
using System.Windows.Forms;
using BackUp.App.Library.Data.Settings;
using BrariTo.App;
using Xunit;

namespace BackUp.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void MainFormShowsSettingsJsonAndSavesAnEdit()
        {
            TestRun.WriteSettings("{\"requestTimeforFileBackup\":60,\"localBackUpPath1\":\"/yedek\"}");
            TestRun.WriteBackUpFiles("[{\"FolderPath\":\"/belgeler\",\"Extension\":\"docx\",\"RevisionCount\":2}]");
            using (var form = new MainForm())
            {
                form.Show();
                Assert.Contains(Program.version, form.Text);
                Assert.Contains("Bilinmeyen bir hata oluştu.", form.Controls.Find("labelLicence", true)[0].Text);
                var settings = (App.Library.Domain.Settings)((PropertyGrid)form.Controls.Find("propertyGridSettings", true)[0]).SelectedObject;
                Assert.Equal("/yedek", settings.localBackUpPath1);
                var folders = (DataGridView)form.Controls.Find("dataGridViewFolders", true)[0];
                Assert.Equal("/belgeler", folders.Rows[0].Cells[0].Value);

                settings.localBackUpPath1 = "/yeni";
                ((Button)form.Controls.Find("buttonSave", true)[0]).PerformClick();
                form.Close();
            }
            Assert.Equal("/yeni", Settings.Get().localBackUpPath1);
            Assert.Equal("docx", BackUpFile.Get()[0].Extension);
        }
    }
}
