/*
 * Registers the job list view with the main region after the module named HomeModule is available,
 * then initializes the shared backup controller.
 */
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using System.ComponentModel.Composition;
using BackItUp.Modules.Backup;

namespace BackItUp.Modules.Backup
{
    [ModuleExport(typeof(BackupModule), InitializationMode = InitializationMode.WhenAvailable, DependsOnModuleNames = new[] { "HomeModule" })]
    public class BackupModule : IModule
    {
        // Set by MEF composition, and Initialize needs it to be non-null.
        [Import]
        public IRegionManager regionManager;

        public void Initialize()
        {
            regionManager.RegisterViewWithRegion("MainRegion", typeof(JobListView));
            Controls.BackupController.Instance.Init();
        }
    }
}
