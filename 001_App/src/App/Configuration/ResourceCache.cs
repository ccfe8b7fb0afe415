using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Mono.Unix;
using Mono.Unix.Native;
using App.Native;
using App.Resources;
using FileServer;

namespace App.Configuration
{
    #region ResourceCache

    class ResourceCache
    {
        private static Dictionary<string, CacheIndex> jwsClasses = new Dictionary<string, CacheIndex>();
        private static Dictionary<string, ArchiveReader> JxLibs = new Dictionary<string, ArchiveReader>();
        private static object readLock = new object();
        private static object readLockJxLibs = new object();

        ~ResourceCache()
        {
            foreach (ArchiveReader lib in JxLibs.Values)
            {
                lib.Dispose();
            }
        }

        public static string ReadText(string path)
        {
            ulong hash = GetFileStamp(path);
            if (hash < 1)
            {
                return StringDecoder.GetString3();
            }
            lock (readLock)
            {
                CacheIndex cls = null;
                if (!jwsClasses.TryGetValue(path, out cls) || cls.GetContentHash() != hash)
                {
                    try
                    {
                        cls = new CacheIndex(path);
                        jwsClasses[path] = cls;
                        return cls.GetOutputPath();
                    }
                    catch
                    {
                        return StringDecoder.GetString3();
                    }
                }

                return cls.GetOutputPath();
            }
        }

        public static PageEntry GetPageEntry(string path, long id)
        {
            ulong hash = GetFileStamp(path);
            if (hash < 1)
            {
                return null;
            }
            lock (readLock)
            {
                CacheIndex cls = null;
                if (!jwsClasses.TryGetValue(path, out cls) || cls.GetContentHash() != hash)
                {
                    try
                    {
                        cls = new CacheIndex(path);
                        jwsClasses[path] = cls;
                        return cls.FindPageById(id);
                    }
                    catch
                    {
                        return null;
                    }
                }
                return cls.FindPageById(id);
            }
        }

        public static BlobEntry GetBlobEntry(string path, long id)
        {
            ulong hash = GetFileStamp(path);
            if (hash < 1)
            {
                return null;
            }
            lock (readLock)
            {
                CacheIndex cls = null;
                if (!jwsClasses.TryGetValue(path, out cls) || cls.GetContentHash() != hash)
                {
                    try
                    {
                        cls = new CacheIndex(path);
                        jwsClasses[path] = cls;
                        return cls.FindBlobById(id);
                    }
                    catch
                    {
                        return null;
                    }
                }

                return cls.FindBlobById(id);
            }
        }

