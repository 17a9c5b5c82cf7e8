/*
 * Data holder for one agent row; account, country, score and status are strings, while SetScore,
 * AddUser, EditUser, QueryReport and Stop are integers with no logic attached here.
 */
using System.Web;

namespace houtai.Core.Entity
{
    public class MyAgent
    {
        public int Id { get; set; }
        public string Account { get; set; }
        public string Country { get; set; }
        public string Score { get; set; }
        public string Name { get; set; }
        public string Tel { get; set; }
        public string Des { get; set; }
        public string IsStop { get; set; }
        public int SetScore { get; set; }
        public int AddUser { get; set; }
        public int EditUser { get; set; }
        public int QueryReport { get; set; }
        public int Stop { get; set; }
    }
}
