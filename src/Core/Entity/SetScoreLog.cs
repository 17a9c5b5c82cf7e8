/*
 * One score change from a parent to a child account: amount, score before and after, IP and time,
 * all kept as strings.
 */
using System.Web;

namespace houtai.Core.Entity
{
    public class SetScoreLog
    {
        public int Id { get; set; }
        public string PaAccount { get; set; }
        public string ChildAccount { get; set; }
        public string AddScore { get; set; }
        public string PreScore { get; set; }
        public string AfterScore { get; set; }
        public string IP { get; set; }
        public string Time { get; set; }
    }
}