        public static byte[] ReadChunk(string path, int encoding, long offset)
        {
            ArchiveReader lib;
            ulong hash = GetFileStamp(path);
            
            lock (readLockJxLibs)
            {
                if (!JxLibs.TryGetValue(path, out lib))
                {
                    try
                    {
                        lib = new ArchiveReader(path);
                    }
                    catch
                    {
                        return null;
                    }
                    if (lib == null)
                    {
                        return null;
                    }
                    try
                    {
                        JxLibs[path] = lib;
                    }
                    catch
                    {
                        return null;
                    }
                }
                else if (hash != lib.Fingerprint)
                { // reload
                    try
                    {
                        lib = new ArchiveReader(path);
                    }
                    catch
                    {
                        return null;
                    }
                    if (lib == null)
                    {
                        return null;
                    }
                    try
                    {
                        JxLibs[path] = lib;
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            return lib.ReadChunk(encoding, offset);
        }

        public static ulong GetFileStamp(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return 0;
            }
            if (!File.Exists(path))
            {
                return 0;
            }
            FileInfo fi = new FileInfo(path);
            long time = fi.LastWriteTime.ToFileTime();
            long length = fi.Length;
            return HashStamp(length, time);
        }

        public static ulong HashStamp(long length, long time)
        {
            return (ulong)(string.Format(StringDecoder.LookupString927(), length, time).GetHashCode());
        }

        internal delegate void ChangedHandler(string path);
        internal static ChangedHandler Changed = null;
        public static void NotifyChanged(string path)
        {
            var handler = Changed;
            if (handler == null) return;

            handler(path);
        }
    }
    #endregion

    #region jws_method_info

    class PageEntry
    {
        public long Id;
        public int Flags;
        public long Timestamp;
        public string Path = StringDecoder.GetString3();
        public string Label = StringDecoder.GetString3();
    }

    #endregion

    #region jws_var_info
    class BlobEntry
    {
        public long Id;
        public int Flags;
        public long Timestamp;
        public string Path = StringDecoder.GetString3();
        public string Label = StringDecoder.GetString3();
    }
    #endregion

    #region CacheIndex

    class CacheIndex
    {
        ulong hash;
        PageEntry[] _jws_methods = new PageEntry[0];
        BlobEntry[] _jws_vars = new BlobEntry[0];
        string code = StringDecoder.GetString3();
        string directory = StringDecoder.GetString3();

        public CacheIndex(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            FileInfo fi = new FileInfo(path);
            directory = fi.DirectoryName;
            long length = fi.Length;
            long time = fi.LastWriteTime.ToFileTime();
            hash = ResourceCache.HashStamp(length, time);
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.Load(path);
            if (!xd.HasChildNodes)
            {
                throw new Exception(StringDecoder.LookupString928());
            }

            read_code(xd);
            read_methods(xd);
            read_vars(xd);
            xd = null;
        }

        public ulong GetContentHash() { return hash; }

        public int GetBlobCount() { return _jws_vars.Length; }
        public int GetPageCount() { return _jws_methods.Length; }

        public BlobEntry[] GetBlobEntries() { return _jws_vars; }
        public PageEntry[] GetPageEntries() { return _jws_methods; }

        public PageEntry FindPageById(long id)
        {
            foreach (PageEntry method in _jws_methods)
            {
                if (method.Id == id)
                    return method;
            }
            return null;
        }

        public PageEntry FindPageByName(string name)
        {
            foreach (PageEntry method in _jws_methods)
            {
                if (method.Path.ToLower() == name.ToLower())
                    return method;
            }
            return null;
        }

        public BlobEntry FindBlobById(long id)
        {
            foreach (BlobEntry field in _jws_vars)
            {
                if (field.Id == id)
                    return field;
            }
            return null;
        }

        public BlobEntry FindBlobByName(string name)
        {
            foreach (BlobEntry field in _jws_vars)
            {
                if (field.Path.ToLower() == name.ToLower())
                    return field;
            }
            return null;
        }

        public string GetOutputPath()
        {
            return code;
        }

        public long GetMaxPageId()
        {
            long id = 0;
            foreach (PageEntry method in _jws_methods)
            {
                if (method.Id > id)
                {
                    id = method.Id;
                }
            }
            return id;
        }
        public long GetMaxBlobId()
        {
            long id = 0;
            foreach (BlobEntry field in _jws_vars)
            {
                if (field.Id > id)
                {
                    id = field.Id;
                }
            }
            return id;
        }

        private void read_code(XmlDocument xd)
        {
            XmlNodeList nlCode = xd.GetElementsByTagName(StringDecoder.LookupString929());
            if (nlCode.Count < 1) return;

            XmlElement xe = (XmlElement)nlCode[0];
            if (xe.GetAttribute(StringDecoder.LookupString930()) != StringDecoder.LookupString931())
            {
                return;
            }
            code = xe.GetAttribute(StringDecoder.LookupString932());
            if (string.IsNullOrEmpty(code))
                return;

            if (code[0] != '/' || code.Length <= 1 || code[1] != ':' || code[2] != '\\')
            {// relative path
                code = Path.Combine(directory, code);
            }
        }

        private void read_methods(XmlDocument xd)
        {
            XmlNodeList nlMethods = xd.GetElementsByTagName(StringDecoder.LookupString933());
            if (nlMethods == null || nlMethods.Count < 1) return;

            _jws_methods = new PageEntry[nlMethods.Count];

            for (int i = 0; i < nlMethods.Count; i++)
            {
                XmlNode node = nlMethods[i];
                XmlElement xeMethod = (XmlElement)node;

                _jws_methods[i] = new PageEntry();
                _jws_methods[i].Path = Path.Combine(directory, xeMethod.GetAttribute(StringDecoder.LookupString934()));
                _jws_methods[i].Id = long.Parse(xeMethod.GetAttribute(StringDecoder.LookupString935()));

                if (node.HasChildNodes)
                {
                    foreach (var item in node.ChildNodes)
                    {
                        XmlElement xeHeader = (XmlElement)item;
                        if (xeHeader.Attributes.Count >= 1)
                        {
                            string key = xeHeader.Attributes[StringDecoder.LookupString930()].Value;
                            string value = xeHeader.Attributes[StringDecoder.LookupString936()].Value;
                            if (key == StringDecoder.LookupString937())
                            {
                                _jws_methods[i].Flags = int.Parse(value);
                            }
                            if (key == StringDecoder.LookupString938())
                            {
                                _jws_methods[i].Label = value;
                            }
                            if (key == StringDecoder.LookupString939())
                            {
                                _jws_methods[i].Timestamp = long.Parse(value);
                            }
                        }
                    }
                }
            }
        }

        private void read_vars(XmlDocument xd)
        {
            XmlNodeList nlvars = xd.GetElementsByTagName(StringDecoder.LookupString940());
            if (nlvars == null || nlvars.Count < 1) return;

            _jws_vars = new BlobEntry[nlvars.Count];

            for (int i = 0; i < nlvars.Count; i++)
            {
                XmlNode node = nlvars[i];
                XmlElement xeVar = (XmlElement)node;

                _jws_vars[i] = new BlobEntry();
                _jws_vars[i].Path = Path.Combine(directory, xeVar.GetAttribute(StringDecoder.LookupString934()));
                _jws_vars[i].Id = long.Parse(xeVar.GetAttribute(StringDecoder.LookupString935()));

                if (node.HasChildNodes)
                {
                    foreach (var item in node.ChildNodes)
                    {
                        XmlElement xeHeader = (XmlElement)item;
                        if (xeHeader.Attributes.Count >= 1)
                        {
                            string key = xeHeader.Attributes[StringDecoder.LookupString930()].Value;
                            string value = xeHeader.Attributes[StringDecoder.LookupString936()].Value;
                            if (key == StringDecoder.LookupString937())
                            {
                                _jws_vars[i].Flags = int.Parse(value);
                            }
                            if (key == StringDecoder.LookupString938())
                            {
                                _jws_vars[i].Label = value;
                            }
                            if (key == StringDecoder.LookupString939())
                            {
                                _jws_vars[i].Timestamp = long.Parse(value);
                            }
                        }
                    }
                }
            }
        }
    }

    #endregion

    class CacheRequestHandler
    {
        NativeBuffer connection;
        bool compress;
        bool keep_alive;
        IoChannel connectionData;
        string request;
        string uri;
        string qry;
        string request_type = StringDecoder.GetString3();
        long var_or_method_number = 0;
        long length = 0;
        string reply_type = StringDecoder.GetString3();

        public CacheRequestHandler(IoChannel channel, NativeBuffer buffer, string path, string requestUri, string query, bool gzip, bool keepAlive)
        {
            request = path;
            connection = buffer;
            qry = query;
            compress = gzip;
            keep_alive = keepAlive;
            uri = requestUri;
            connectionData = channel;
        }

        void OnSent(IoChannel sender, object session, bool faulted)
        {
            NativeBuffer connection = (NativeBuffer)session;
            if (connection.released && !faulted)
            {
                ConnectionManager.ServeConnection(connection);
            }
            else
            {
                sender.Release();
            }
        }
        public void Process()
        {
            try
            {
                ParseQuery();
            }
            catch (Exception)
            {
                byte[] error = ResponseFactory.CreateErrorResponse(uri);
                connection.released = false;
                if (!SendExtensions.SendAsync(connectionData, error, connection, OnSent))
                {
                    connection.Free();
                    connectionData.Release();
                }
                connection = null;
                return;
            }
            if (request_type == StringDecoder.CachedText638())
            {
                string path = ResourceCache.ReadText(request);
                if (string.IsNullOrEmpty(path))
                {
                    connectionData.Release();
                    return;
                }

                bool compress = compress_jwshttpd();
                if (compress)
                {
                    string compressed_path = GzipFileCache.GetCachedPath(path);
                    if (!string.IsNullOrEmpty(compressed_path) && File.Exists(compressed_path))
                    {
                        long fileLengthC = new FileInfo(compressed_path).Length;
                        byte[] headerC = ResponseFactory.CreateHeaders(ResponseFactory.GetMimeType(StringDecoder.GetString68()), fileLengthC, StringDecoder.GetString3(), DateTime.Now, keep_alive, true, null);
                        int fhc = Syscall.open(compressed_path, OpenFlags.O_RDONLY);
                        if (fhc < 0)
                        {
                            throw new IOException();
                        }
                        connection.released = keep_alive;
                        if (!SendExtensions.SendAsync(connectionData, headerC, 0, headerC.Length, fhc, 0, (int)fileLengthC, connection, OnSent))
                        {
                            connection.Free();
                            connectionData.Release();
                        }
                        connection = null;
                        return;
                    }
                }

                byte[] bytes = File.ReadAllBytes(path);
                byte[] zipped = null;
                byte[] resb = null;

                if (compress)
                {
                    try
                    {
                        zipped = PlatformNative.GzipCompress(bytes);
                    }
                    catch
                    {
                        compress = false;
                    }
                }

                int length = 0;
                if (compress)
                {
                    length = zipped.Length;
                }
                else
                {
                    length = bytes.Length;
                }

                byte[] header = ResponseFactory.CreateHeaders(ResponseFactory.GetMimeType(StringDecoder.GetString68()), length, StringDecoder.GetString3(), DateTime.Now, keep_alive, compress, null);
                if (compress)
                {
                    resb = PlatformNative.ConcatBytes(header, zipped);
                }
                else
                {
                    resb = PlatformNative.ConcatBytes(header, bytes);
                }

                connection.released = keep_alive;
                if (!SendExtensions.SendAsync(connectionData, resb, connection, OnSent))
                {
                    connectionData.Release();
                    connection.Free();
                }
                connection = null;
                return;
            }
            else if (request_type == StringDecoder.LookupString941())
            {
                SendChunk();
                return;
            }
            connectionData.Release();
            connection = null;
            connectionData = null;
        }

        public void SendChunk()
        {
            string path = StringDecoder.GetString3();
            int offset = 0;
            try
            {
                if (reply_type == StringDecoder.LookupString933())
                {
                    PageEntry page = ResourceCache.GetPageEntry(request, var_or_method_number);
                    path = page.Path;
                    offset = page.Flags;
                }
                else if (reply_type == StringDecoder.LookupString940())
                {
                    BlobEntry blob = ResourceCache.GetBlobEntry(request, var_or_method_number);
                    path = blob.Path;
                    offset = blob.Flags;
                }
            }
            catch
            {
                connectionData.Release();
                return;
            }

            byte[] bytes = ResourceCache.ReadChunk(path, offset, length);
            if (bytes == null)
            {
                connectionData.Release();
                return;
            }
            
            byte[] resb = PlatformNative.ConcatBytes(Encoding.ASCII.GetBytes(
                string.Format(StringDecoder.LookupString942(),
                ResponseFactory.ServerHeader,
                bytes.Length,
                reply_type,
                DateTime.UtcNow.ToString(StringDecoder.CachedText531()),
                keep_alive ? StringDecoder.LookupString783() : StringDecoder.LookupString782()
                )
                ), bytes);
            connection.released = keep_alive;
            if (!SendExtensions.SendAsync(connectionData, resb, 0, resb.Length, connection, OnSent))
            {
                connection.Free();
                connectionData.Release();
            }
            connection = null;
            return;
        }

        public void ParseQuery()
        {
            if (string.IsNullOrEmpty(qry)) return;
            string[] queries = qry.Split('&');
            if (queries == null || queries.Length < 1) return;
            foreach (string item in queries)
            {
                int offset = item.IndexOf(StringDecoder.GetString8());
                if (offset > 0)
                {
                    string key = item.Substring(0, offset);
                    string value = item.Substring(offset + 1);
                    key = key.Trim().ToLower();
                    value = value.Trim().ToLower();
                    if (key == StringDecoder.LookupString943())
                    {
                        request_type = value;
                        if (StringDecoder.CachedText638() == request_type)
                            break;
                        if ((request_type != StringDecoder.CachedText638()) 
                            && (request_type != StringDecoder.LookupString941())
                            )
                        {
                            throw new Exception(StringDecoder.LookupString944() + request_type);
                        }
                    }
                    if (key == StringDecoder.LookupString945())
                        var_or_method_number = long.Parse(value);
                    if (key == StringDecoder.LookupString946())
                        length = long.Parse(value);
                    if (key == StringDecoder.LookupString947())
                    {
                        reply_type = value;
                        if (
                            reply_type.ToLower() != StringDecoder.LookupString933()
                            && reply_type != StringDecoder.LookupString940()
                            )
                        {
                            throw new Exception();
                        }
                    }
                }
            }
        }
        bool compress_jwshttpd()
        {
            return compress;
        }
    }
}
