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

        /// <summary>
        /// Unlike Prism, this asks no IConfirmNavigationRequest and raises no Navigating, Navigated
        /// or NavigationFailed events, and the callback runs before this method returns.
        /// </summary>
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
                var view = ServiceLocator.Current.GetInstance<IRegionNavigationContentLoader>().LoadContent(this.Region, navigationContext);
                if (view != null)
                {
                    this.Region.Activate(view);
                    this.journal.RecordNavigation(target);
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
    }

    /// <summary>
    /// Finds the view a navigation names among the region's views (one that accepts it as target), else creates one;
    /// the container exports the loader that knows how views are named and created.
    /// </summary>
    public abstract class RegionNavigationContentLoader : IRegionNavigationContentLoader
    {
        public object LoadContent(IRegion region, NavigationContext navigationContext)
        {
            var contract = GetContract(navigationContext.Uri);
            var view = this.GetCandidatesFromRegion(region, contract).FirstOrDefault(v => IsNavigationTarget(v, navigationContext));
            if (view != null)
            {
                return view;
            }
            // A null from CreateNewRegionItem leads to a false result here, where Prism's loader
            // throws when it cannot create the view.
            view = this.CreateNewRegionItem(contract);
            if (view != null)
            {
                region.Add(view);
            }
            return view;
        }

        /// <summary>
        /// Prism's RegionNavigationContentLoader is concrete and creates the view through the
        /// service locator by the contract name; here a subclass must supply the creation.
        /// </summary>
        protected abstract object CreateNewRegionItem(string candidateTargetContract);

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
            var text = uri.OriginalString;
            var queryStart = text.IndexOf('?');
            return (queryStart >= 0 ? text.Substring(0, queryStart) : text).Trim('/');
        }
    }

    public interface IRegionNavigationJournal
    {
        bool CanGoBack { get; }

        void GoBack();

        void Clear();
    }

    /// <summary>The Uris a region was navigated to; GoBack navigates to the one before the current.</summary>
    public class RegionNavigationJournal : IRegionNavigationJournal
    {
        /// <summary>
        /// Prism's journal also has a forward stack and GoForward and records
        /// IRegionNavigationJournalEntry objects; this one keeps only a back stack of Uris.
        /// </summary>
        private readonly Stack<Uri> backStack = new Stack<Uri>();
        private readonly INavigateAsync navigationTarget;
        private Uri currentEntry;
        private bool isNavigatingInternal;

        public RegionNavigationJournal(INavigateAsync navigationTarget)
        {
            this.navigationTarget = navigationTarget;
        }

        public bool CanGoBack
        {
            get { return this.backStack.Count > 0; }
        }

        public void GoBack()
        {
            if (!this.CanGoBack)
            {
                return;
            }
            var entry = this.backStack.Peek();
            this.isNavigatingInternal = true;
            try
            {
                this.navigationTarget.RequestNavigate(entry, nr =>
                {
                    if (nr.Result == true)
                    {
                        this.backStack.Pop();
                        this.currentEntry = entry;
                    }
                });
            }
            finally
            {
                this.isNavigatingInternal = false;
            }
        }

        public void Clear()
        {
            this.currentEntry = null;
            this.backStack.Clear();
        }

        internal void RecordNavigation(Uri entry)
        {
            if (this.isNavigatingInternal)
            {
                return;
            }
            if (this.currentEntry != null)
            {
                this.backStack.Push(this.currentEntry);
            }
            this.currentEntry = entry;
        }
    }
}
