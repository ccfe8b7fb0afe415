/*
 * Reads a text file of name=value settings into a dictionary that maps each name to every value
 * given for it, in file order, and looks values up by name regardless of case. ParseFile checks
 * and expands the path, then hands the open stream to ParseStream. ParseStream drops blanks and
 * comments through CleanLine and joins a brace-opened block over the following lines until one
 * ends with '}'. It then splits each entry with TryParsePair, and AddValue appends the result.
 * GetValue returns a lone value as is and joins repeated values with a separator.
 */
namespace App.Native {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using App.Resources;
    public static class ConfigParser {
        /// <summary>
        /// Delegates to FindValue, so a null dictionary and an absent name both give the same
        /// fallback string.
        /// </summary>
        public static string GetValue(Dictionary<string, List<string>> dict, string key) {
            return FindValue(dict, key);
        }
        public static Dictionary<string, List<string>> ParseFile(string file) {
            // Whitespace-only paths are rejected here along with null and empty ones, before
            // GetFullPath sees them.
            if (String.IsNullOrEmpty(file) || String.IsNullOrEmpty(file.Trim())) {
                throw new Exception(StringDecoder.GetString0());
            }
            // Relative paths resolve against the process working directory, so the missing-file
            // message shows the absolute path.
            file = System.IO.Path.GetFullPath(file);
            if (!File.Exists(file)) {
                throw new Exception(StringDecoder.GetString1() + file + StringDecoder.GetString2());
            }
            // The stream is disposed once ParseStream returns, so the dictionary keeps no link to
            // the file.
            using (var fs = File.OpenRead(file)) {
                return ParseStream(fs);
            }
        }
        /// <summary>
        /// A null stream gives null rather than an empty dictionary. Parsing always restarts from
        /// the start of the stream, whatever its current position.
        /// </summary>
        public static Dictionary<string, List<string>> ParseStream(FileStream fs) {
            if (fs == null) {
                return null;
            }
            fs.Seek(0, SeekOrigin.Begin);
            var reader = new StreamReader(fs);
            var rslt = new Dictionary<string, List<string>>();
            string line;
            string key = StringDecoder.GetString3();
            string value = StringDecoder.GetString3();
            
            // The loop continues while data remains or the line just read is non-empty, so a last
            // line with no trailing newline is still parsed.
            for (line = reader.ReadLine(); !reader.EndOfStream || !String.IsNullOrEmpty(line); line = reader.ReadLine()) {
                line = CleanLine(line);
                if (String.IsNullOrEmpty(line)) {
                    continue;
                }
                // Three different substrings are all rewritten to the same replacement text, so
                // the checks below see one normal form.
                line = line.Replace(StringDecoder.GetString4(), StringDecoder.GetString5());
                line = line.Replace(StringDecoder.GetString6(), StringDecoder.GetString5());
                line = line.Replace(StringDecoder.GetString7(), StringDecoder.GetString5());
                int firstEqualIndex = line.IndexOf(StringDecoder.GetString8());
                // A line is parsed on its own when it has no '{', when the first match of one
                // marker does not sit directly after the first match of the other, or when it ends
                // with a closing marker. Only otherwise does it open a block that spans the
                // following lines.
                if (line.IndexOf('{') == -1 || line.IndexOf(StringDecoder.GetString9()) != (firstEqualIndex + 1) || line.EndsWith(StringDecoder.GetString10())) {
                    // Both outputs are reset before each parse, because TryParsePair can assign
                    // the name and still return false on an empty value.
                    key = StringDecoder.GetString3();
                    value = StringDecoder.GetString3();
                    if (TryParsePair(line, ref key, ref value)) {
                        AddValue(rslt, key, value);
                    }

                    continue;
                }

                // Following lines are appended with a separator, skipping blank and comment lines,
                // until the joined text ends in '}' or the input ends. For example, "a={", "x" and
                // "}" become "a={" + sep + "x" + sep + "}", which is then parsed as one entry.
                var lastLine = line;
                for (line = reader.ReadLine(); !String.IsNullOrEmpty(line) || !reader.EndOfStream; line = reader.ReadLine()) {
                    line = CleanLine(line);
                    if (String.IsNullOrEmpty(line)) {
                        continue;
                    }

                    lastLine += StringDecoder.GetString11() + line;
                    // Only a '}' at the very end of the joined text closes the block; a '}'
                    // earlier on a line does not.
                    if (lastLine[lastLine.Length - 1] == '}') {
                        break;
                    }
                }

                key = StringDecoder.GetString3();
                value = StringDecoder.GetString3();
                if (TryParsePair(lastLine, ref key, ref value)) {
                    AddValue(rslt, key, value);
                }
            }

            return rslt;
        }

