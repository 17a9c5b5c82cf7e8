/*
 * Two-string pair: a date label and one value for it.
 */
using System.Web;

namespace houtai.Core.Entity
{
    public class TotalReport
    {
        public string DateThing { get; set; }
        public string aThing { get; set; }
    }
}
