// The start: hosts the backup module as the application's shell does - a window whose content is the region
// MainRegion, a MEF container that exports the event aggregator and the region manager, the service locator
// set to it, and the module initialised, so that the plan list appears.
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using BackItUp.Infrastructure;
using BackItUp.Infrastructure.Events;
using BackItUp.Modules.Backup;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.MefExtensions;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using Utilities.Common;

namespace BackItUp.Example
{
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            new App().Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(App).Assembly),
                new AssemblyCatalog(typeof(BackupModule).Assembly),
                new AssemblyCatalog(typeof(ViewController).Assembly));
            var container = new CompositionContainer(catalog);
            var eventAggregator = new EventAggregator();
            var batch = new CompositionBatch();
            batch.AddExportedValue<IEventAggregator>(eventAggregator);
            batch.AddExportedValue<IRegionManager>(new RegionManager());
            container.Compose(batch);
            var serviceLocator = new MefServiceLocatorAdapter(container);
            ServiceLocator.SetLocatorProvider(() => serviceLocator);

            // The pages the code asks for by name that this host shows; the other modules' pages share one stand-in.
            ViewController.Instance.AddView(RegionNames.MainRegion, ViewController.OnlineStorageSelectionViewName, typeof(OnlineStorageSelectionView));
            ViewController.Instance.AddView(RegionNames.MainRegion, ViewController.AccountUpgradeViewName, typeof(AccountUpgradeView));
            ViewController.Instance.AddView(RegionNames.MainRegion, ViewController.RestoreSourcesViewName, typeof(OtherModulePageView));
            ViewController.Instance.AddView(RegionNames.MainRegion, ViewController.SyncFolderSelectViewName, typeof(OtherModulePageView));
            ViewController.Instance.AddView(RegionNames.MainRegion, ViewController.SignInViewName, typeof(OtherModulePageView));

            var mainRegion = new ContentControl();
            RegionManager.SetRegionName(mainRegion, RegionNames.MainRegion);
            this.MainWindow = new Window { Title = ResourceProvider.AppTitle, Width = 1000, Height = 680, Content = mainRegion };
            this.MainWindow.Show();

            // The shell's header: the description of the page shown.
            eventAggregator.GetEvent<CurrentViewUpdatedEvent>().Subscribe(
                view => this.MainWindow.Title = ResourceProvider.AppTitle + " - " + view.ViewDescripton, ThreadOption.UIThread, true);

            foreach (var module in container.GetExportedValues<IModule>())
            {
                module.Initialize();
            }
        }
    }
}
