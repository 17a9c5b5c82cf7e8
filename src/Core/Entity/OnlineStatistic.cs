/*
 * Holds one day's online figures; DayId and all counts are strings, so they are shown as given
 * rather than summed here.
 */
using System.Web;

namespace houtai.Core.Entity
{
    public class OnlineStatistic
    {
        public int Id { get; set; }
        public string DayId { get; set; }
        public string OnlineUser { get; set; }
        public string NewUser { get; set; }
        public string NewCreate { get; set; }
        public string OldUser { get; set; }
        public string AllUser { get; set; }
        public string LoginTimes { get; set; }
    }
}
