/*
 * Holds one player's statistics row: ids, level, creation and login times, buy, redeem and win
 * values, coin, today's chip and spins, and min, max and average spin values. All but Id are
 * strings.
 */
using System.Web;

namespace houtai.Core.Entity
{
    public class UserData
    {
        public int Id { get; set; }
        public string AccountId { get; set; }
        public string UserId { get; set; }
        public string Level { get; set; }
        public string CreateTime { get; set; }
        public string LastLoginTime { get; set; }
        public string UserBuyD { get; set; }
        public string UserRedeemD { get; set; }
        public string UserWinC { get; set; }
        public string Coin { get; set; }
        public string TodayChip { get; set; }
        public string TodaySpins { get; set; }
        public string Des { get; set; }
        public string MinSpinValue { get; set; }
        public string MaxSpinValue { get; set; }
        public string AverageSpinValue { get; set; }
    }
}
