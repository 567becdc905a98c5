// Stand-in for Prism 4's region navigation (Microsoft.Practices.Prism.Regions): navigation service, content loader, journal, INavigationAware.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.Prism.Regions
{
    public interface INavigateAsync
    {
        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback);
    }

    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, Uri uri)
        {
            this.NavigationService = navigationService;
            this.Uri = uri;
            var text = uri == null ? string.Empty : uri.OriginalString;
            var queryStart = text.IndexOf('?');
            this.Parameters = new UriQuery(queryStart >= 0 ? text.Substring(queryStart) : null);
        }

        public IRegionNavigationService NavigationService { get; private set; }

        public Uri Uri { get; private set; }

        public UriQuery Parameters { get; private set; }
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result)
        {
            this.Context = context;
            this.Result = result;
        }

        public NavigationResult(NavigationContext context, Exception error)
        {
            this.Context = context;
            this.Error = error;
            this.Result = false;
        }

        public NavigationContext Context { get; private set; }

        public bool? Result { get; private set; }

        public Exception Error { get; private set; }
    }

    public static class NavigationAsyncExtensions
    {
        public static void RequestNavigate(this INavigateAsync navigation, Uri target)
        {
            navigation.RequestNavigate(target, nr => { });
        }

        public static void RequestNavigate(this INavigateAsync navigation, string target)
        {
            navigation.RequestNavigate(new Uri(target, UriKind.RelativeOrAbsolute), nr => { });
        }
    }

    public interface IRegionNavigationService : INavigateAsync
    {
        IRegion Region { get; }

        IRegionNavigationJournal Journal { get; }
    }

    public interface IRegionNavigationContentLoader
    {
        object LoadContent(IRegion region, NavigationContext navigationContext);
    }

    public class RegionNavigationService : IRegionNavigationService
    {
        private readonly RegionNavigationJournal journal;

        public RegionNavigationService(IRegion region)
        {
            this.Region = region;
            this.journal = new RegionNavigationJournal(this);
        }

        public IRegion Region { get; private set; }

        public IRegionNavigationJournal Journal
        {
            get { return this.journal; }
        }

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback)
        {
            var navigationContext = new NavigationContext(this, target);
            NavigationResult result;
            try
            {
                foreach (var activeView in this.Region.ActiveViews.ToArray())
                {
                    InvokeOnNavigationAware(activeView, n => n.OnNavigatedFrom(navigationContext));
                }
                var view = GetContentLoader().LoadContent(this.Region, navigationContext);
                if (view != null)
                {
                    this.Region.Activate(view);
                    this.journal.RecordNavigation(new RegionNavigationJournalEntry { Uri = target });
                    InvokeOnNavigationAware(view, n => n.OnNavigatedTo(navigationContext));
                }
                result = new NavigationResult(navigationContext, view != null);
            }
            catch (Exception ex)
            {
                result = new NavigationResult(navigationContext, ex);
            }
            navigationCallback(result);
        }

        internal static void InvokeOnNavigationAware(object item, Action<INavigationAware> invocation)
        {
            var navigationAware = item as INavigationAware;
            if (navigationAware != null)
            {
                invocation(navigationAware);
            }
            var element = item as FrameworkElement;
            var dataContextAware = element == null ? null : element.DataContext as INavigationAware;
            if (dataContextAware != null && !ReferenceEquals(dataContextAware, navigationAware))
            {
                invocation(dataContextAware);
            }
        }

        /// <summary>The content loader the container exports, if any; else the default one that asks the service locator for the view by name.</summary>
        private static IRegionNavigationContentLoader GetContentLoader()
        {
            var exported = ServiceLocator.Current.GetAllInstances<IRegionNavigationContentLoader>().FirstOrDefault();
            return exported ?? new RegionNavigationContentLoader();
        }
    }

    public class RegionNavigationContentLoader : IRegionNavigationContentLoader
    {
        public object LoadContent(IRegion region, NavigationContext navigationContext)
        {
            var contract = GetContract(navigationContext.Uri);
            var view = this.GetCandidatesFromRegion(region, contract).FirstOrDefault(v => IsNavigationTarget(v, navigationContext));
            if (view != null)
            {
                return view;
            }
            view = this.CreateNewRegionItem(contract);
            if (view != null)
            {
                region.Add(view);
            }
            return view;
        }

        protected virtual object CreateNewRegionItem(string candidateTargetContract)
        {
            return ServiceLocator.Current.GetInstance<object>(candidateTargetContract);
        }

        protected virtual IEnumerable<object> GetCandidatesFromRegion(IRegion region, string candidateNavigationContract)
        {
            return region.Views.Where(v => v.GetType().Name == candidateNavigationContract || v.GetType().FullName == candidateNavigationContract);
        }

        private static bool IsNavigationTarget(object view, NavigationContext navigationContext)
        {
            var accepted = true;
            RegionNavigationService.InvokeOnNavigationAware(view, n => accepted &= n.IsNavigationTarget(navigationContext));
            return accepted;
        }

        private static string GetContract(Uri uri)
        {
            var text = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
            var queryStart = text.IndexOf('?');
            return (queryStart >= 0 ? text.Substring(0, queryStart) : text).Trim('/');
        }
    }

    public interface IRegionNavigationJournalEntry
    {
        Uri Uri { get; set; }
    }

    public class RegionNavigationJournalEntry : IRegionNavigationJournalEntry
    {
        public Uri Uri { get; set; }
    }

    public interface IRegionNavigationJournal
    {
        bool CanGoBack { get; }

        bool CanGoForward { get; }

        IRegionNavigationJournalEntry CurrentEntry { get; }

        INavigateAsync NavigationTarget { get; }

        void GoBack();

        void GoForward();

        void RecordNavigation(IRegionNavigationJournalEntry entry);

        void Clear();
    }

    public class RegionNavigationJournal : IRegionNavigationJournal
    {
        private readonly Stack<IRegionNavigationJournalEntry> backStack = new Stack<IRegionNavigationJournalEntry>();
        private readonly Stack<IRegionNavigationJournalEntry> forwardStack = new Stack<IRegionNavigationJournalEntry>();
        private bool isNavigatingInternal;

        public RegionNavigationJournal(INavigateAsync navigationTarget)
        {
            this.NavigationTarget = navigationTarget;
        }

        public INavigateAsync NavigationTarget { get; private set; }

        public IRegionNavigationJournalEntry CurrentEntry { get; private set; }

        public bool CanGoBack
        {
            get { return this.backStack.Count > 0; }
        }

        public bool CanGoForward
        {
            get { return this.forwardStack.Count > 0; }
        }

        public void GoBack()
        {
            if (!this.CanGoBack)
            {
                return;
            }
            var entry = this.backStack.Peek();
            this.InternalNavigate(entry, succeeded =>
            {
                if (succeeded)
                {
                    if (this.CurrentEntry != null)
                    {
                        this.forwardStack.Push(this.CurrentEntry);
                    }
                    this.backStack.Pop();
                    this.CurrentEntry = entry;
                }
            });
        }

        public void GoForward()
        {
            if (!this.CanGoForward)
            {
                return;
            }
            var entry = this.forwardStack.Peek();
            this.InternalNavigate(entry, succeeded =>
            {
                if (succeeded)
                {
                    if (this.CurrentEntry != null)
                    {
                        this.backStack.Push(this.CurrentEntry);
                    }
                    this.forwardStack.Pop();
                    this.CurrentEntry = entry;
                }
            });
        }

        public void RecordNavigation(IRegionNavigationJournalEntry entry)
        {
            if (this.isNavigatingInternal)
            {
                return;
            }
            if (this.CurrentEntry != null)
            {
                this.backStack.Push(this.CurrentEntry);
            }
            this.forwardStack.Clear();
            this.CurrentEntry = entry;
        }

        public void Clear()
        {
            this.CurrentEntry = null;
            this.backStack.Clear();
            this.forwardStack.Clear();
        }

        private void InternalNavigate(IRegionNavigationJournalEntry entry, Action<bool> callback)
        {
            this.isNavigatingInternal = true;
            try
            {
                this.NavigationTarget.RequestNavigate(entry.Uri, nr => callback(nr.Result == true));
            }
            finally
            {
                this.isNavigatingInternal = false;
            }
        }
    }
}
