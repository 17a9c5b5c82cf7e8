/*
 * Property bag for one game record; every field but Id is a string, including Bet, GetCoin and
 * Time, so callers format numbers and times before storing them here.
 */
using System;
using System.Web;

namespace houtai.Core.Entity
{
    public class GameRecord
    {
        public int Id { get; set; }
        public string ModeName { get; set; }
        public string Type { get; set; }
        public string Bet { get; set; }
        public string GetCoin { get; set; }
        public string BeginV { get; set; }
        public string TotalD { get; set; }
        public string Des { get; set; }
        public string Time { get; set; }
        public string RoundId { get; set; }
        public string Mode { get; set; }
        public string TransferId { get; set; }
    }
}
