/*
 * Plain holder for one ranking row; Id is the only integer, and rank, user id, levels and times
 * are all kept as already formatted strings.
 */
using System.Web;

namespace houtai.Core.Entity
{
    public class KingCupThing
    {
        public int Id { get; set; }
        public string Rank { get; set; }
        public string Honor { get; set; }
        public string Agent { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string Level { get; set; }
        public string VipLevel { get; set; }
        public string PigD { get; set; }
        public string RegisterTime { get; set; }
        public string LastLoginTime { get; set; }
    }
}
