namespace FileExplorer
{
    /// <summary>
    /// An item of the file explorer: its path and whether it is checked (null when only part of
    /// what it holds is checked).
    /// </summary>
    public interface IFile
    {
        string FullPath { get; }

        bool? IsChecked { get; }
    }
}
