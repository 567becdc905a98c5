// Texts and images of the application. The table is Utilities/Common/Resources.txt, embedded in this
// assembly; it is the only place where IDS_ texts are written. IMG_ entries name an image under
// Resources/Images. The IDS_ texts are also put into the application's resources, so XAML
// ({DynamicResource IDS_...}) reaches them by key.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BackItUp.Infrastructure.Provider;
using BackItUp.NLogger;

namespace Utilities.Common
{
    public static class ResourceProvider
    {
        private const string ImageFolderUri = "pack://application:,,,/BackItUp.Infrastructure;component/Resources/Images/";
        private static readonly Dictionary<string, string> table;
        private static readonly Dictionary<string, ImageSource> images = new Dictionary<string, ImageSource>();

        static ResourceProvider()
        {
            using (var stream = typeof(ResourceProvider).Assembly.GetManifestResourceStream("Utilities.Common.Resources.txt"))
            {
                table = ResourceTable.Read(stream);
            }
            AddTextsToApplicationResources();
        }

        public static string AppTitle
        {
            get { return LoadString("IDS_APP_TITLE"); }
        }

        /// <summary>
        /// Gets the text of a key. An image key gives the image's URI. A key missing from the
        /// table is logged and given back as the text.
        /// </summary>
        public static string LoadString(string key)
        {
            string value;
            if (key == null || !table.TryGetValue(key, out value))
            {
                LogHelper.UILogger.ErrorFormat("Resource key not found: {0}", key);
                return key;
            }
            return IsImageKey(key) ? ImageFolderUri + value : value;
        }

        /// <summary>
        /// Gets the image of an IMG_ key, or null (logged) when the table has no such image.
        /// </summary>
        public static ImageSource LoadImageSource(string key)
        {
            string file;
            if (key == null || !IsImageKey(key) || !table.TryGetValue(key, out file))
            {
                LogHelper.UILogger.ErrorFormat("Image key not found: {0}", key);
                return null;
            }

            lock (images)
            {
                ImageSource image;
                if (!images.TryGetValue(file, out image))
                {
                    var bitmap = new BitmapImage(new System.Uri(ImageFolderUri + file));
                    bitmap.Freeze();
                    image = bitmap;
                    images[file] = image;
                }
                return image;
            }
        }

        /// <summary>
        /// Gets a resource by key: an IMG_Path_ key gives the image's URI (a string), any other
        /// IMG_ key the image, and an IDS_ key its text.
        /// </summary>
        public static object LoadResource(string key)
        {
            if (key != null && IsImageKey(key) && !key.StartsWith("IMG_Path_"))
            {
                return LoadImageSource(key);
            }
            return LoadString(key);
        }

        private static bool IsImageKey(string key)
        {
            return key.StartsWith("IMG_");
        }

        private static void AddTextsToApplicationResources()
        {
            Application application = Application.Current;
            if (application == null)
            {
                return;
            }

            System.Action add = () =>
            {
                foreach (KeyValuePair<string, string> entry in table)
                {
                    if (!IsImageKey(entry.Key) && !application.Resources.Contains(entry.Key))
                    {
                        application.Resources[entry.Key] = entry.Value;
                    }
                }
            };

            // The first use may come from a worker thread; the resources are changed on the UI thread.
            if (application.Dispatcher.CheckAccess())
            {
                add();
            }
            else
            {
                application.Dispatcher.BeginInvoke(add);
            }
        }
    }
}
