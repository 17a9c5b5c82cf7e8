/*
 * One operation log entry with auto-properties for the operation, the two parties, IP, date and
 * note; only id is numeric, and operateDate is kept as a string, not a DateTime.
 */
using System.Web;

namespace houtai.Core.Entity
{
    public class OperateLog
    {
        public int id
        {
            get;
            set;
        }
        public string operate
        {
            get;
            set;
        }
        public string operateMan
        {
            get;
            set;
        }
        public string operatee
        {
            get;
            set;
        }
        public string ipAdd
        {
            get;
            set;
        }
        public string operateDate
        {
            get;
            set;
        }
        public string desc
        {
            get;
            set;
        }
    }
}
