/*
 * Same shape as PartyRate: day, mode, play share and player count as strings, plus an integer Id.
 */
using System.Web;

namespace houtai.Core.Entity
{
    public class Rate
    {
        public int Id { get; set; }
        public string Day { get; set; }
        public string ModeName { get; set; }
        public string PlayPercent { get; set; }
        public string PlayUser { get; set; }
    }
}
