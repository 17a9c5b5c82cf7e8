/*
 * One agent's report line with account, WL, name, phone and note, all strings.
 */
using System.Web;

namespace houtai.Core.Entity
{
    public class TotalReportForAgent
    {
        public string Account { get; set; }
        public string WL { get; set; }
        public string Name { get; set; }
        public string Tel { get; set; }
        public string Note { get; set; }
    }
}
