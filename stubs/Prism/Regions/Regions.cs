// Stand-in for Prism 4's Microsoft.Practices.Prism.Regions: region manager, regions (ContentControl host), view registration.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
    }

    public interface IRegionCollection
    {
        IRegion this[string regionName] { get; }

        void Add(IRegion region);
    }

    public interface IRegion : INavigateAsync
    {
        string Name { get; }

        IEnumerable<object> Views { get; }

        IEnumerable<object> ActiveViews { get; }

        void Add(object view);

        void Remove(object view);

        void Activate(object view);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionNameChanged));

        private readonly RegionCollection regions;

        public RegionManager()
        {
            this.regions = new RegionCollection();
        }

        public IRegionCollection Regions
        {
            get { return this.regions; }
        }

        public static void SetRegionName(DependencyObject element, string regionName)
        {
            element.SetValue(RegionNameProperty, regionName);
        }

        /// <summary>
        /// A ContentControl named as a region becomes a region of the region manager that the service locator gives:
        /// its Content is the region's active view.
        /// </summary>
        private static void OnRegionNameChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(element) || e.NewValue == null)
            {
                return;
            }
            var host = element as ContentControl;
            if (host == null)
            {
                // Prism adapts ContentControl, Selector and ItemsControl hosts through region
                // adapters; this stub takes only a ContentControl and throws for any other
                // element.
                throw new InvalidOperationException("Only a ContentControl can host a region.");
            }
            var regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            var region = new Region((string)e.NewValue, view => host.Content = view);
            regionManager.Regions.Add(region);
        }

        internal void RegisterViewWithRegion(string regionName, Func<object> getContent)
        {
            this.regions.RegisterViewWithRegion(regionName, getContent);
        }

        private class RegionCollection : IRegionCollection
        {
            private readonly Dictionary<string, IRegion> regionsByName = new Dictionary<string, IRegion>();
            private readonly List<KeyValuePair<string, Func<object>>> registeredViews = new List<KeyValuePair<string, Func<object>>>();

            public IRegion this[string regionName]
            {
                get
                {
                    IRegion region;
                    if (!this.regionsByName.TryGetValue(regionName, out region))
                    {
                        throw new KeyNotFoundException(string.Format("The region manager does not contain the {0} region.", regionName));
                    }
                    return region;
                }
            }

            public void Add(IRegion region)
            {
                if (this.regionsByName.ContainsKey(region.Name))
                {
                    throw new ArgumentException(string.Format("Region with name '{0}' is already registered.", region.Name));
                }
                this.regionsByName.Add(region.Name, region);
                foreach (var registration in this.registeredViews.Where(r => r.Key == region.Name).ToList())
                {
                    region.Add(registration.Value());
                }
            }

            public void RegisterViewWithRegion(string regionName, Func<object> getContent)
            {
                this.registeredViews.Add(new KeyValuePair<string, Func<object>>(regionName, getContent));
                IRegion region;
                if (this.regionsByName.TryGetValue(regionName, out region))
                {
                    region.Add(getContent());
                }
            }
        }
    }

    public static class RegionManagerExtensions
    {
        /// <summary>View discovery: the view (created through the service locator) is added to the region when the region exists.</summary>
        public static IRegionManager RegisterViewWithRegion(this IRegionManager regionManager, string regionName, Type viewType)
        {
            var manager = regionManager as RegionManager;
            if (manager == null)
            {
                // Prism registers the view with the IRegionViewRegistry from the service locator
                // and accepts any IRegionManager; this stub throws unless it gets the
                // RegionManager above.
                throw new ArgumentException("View registration needs the RegionManager of this library.", nameof(regionManager));
            }
            manager.RegisterViewWithRegion(regionName, () => ServiceLocator.Current.GetInstance(viewType));
            return regionManager;
        }
    }

    /// <summary>A region with one active view at a time, as a ContentControl shows it.</summary>
    public class Region : IRegion
    {
        private readonly List<object> views = new List<object>();
        private readonly List<object> activeViews = new List<object>();
        private readonly Action<object> activeViewChanged;
        private readonly RegionNavigationService navigationService;

        public Region(string name, Action<object> activeViewChanged)
        {
            this.Name = name;
            this.activeViewChanged = activeViewChanged;
            this.navigationService = new RegionNavigationService(this);
        }

        public string Name { get; private set; }

        public IEnumerable<object> Views
        {
            get { return this.views.ToList(); }
        }

        public IEnumerable<object> ActiveViews
        {
            get { return this.activeViews.ToList(); }
        }

        public void Add(object view)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }
            this.views.Add(view);
            if (this.activeViews.Count == 0)
            {
                this.Activate(view);
            }
        }

        public void Remove(object view)
        {
            if (!this.views.Remove(view))
            {
                throw new ArgumentException("The view is not in the region.", nameof(view));
            }
            if (this.activeViews.Remove(view))
            {
                this.activeViewChanged(null);
            }
        }

        public void Activate(object view)
        {
            if (!this.views.Contains(view))
            {
                throw new ArgumentException("The view is not in the region.", nameof(view));
            }
            if (this.activeViews.Count == 1 && this.activeViews[0] == view)
            {
                return;
            }
            this.activeViews.Clear();
            this.activeViews.Add(view);
            this.activeViewChanged(view);
        }

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback)
        {
            this.navigationService.RequestNavigate(target, navigationCallback);
        }
    }
}
