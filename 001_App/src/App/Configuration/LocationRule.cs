/*
 * Holds one parsed location rule: a path prefix plus tags, aliases, ports, label and upstream
 * policy.
 */
using App.Resources;

namespace App.Configuration
{
	public class LocationRule
	{
		public string Prefix = StringDecoder.GetString3();

		public string[] Tags;

		public string[] Aliases;

		public int[] Ports;

		public bool IsEnabled;

		public string Label;

		public UpstreamPolicy Policy;
	}
}
