/*
 * A yes/no dialog that warns about a disc. Yes stores ResultCode.OK in Result, No stores
 * ResultCode.No, and both then close the window. The close override also stores No. After the
 * window has closed, OnClosed saves the ignore checkbox and whether Yes was chosen. The caller
 * reads Result once the window is gone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BackItUp.Infrastructure.Models.PopupExtension;
using Microsoft.Practices.Prism.Commands;
using BackItUp.Theme;
using BackItUp.Theme.CustomControl;
namespace BackItUp.Modules.Backup.Controls.ODDBackup
{
    /// <summary>
    /// Interaction logic for DiscWarningWindow.xaml
    /// </summary>
    public partial class DiscWarningWindow : NormalWindow
    {
        public ICommand YesCommand { get; private set; }
        public ICommand NoCommand { get; private set; }
        /// <summary>
        /// Starts as Cancel and stays Cancel unless OnYes, OnNo or OnClose runs before the window
        /// closes.
        /// </summary>
        public ResultCode Result = ResultCode.Cancel;


        public DiscWarningWindow()
        {
            InitializeComponent();
            this.YesCommand = new DelegateCommand(this.OnYes, this.CanExcute);
            this.NoCommand = new DelegateCommand(this.OnNo, this.CanExcute);
            this.DataContext = this;

        }
        private void OnYes()
        {
            Result = ResultCode.OK;
            this.Close();
        }

        private void OnNo()
        {
            Result = ResultCode.No;
            this.Close();
        }

        /// <summary>
        /// Records the close path as a No, the same as pressing No, then lets the base window
        /// close.
        /// </summary>
        protected override void OnClose()
        {
            this.Result = ResultCode.No;
            base.OnClose();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Both settings are written in OnClosed, so they are saved however the dialog was
            // closed.
            Utilities.AppSettings.Instance.SetSetting("ODD_IsIgnoreDiscExistWarning", chkIgnoreThis.IsChecked);
            // Saves true only when Yes was chosen. No and Cancel both save false.
            Utilities.AppSettings.Instance.SetSetting("ODD_AlwaysUseSelectedDisc", (this.Result == ResultCode.OK) ? true : false);
            base.OnClosed(e);
        }
    }
}
