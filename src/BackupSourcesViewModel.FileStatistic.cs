using System.Linq;
using FileExplorer;

namespace BackItUp.Modules.Backup
{
    public partial class BackupSourcesViewModel
    {
        /// <summary>
        /// Keeps the statistics in step with a check changed in the folder explorer. The
        /// explorer's root has no path: it stands for all the drives, which follow its check.
        /// </summary>
        private void UpdateFileStatisticPaths(IFile item, bool isChecked)
        {
            if (string.IsNullOrEmpty(item.FullPath))
            {
                FileStat.Reset();
                if (isChecked)
                {
                    FileStat.Add(true, FileExplorerViewModel.GetCheckedPaths().ToArray());
                }

                return;
            }

            FileStat.Add(isChecked, new[] { item.FullPath });
        }
    }
}
