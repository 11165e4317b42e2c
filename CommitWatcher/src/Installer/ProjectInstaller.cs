using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace CommitWatcher.Installer
{
    /// <summary>
    /// Provides the ability to install Commit Watcher as a service.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        readonly ServiceProcessInstaller process;
        readonly ServiceInstaller service;
        
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ProjectInstaller()
        {
            InitializeComponent();
            // The service runs under the LocalSystem account, so the installer never prompts for
            // credentials.
            process = new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem };
            // This name is the one the service is registered under; changing it installs a second
            // service instead of replacing this one.
            service = new ServiceInstaller { ServiceName = "Commit Watcher" };
            // Both installers must be added for the service to be registered along with its
            // hosting process.
            Installers.Add(process); 
            Installers.Add(service);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
