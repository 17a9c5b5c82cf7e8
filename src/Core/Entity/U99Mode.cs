/*
 * Property bag for one user's row: Level, Vip, TopUpD, RedeemD, EnterD, ExitD, TargetD, Times and
 * four time fields, all strings beside the integer Id; nothing here parses or totals them.
 */
using System.Web;

namespace houtai.Core.Entity
{
    public class U99Mode
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string Level { get; set; }
        public string Vip { get; set; }
        public string TopUpD { get; set; }
        public string RedeemD { get; set; }
        public string EnterD { get; set; }
        public string ExitD { get; set; }
        public string TargetD { get; set; }
        public string Times { get; set; }
        public string EnterTime { get; set; }
        public string ExitTime { get; set; }
        public string CreateTime { get; set; }
        public string LastLoginTime { get; set; }
    }
}
