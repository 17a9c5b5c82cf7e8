/*
 * Plain holder for one player row: identity, country, PaDaiLi, score and status values are
 * strings, and the six integer members QueryReport, SetScore, AddUser, EditUser, EnableUser and
 * Out hold numbers; nothing here validates or converts them.
 */
using System.Web;

namespace houtai.Core.Entity
{
    public class MyUser
    {
        public int Id { get; set; }
        public string Account { get; set; }
        public string UserId { get; set; }
        public string Country { get; set; }
        public string PaDaiLi { get; set; }
        public string Score { get; set; }
        public string LeaveTime { get; set; }
        public string Name { get; set; }
        public string Tel { get; set; }
        public string Des { get; set; }
        public string Stop { get; set; }
        public string State { get; set; }
        public int QueryReport { get; set; }
        public int SetScore { get; set; }
        public int AddUser { get; set; }
        public int EditUser { get; set; }
        public int EnableUser { get; set; }
        public int Out { get; set; }
    }
}
