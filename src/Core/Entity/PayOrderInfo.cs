/*
 * Plain holder for one pay option: RMB, Type and Flag are integers, while the money amounts are
 * strings used as given.
 */
using System;
using System.Data.SqlClient;

namespace houtai.Core.Entity
{
    public class PayOrderInfo
    {
        public string AppStoreId { get; set; }
        public int RMB { get; set; }
        public string Money { get; set; }
        public string ExtraMoney { get; set; }
        public int Type { get; set; }
        public int Flag { get; set; }
        public string FristMoney { get; set; }
    }
}
