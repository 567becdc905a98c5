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

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }

        void Add(IRegion region);

        bool ContainsRegionWithName(string regionName);
    }

    public interface IViewsCollection : IEnumerable<object>
    {
        bool Contains(object value);
    }

    public interface IRegion : INavigateAsync
    {
        string Name { get; }

        IRegionManager RegionManager { get; set; }

        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        IRegionNavigationService NavigationService { get; }

        IRegionManager Add(object view);

        IRegionManager Add(object view, string viewName);

        void Remove(object view);

        void Activate(object view);

        void Deactivate(object view);

        object GetView(string viewName);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionNameChanged));

        private readonly RegionCollection regions;

        public RegionManager()
        {
            this.regions = new RegionCollection(this);
        }

        public IRegionCollection Regions
        {
            get { return this.regions; }
        }

        public static void SetRegionName(DependencyObject element, string regionName)
        {
            element.SetValue(RegionNameProperty, regionName);
        }

        public static string GetRegionName(DependencyObject element)
        {
            return (string)element.GetValue(RegionNameProperty);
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
            private readonly IRegionManager owner;

            public RegionCollection(IRegionManager owner)
            {
                this.owner = owner;
            }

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
                region.RegionManager = this.owner;
                foreach (var registration in this.registeredViews.Where(r => r.Key == region.Name).ToList())
                {
                    region.Add(registration.Value());
                }
            }

            public bool ContainsRegionWithName(string regionName)
            {
                return this.regionsByName.ContainsKey(regionName);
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

            public IEnumerator<IRegion> GetEnumerator()
            {
                return this.regionsByName.Values.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
        }
    }

    public static class RegionManagerExtensions
    {
        /// <summary>View discovery: the view (created through the service locator) is added to the region when the region exists.</summary>
        public static IRegionManager RegisterViewWithRegion(this IRegionManager regionManager, string regionName, Type viewType)
        {
            return regionManager.RegisterViewWithRegion(regionName, () => ServiceLocator.Current.GetInstance(viewType));
        }

        public static IRegionManager RegisterViewWithRegion(this IRegionManager regionManager, string regionName, Func<object> getContentDelegate)
        {
            var manager = regionManager as RegionManager;
            if (manager == null)
            {
                throw new ArgumentException("View registration needs the RegionManager of this library.", nameof(regionManager));
            }
            manager.RegisterViewWithRegion(regionName, getContentDelegate);
            return regionManager;
        }

        public static void RequestNavigate(this IRegionManager regionManager, string regionName, Uri source)
        {
            regionManager.Regions[regionName].RequestNavigate(source);
        }
    }

    /// <summary>A region with one active view at a time, as a ContentControl shows it.</summary>
    public class Region : IRegion
    {
        private readonly ViewsCollection views = new ViewsCollection();
        private readonly ViewsCollection activeViews = new ViewsCollection();
        private readonly Dictionary<string, object> namedViews = new Dictionary<string, object>();
        private readonly Action<object> activeViewChanged;

        public Region(string name, Action<object> activeViewChanged = null)
        {
            this.Name = name;
            this.activeViewChanged = activeViewChanged;
            this.NavigationService = new RegionNavigationService(this);
        }

        public string Name { get; private set; }

        public IRegionManager RegionManager { get; set; }

        public IViewsCollection Views
        {
            get { return this.views; }
        }

        public IViewsCollection ActiveViews
        {
            get { return this.activeViews; }
        }

        public IRegionNavigationService NavigationService { get; private set; }

        public IRegionManager Add(object view)
        {
            return this.Add(view, null);
        }

        public IRegionManager Add(object view, string viewName)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }
            if (viewName != null)
            {
                if (this.namedViews.ContainsKey(viewName))
                {
                    throw new InvalidOperationException(string.Format("A view named {0} is already in the region {1}.", viewName, this.Name));
                }
                this.namedViews.Add(viewName, view);
            }
            this.views.Items.Add(view);
            if (this.activeViews.Items.Count == 0)
            {
                this.Activate(view);
            }
            return this.RegionManager;
        }

        public void Remove(object view)
        {
            if (!this.views.Items.Remove(view))
            {
                throw new ArgumentException("The view is not in the region.", nameof(view));
            }
            foreach (var name in this.namedViews.Where(p => p.Value == view).Select(p => p.Key).ToList())
            {
                this.namedViews.Remove(name);
            }
            this.Deactivate(view);
        }

        public void Activate(object view)
        {
            if (!this.views.Items.Contains(view))
            {
                throw new ArgumentException("The view is not in the region.", nameof(view));
            }
            if (this.activeViews.Items.Count == 1 && this.activeViews.Items[0] == view)
            {
                return;
            }
            this.activeViews.Items.Clear();
            this.activeViews.Items.Add(view);
            this.activeViewChanged?.Invoke(view);
        }

        public void Deactivate(object view)
        {
            if (this.activeViews.Items.Remove(view))
            {
                this.activeViewChanged?.Invoke(null);
            }
        }

        public object GetView(string viewName)
        {
            object view;
            return this.namedViews.TryGetValue(viewName, out view) ? view : null;
        }

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback)
        {
            this.NavigationService.RequestNavigate(target, navigationCallback);
        }

        private class ViewsCollection : IViewsCollection
        {
            public readonly List<object> Items = new List<object>();

            public bool Contains(object value)
            {
                return this.Items.Contains(value);
            }

            public IEnumerator<object> GetEnumerator()
            {
                return this.Items.ToList().GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
        }
    }
}
