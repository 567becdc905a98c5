using System;
using System.Collections.Generic;
using BackItUp.NLogger;
using Microsoft.Practices.Prism.Regions;

namespace BackItUp.Infrastructure.Navigation
{
    /// <summary>
    /// Navigation with NavigationParameters: the parameters are kept here under an id that the Uri's query carries,
    /// so the view that is opened, and a later Back through the region's journal, find the same object.
    /// </summary>
    public static partial class NavigationExtensions
    {
        private const string ParametersIdKey = "NavigationParametersId";
        private static readonly Dictionary<string, NavigationParameters> parametersById = new Dictionary<string, NavigationParameters>();

        /// <summary>
        /// Navigates the region to the view named by target with the parameters. A navigation that fails is logged.
        /// </summary>
        public static void RequestNavigate(this IRegion region, Uri target, NavigationParameters parameters, Action<NavigationResult> navigationCallback = null)
        {
            parameters = parameters ?? new NavigationParameters();
            lock (parametersById)
            {
                if (parameters.NavigationId == null)
                {
                    parameters.NavigationId = Guid.NewGuid().ToString("N");
                }
                parametersById[parameters.NavigationId] = parameters;
            }

            var uri = new Uri(target.OriginalString + "?" + ParametersIdKey + "=" + parameters.NavigationId, UriKind.Relative);
            region.RequestNavigate(uri, result =>
            {
                if (result.Result != true)
                {
                    LogHelper.UILogger.Error(string.Format("Navigation of {0} to {1} failed", region.Name, target), result.Error);
                }
                if (navigationCallback != null)
                {
                    navigationCallback(result);
                }
            });
        }

        /// <summary>
        /// The parameters the navigation was given; empty when it was given none.
        /// </summary>
        public static NavigationParameters GetNavigationParameters(this NavigationContext navigationContext)
        {
            var id = navigationContext.Parameters[ParametersIdKey];
            NavigationParameters parameters = null;
            if (id != null)
            {
                lock (parametersById)
                {
                    parametersById.TryGetValue(id, out parameters);
                }
            }
            return parameters ?? new NavigationParameters();
        }

        /// <summary>
        /// Forgets all kept parameters, once no journal entry can lead back to them.
        /// </summary>
        internal static void ClearParameters()
        {
            lock (parametersById)
            {
                parametersById.Clear();
            }
        }
    }
}
