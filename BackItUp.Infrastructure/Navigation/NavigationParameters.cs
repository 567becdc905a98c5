using System.Collections.Generic;

namespace BackItUp.Infrastructure.Navigation
{
    /// <summary>
    /// Objects handed to the view that a navigation opens (Prism 4 passes only strings in the Uri).
    /// A key that was never added gives null.
    /// </summary>
    public partial class NavigationParameters
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        /// <summary>
        /// The key under which navigation finds these parameters again (NavigationExtensions).
        /// </summary>
        internal string NavigationId { get; set; }

        public object this[string key]
        {
            get
            {
                object value;
                return this.parameters.TryGetValue(key, out value) ? value : null;
            }
        }

        public void Add(string key, object value)
        {
            this.parameters.Add(key, value);
        }

        /// <summary>
        /// Sets the value of a key, added or not.
        /// </summary>
        public void Update(string key, object value)
        {
            this.parameters[key] = value;
        }
    }
}
