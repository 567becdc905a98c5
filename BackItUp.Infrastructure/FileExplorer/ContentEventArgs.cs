using System;

namespace FileExplorer.Helper
{
    public class ContentEventArgs<T> : EventArgs
    {
        public ContentEventArgs(T content, bool isProperty)
        {
            Content = content;
            IsProperty = isProperty;
        }

        public T Content { get; private set; }

        /// <summary>
        /// True when the item's own check changed (set on it, or worked out from its children);
        /// false when it only followed its parent's check.
        /// </summary>
        public bool IsProperty { get; private set; }
    }
}
