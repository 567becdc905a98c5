namespace BackItUp.Modules.Backup
{
    /// <summary>  
    /// The type for a method to accept folder target path selection.
    /// </summary>  
    /// <param name="newPath">New Target Path</param>
    public delegate void TargetPathChangedEventHandler(string newPath);

}
