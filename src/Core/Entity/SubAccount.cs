/*
 * Plain holder for one sub-account: name, level, note, creation time and QuanXianType, all strings
 * beside the integer Id.
 */
using System.Web;

namespace houtai.Core.Entity
{
    public class SubAccount
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Level { get; set; }
        public string Des { get; set; }
        public string CreateTime { get; set; }
        public string QuanXianType { get; set; }
    }
}
