// Stand-in for Prism 4's Microsoft.Practices.ServiceLocation (CommonServiceLocator 1.x): only the members the callers use.
using System;

namespace Microsoft.Practices.ServiceLocation
{
    public delegate IServiceLocator ServiceLocatorProvider();

    /// <summary>
    /// The library's IServiceLocator also derives from IServiceProvider and has keyed lookups and
    /// GetAllInstances; this one resolves by type only.
    /// </summary>
    public interface IServiceLocator
    {
        object GetInstance(Type serviceType);

        TService GetInstance<TService>();
    }

    public static class ServiceLocator
    {
        private static ServiceLocatorProvider currentProvider;

        public static IServiceLocator Current
        {
            get
            {
                if (currentProvider == null)
                {
                    throw new InvalidOperationException("ServiceLocator.SetLocatorProvider must be called first.");
                }
                return currentProvider();
            }
        }

        public static void SetLocatorProvider(ServiceLocatorProvider newProvider)
        {
            currentProvider = newProvider;
        }
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    public abstract class ServiceLocatorImplBase : IServiceLocator
    {
        public object GetInstance(Type serviceType)
        {
            try
            {
                return DoGetInstance(serviceType);
            }
            catch (ActivationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ActivationException(string.Format("Activation error resolving {0}", serviceType), ex);
            }
        }

        public TService GetInstance<TService>()
        {
            return (TService)GetInstance(typeof(TService));
        }

        protected abstract object DoGetInstance(Type serviceType);
    }
}
