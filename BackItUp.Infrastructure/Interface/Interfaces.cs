using System.Windows.Media;

namespace BackItUp.Infrastructure.Interface
{
    /// <summary>
    /// A view or view model that frees what it holds when it leaves the main region for good.
    /// </summary>
    public interface ICleanup
    {
        void Cleanup();
    }

    /// <summary>
    /// What the shell shows of the current view: its name, its description and its icon.
    /// </summary>
    public interface IViewInfo
    {
        string ViewName { get; }

        string ViewDescripton { get; }

        ImageSource Icon { get; }
    }

    /// <summary>
    /// A wizard step whose Back and Next can be enabled.
    /// </summary>
    public interface INavigationExtension
    {
        bool CanGoBack { get; set; }

        bool CanGoForward { get; set; }
    }

    /// <summary>
    /// The context a screen gives to the guide tracking.
    /// </summary>
    public interface IEllemexGuideTracking
    {
        int ContextOperationLevelOne { get; }

        int ContextOperationLevelTwo { get; }

        int ContextOperationLevelThree { get; }

        int ContextOperationLevelFour { get; }

        int ContextScreen { get; }

        int ContextError { get; }

        string ExtraMessage { get; }

        string ErrorMessage { get; }
    }
}
