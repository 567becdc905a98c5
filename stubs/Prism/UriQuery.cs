// Stand-in for Prism 4's Microsoft.Practices.Prism.UriQuery: the query part of a navigation Uri.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism
{
    public class UriQuery
    {
        private readonly Dictionary<string, string> entries = new Dictionary<string, string>();

        public UriQuery(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                return;
            }
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                this.entries[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
            }
        }

        /// <summary>The value of the key; null when the query has no such key.</summary>
        public string this[string key]
        {
            get
            {
                string value;
                return this.entries.TryGetValue(key, out value) ? value : null;
            }
        }
    }
}
