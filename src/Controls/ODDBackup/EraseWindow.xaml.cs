/*
 * A yes/no dialog that asks whether to erase a disc, using the same Result pattern as the other
 * ODD dialogs. Yes records OK, No and the close button record No, and each path closes the window.
 * When the window has closed it saves the full-erase checkbox as ODD_IsFullErase.
 * EraseProgressWindow reads that setting on load to pick the erase mode, its time estimate and its
 * label.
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
    /// Interaction logic for EraseWindow.xaml
    /// </summary>
    public partial class EraseWindow : NormalWindow
    {
        public ICommand YesCommand { get; private set; }
        public ICommand NoCommand { get; private set; }
        /// <summary>
        /// Stays Cancel unless one of the two buttons or the close override runs first.
        /// </summary>
        public ResultCode Result = ResultCode.Cancel;

        public EraseWindow()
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

        protected override void OnClose()
        {
            this.Result = ResultCode.No;
            base.OnClose();
        }


        protected override void OnClosed(EventArgs e)
        {
            // Saved on every close, including No, so the checkbox state is remembered whatever the
            // answer.
            Utilities.AppSettings.Instance.SetSetting("ODD_IsFullErase", chkFullErase.IsChecked);
            base.OnClosed(e);
        }
    }
}
