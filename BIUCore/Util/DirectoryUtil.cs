using System.IO;
using System.Linq;

namespace BIUCore.Util
{
    public static class DirectoryUtil
    {
        /// <summary>
        /// The bytes of all files under the folder, 0 when it does not exist.
        /// </summary>
        public static long GetSize(string folder)
        {
            DirectoryInfo directory = new DirectoryInfo(folder);
            return directory.Exists ? directory.GetFiles("*", SearchOption.AllDirectories).Sum(file => file.Length) : 0;
        }
    }
}
