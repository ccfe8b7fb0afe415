using System;
using System.Collections.Generic;
using System.IO;

namespace FileServer
{
    /// <summary>
    /// Lists the site files of the configuration directory that ServerHost.Start loads, one site
    /// per file, by bare file name in ordinal order. A missing directory lists no site.
    /// </summary>
    internal sealed class SiteConfigReader
    {
        private readonly List<string> fileNames = new List<string>();

        public SiteConfigReader(string dir)
        {
            if (!Directory.Exists(dir)) { return; }
            foreach (string file in Directory.GetFiles(dir)) { fileNames.Add(Path.GetFileName(file)); }
            fileNames.Sort(StringComparer.Ordinal);
        }

        public int Count() => fileNames.Count;
        public List<string> FileNames() => fileNames;
    }
}
