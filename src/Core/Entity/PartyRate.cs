/*
 * Per-day, per-mode row of play share and player count, all held as strings except Id.
 */
using System.Web;

namespace houtai.Core.Entity
{
    public class PartyRate
    {
        public int Id { get; set; }
        public string Day { get; set; }
        public string ModeName { get; set; }
        public string PlayPercent { get; set; }
        public string PlayUser { get; set; }
    }
}
