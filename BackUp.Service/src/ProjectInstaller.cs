/*
 * Marked for installer tools; the constructor builds the LocalSystem, automatic-start service
 * installers defined in InitializeComponent.
 */
namespace BackUp.Service
{
    using System.ComponentModel;
    using System.Configuration.Install;

    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
