/*
 * Plain holder for one player's account details; every member, including Id and UserId, is a
 * string, unlike GameUser, whose UserId is a long.
 */
using System.Web;

namespace houtai.Core.Entity
{
    public class Player
    {
        public string Id { get; set; }
        public string Account { get; set; }
        public string Name { get; set; }
        public string Tel { get; set; }
        public string PaDaiLi { get; set; }
        public string UserId { get; set; }
        public string Country { get; set; }
        public string LoginIpList { get; set; }
        public string Des { get; set; }
    }
}
