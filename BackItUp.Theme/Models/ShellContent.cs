namespace BackItUp.Theme.Models
{
    /// <summary>
    /// The payload of ShellContentChangedEvent: what the shell now shows.
    /// </summary>
    public class ShellContent
    {
    }
}
