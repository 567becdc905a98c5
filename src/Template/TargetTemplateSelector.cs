/*
 * Picks the WPF data template for one backup target by its JobTarget kind: online targets get
 * CloudTemplate, NAS targets get NASTemplate, and every other kind gets LocalTargetTemplate. The
 * three templates are plain settable properties, and each call reads them as they stand at that
 * moment.
 */
using BIUCore.Models;
using System.Windows;
using System.Windows.Controls;

namespace BackItUp.Modules.Backup.Template
{
    public class TargetTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LocalTargetTemplate { get; set; }
        public DataTemplate NASTemplate { get; set; }
        public DataTemplate CloudTemplate { get; set; }

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            DataTemplate template = LocalTargetTemplate;
            // The item must be a boxed JobTarget: a null item or an item of any other type makes
            // this cast throw.
            JobTarget type = (JobTarget)item;
            switch (type)
            {
                case JobTarget.Online:
                    template = CloudTemplate;
                    break;
                // Network storage uses NASTemplate; every kind that is neither online nor network
                // storage uses LocalTargetTemplate.
                case JobTarget.NAS:
                    template = NASTemplate;
                    break;
                default:
                    template = LocalTargetTemplate;
                    break;
            }
            return template;
        }
    }
}