        /// <summary>
        /// Both sides are lowercased, so "Port" and "PORT" find the same entry, and the first
        /// matching key with a non-empty list wins. A single value is returned as is, and longer
        /// lists are joined with the separator from GetString12.
        /// </summary>
        private static string FindValue(Dictionary<string, List<string>> dict, string key) {
            if (dict == null) {
                return StringDecoder.GetString3();
            }
            key = key.ToLower();
            foreach (var item in dict.Keys) {
                if (item.ToLower() != key) {
                    continue;
                }

                var value = dict[item];
                if (value == null || value.Count < 1) {
                    continue;
                }

                if (value.Count == 1) {
                    return value[0];
                }

                var content = value.ToArray();
                return String.Join(StringDecoder.GetString12(), content);
            }

            return StringDecoder.GetString3();
        }

        /// <summary>
        /// Trims tabs and spaces at both ends. It returns null for a blank line, for a line
        /// starting with '#' and for a line starting with GetString13's prefix; otherwise it cuts
        /// everything from the first '#' on. For example, "  port = 80 # web" becomes "port = 80",
        /// and a '#' inside a value ends the value too.
        /// </summary>
        private static string CleanLine(string s) {
            if (String.IsNullOrEmpty(s)) {
                return s;
            }
            s = s.Trim(new char[] {
                '\t', 
                ' '
            });
            if (String.IsNullOrEmpty(s)) {
                return null;
            }
            if (s[0] == '#') {
                return null;
            }
            if ((s.StartsWith(StringDecoder.GetString13()))) {
                return null;
            }
            int i = s.IndexOf('#');
            if (i > 0) {
                s = s.Substring(0, i).Trim(new char[] {
                    '\t', 
                    ' '
                });
            }
            return s;
        }

        /// <summary>
        /// Entries with an empty name or value are dropped. A repeated name appends to its list
        /// instead of replacing it, which keeps file order. Names keep their written case, and
        /// FindValue compares them lowercased.
        /// </summary>
        private static void AddValue(Dictionary<string, List<string>> dict, string name, string value) {
            if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(value)) {
                return;
            }
            if (dict.ContainsKey(name)) {
                dict[name].Add(value);
                return;
            }
            dict.Add(name, new List<string>());
            dict[name].Add(value);
        }

        /// <summary>
        /// Splits at the first '=', so later '=' characters stay in the value; a missing '=' or one
        /// in first or last position fails. Both halves pass through CleanLine, so either one
        /// failing when it ends up empty or starts with '#'. For example, "a = b=c" gives name "a"
        /// and value "b=c".
        /// </summary>
        private static bool TryParsePair(string s, ref string name, ref string value) {
            if (String.IsNullOrEmpty(s)) {
                return false;
            }
            int equalsIndex = s.IndexOf('=');
            if (equalsIndex == -1 || equalsIndex == 0 || equalsIndex == s.Length - 1) {
                return false;
            }
            name = s.Substring(0, equalsIndex);
            name = CleanLine(name);
            if (String.IsNullOrEmpty(name)) {
                return false;
            }
            value = s.Substring(equalsIndex + 1);
            value = CleanLine(value);
            if (String.IsNullOrEmpty(value)) {
                return false;
            }
            return true;
        }
    }
}
