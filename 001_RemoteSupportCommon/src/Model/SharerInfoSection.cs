/*
 * Names a section and holds its key/value pairs. GetMaxKeyLength returns the longest key's
 * character count and throws InvalidOperationException when the list is empty.
 */
using log4net;
using System.Collections.Generic;
using System.Linq;

namespace RemoteSupportCommon.Model
{
    public class SharerInfoSection
    {
        private static readonly ILog log = LogManager.GetLogger("SharerInfoSection");

        public string Name { get; set; }
        public List<KeyValuePair<string, string>> SharerInfoSectionParam { get; set; }

        public int GetMaxKeyLength()
        {
            return SharerInfoSectionParam.Select(sectionParam => sectionParam.Key.Length).Max();
        }
    }
}
