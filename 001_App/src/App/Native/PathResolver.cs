/*
 * Splits a path setting into a name and an absolute directory. If the separator from GetString11
 * is missing, first, or in the last two positions, the whole string becomes the path and the name
 * is set to the GetString16 text. Otherwise the part before the separator becomes the name and the
 * part after it the path. Relative paths are combined with the executable's directory and
 * normalized; empty input returns false and leaves both outputs unchanged.
 */
namespace App.Native {
    using System;
    using App.Resources;
    internal static class PathResolver {
        public static bool TryResolvePath(string s, ref string name, ref string path) {
            if (String.IsNullOrEmpty(s)) {
                return false;
            }
            int index = s.IndexOf(StringDecoder.GetString11());
            // index < 1 also catches a separator at position 0, and index > Length - 2 catches one
            // as the final character, so both halves of a split are non-empty.
            if (index < 1 || index > s.Length - 2) {
                s = s.Trim();
                if (s[0] != '/') {
                    s = System.IO.Path.Combine(PlatformNative.GetExecutableDirectory(), s);
                }

                if (s[s.Length - 1] != '/') {
                    s += StringDecoder.GetString16();
                }

                name = StringDecoder.GetString16();
                path = System.IO.Path.GetFullPath(s);
                return true;
            }

            name = s.Substring(0, index);
            name = name.Trim();
            // The name gets the GetString16 text as prefix unless it starts with '/', and as
            // suffix unless it ends with '/'.
            if (name[0] != '/') {
                name = StringDecoder.GetString16() + name;
            }

            if (name[name.Length - 1] != '/') {
                name += StringDecoder.GetString16();
            }

            path = s.Substring(index + 1);
            path = path.Trim();
            if (path[0] != '/') {
                path = System.IO.Path.Combine(PlatformNative.GetExecutableDirectory(), path);
            }

            path = System.IO.Path.GetFullPath(path);
            // The path always ends with the platform separator, so file names can be appended
            // directly.
            if (path[path.Length - 1] != System.IO.Path.DirectorySeparatorChar) {
                path += System.IO.Path.DirectorySeparatorChar;
            }

            return true;
        }
    }
}
