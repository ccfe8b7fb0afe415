using System;
using App.Resources;

namespace App.Configuration
{

    /// <summary>
    /// Parses upstream server configuration
    /// </summary>
    public class UpstreamParser
    {
        /// <summary>
        /// Parses an upstream server list with its options
        /// </summary>
        public static LocationRule ParseUpstreamList(string text)
        {
            LocationRule rule = new LocationRule();
            string scratch;
            int index;
            // Parse HTTP traffic balancing options
            if (text.IndexOf('|') > 0)
            {
                var bar = text.IndexOf('|');
                ParseOptions(text.Split('|')[1].Trim(), ref rule.Policy, ref rule.Label, ref rule.IsEnabled);
                text = text.Substring(0, bar);
            }
            // Parse server list
            scratch = StringDecoder.GetString3();
            index = 0;
            index = text.IndexOf(StringDecoder.GetString11());
            if (index < 1 || index > text.Length - 5)
            {
                return null;
            }
            rule.Prefix = text.Substring(0, index).Trim();
            if (rule.Prefix[0] != '/')
            {
                rule.Prefix = StringDecoder.GetString16() + rule.Prefix;
            }
            if (rule.Prefix[rule.Prefix.Length - 1] != '/')
            {
                rule.Prefix = rule.Prefix + StringDecoder.GetString16();
            }
            text = text.Substring(index + 1);
            text = text.Trim();
            if (text.Length < 5)
            {
                return null;
            }
            var parts = text.Split(new char[] { ',', ';' });
            if (parts.Length < 1)
            {
                return null;
            }
            var servers = new System.Collections.Generic.List<string>();
            foreach (var part in parts)
            {
                if (ParseServer(part.Trim(), ref scratch, ref index, ref scratch))
                {
                    servers.Add(part.Trim());
                }
            }
            if (servers.Count < 1)
            {
                return null;
            }
            rule.Tags = new string[servers.Count];
            rule.Ports = new int[servers.Count];
            rule.Aliases = new string[servers.Count];
            parts = new string[servers.Count];
            servers.CopyTo(parts);
            for (int n = 0; n < servers.Count; n++)
            {
                ParseServer(parts[n], ref rule.Tags[n], ref rule.Ports[n], ref rule.Aliases[n]);
            }
            return rule;
        }

        /// <summary>
        /// Parses a single server entry
        /// </summary>
        static bool ParseServer(string text, ref string host, ref int port, ref string path)
        {
            host = StringDecoder.GetString3();
            port = 0;
            path = StringDecoder.GetString3();
            text = text.Trim();
            if (string.IsNullOrEmpty(text) || text.Length < 6)
            {
                return false;
            }
            if (text.StartsWith(StringDecoder.LookupString808(), StringComparison.CurrentCultureIgnoreCase))
            {
                text = text.Substring(7);
            }
            if (text[text.Length - 1] != '/')
            {
                text = text + StringDecoder.GetString16();
            }
            if (text.Length < 5)
            {
                return false;
            }
            var position = text.IndexOf(StringDecoder.GetString16(), StringComparison.Ordinal);
            path = text.Substring(position);
            path = path.Trim();
            text = text.Substring(0, position);
            if (text.Length < 4)
            {
                return false;
            }
            position = text.IndexOf(StringDecoder.LookupString809(), StringComparison.Ordinal);
            if (position == -1 || position == text.Length - 1)
            {
                port = 80;
                host = text;
                if (position == text.Length - 1)
                {
                    host = host.Substring(0, host.Length - 1);
                }
                host = host.Trim();
                return true;
            }
            host = text.Substring(0, position);
            host = host.Trim();
            text = text.Substring(position + 1);
            if (!int.TryParse(text, out port))
            {
                port = 80;
            }
            if (port < 1)
            {
                port = 80;
            }
            if (port > 65534)
            {
                port = 80;
            }
            return true;
        }

        /// <summary>
        /// Parses balancing options
        /// </summary>
        static void ParseOptions(string text, ref UpstreamPolicy policy, ref string label, ref bool enabled)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            var options = text.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (options == null || options.Length < 1)
            {
                return;
            }
            foreach (var option in options)
            {
                var pair = option.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (pair == null || pair.Length < 1)
                {
                    continue;
                }
                var key = pair[0];
                var value = (pair.Length < 2) ? StringDecoder.GetString3() : pair[1];
                var lowered = key.ToLower();
                if (lowered == StringDecoder.LookupString1047())
                {
                    enabled = true;
                }
                else if (lowered == StringDecoder.LookupString890())
                {
                    if (value.ToLower() == StringDecoder.LookupString1049())
                    {
                        enabled = true;
                    }
                }
                else if (lowered == StringDecoder.LookupString1048())
                {
                    if (value.ToLower() == StringDecoder.LookupString910())
                    {
                        policy = UpstreamPolicy.Any;
                    }
                    else if (value.ToLower() == StringDecoder.LookupString1050())
                    {
                        policy = UpstreamPolicy.ByClientAddress;
                    }
                    else if (value.ToLower().StartsWith(StringDecoder.LookupString1051()))
                    {
                        var colon = value.IndexOf(':');
                        if (colon >= 1)
                        {
                            label = value.Substring(colon + 1);
                            if (!string.IsNullOrEmpty(label))
                            {
                                label = label.Trim();
                            }
                        }
                    }
                }
            }
        }
    }
}
