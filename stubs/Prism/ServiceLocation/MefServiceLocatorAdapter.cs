// Stand-in for Prism 4's MEF extensions (Microsoft.Practices.Prism.MefExtensions): the service locator over a MEF container.
using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.Prism.MefExtensions
{
    public class MefServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly CompositionContainer compositionContainer;

        public MefServiceLocatorAdapter(CompositionContainer compositionContainer)
        {
            this.compositionContainer = compositionContainer;
        }

        protected override object DoGetInstance(Type serviceType)
        {
            var exports = this.compositionContainer.GetExports(serviceType, null, null).ToList();
            if (exports.Count > 0)
            {
                // More than one export of a contract is an error, as in Prism.
                return exports.Single().Value;
            }
            throw new ActivationException(string.Format("No export of {0}", serviceType));
        }
    }
}
