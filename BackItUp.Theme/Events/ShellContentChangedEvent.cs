using BackItUp.Theme.Models;
using Microsoft.Practices.Prism.Events;

namespace BackItUp.Theme.Events
{
    /// <summary>
    /// Published when the shell changes the content it shows.
    /// </summary>
    public class ShellContentChangedEvent : CompositePresentationEvent<ShellContent>
    {
    }
}
