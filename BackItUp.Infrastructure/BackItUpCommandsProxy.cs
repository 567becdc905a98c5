using System.ComponentModel.Composition;

namespace BackItUp.Infrastructure
{
    /// <summary>
    /// The application's shared commands, handed to the view models that need them.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class BackItUpCommandsProxy
    {
    }
}
