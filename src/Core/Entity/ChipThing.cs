/*
 * Holds one day's row of figures as a plain property bag; apart from the integer Id every field is
 * a string, so values arrive already formatted and nothing here parses or checks them.
 */
using System.Web;

namespace houtai.Core.Entity
{
    public class ChipThing
    {
        public int Id { get; set; }
        public string Day { get; set; }
        public string TotalChip { get; set; }
        public string ChipPool { get; set; }
        public string DP_win { get; set; }
        public string DP_winPercent { get; set; }
        public string MinD { get; set; }
        public string MaxD { get; set; }
        public string ReturnUserNum { get; set; }
        public string ReturnTimes { get; set; }
        public string LoginUserNum { get; set; }
        public string NewUserNum { get; set; }
        public string NewCreateUser { get; set; }
    }
}
