using System;
using System.Linq;

namespace SetupHelper.Service
{
    public static class PathTraversalHelper
    {
        /// <summary>
        /// True when any segment of the path, on either separator, is "..".
        /// </summary>
        public static bool ContainsVulnerability(string path)
        {
            return !string.IsNullOrEmpty(path) && path.Split('\\', '/').Contains("..");
        }

        public static void ThrowIfContainsVulnerability(string path, string paramName)
        {
            if (ContainsVulnerability(path))
            {
                throw new ArgumentException($"The path '{path}' leaves its folder.", paramName);
            }
        }
    }
}
