/*
 * Plain public fields with no logic: version strings, http and torrent string lists, and a list of
 * nested next-version entries.
 */
using System.Collections.Generic;

namespace Valdemex.Update
{
	public class VersionInfo
	{
		public string version;
		public string type;
		public List<string> http;
		public List<string> torrent;
		public string checksum;
		public string param;
		
		public List<NextInfo> next;

		public string packageName;

		public class NextInfo
        {
			public string version;
		}
	}
}
