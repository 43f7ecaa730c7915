using System.Configuration.Install;
using System.ComponentModel;

namespace ZenlaTec.Infra.Hurricane.Backup
{
    /// <summary>
    /// Marked so InstallUtil picks this installer up by reflection; it has no installers of its
    /// own, so only the component container is managed.
    /// </summary>
    [RunInstaller(true)]
    public class HmsInstaller : Installer
    {
        private IContainer components;

        public HmsInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Releases the designer container only on an explicit dispose, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
