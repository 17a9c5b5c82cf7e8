/*
 * Holds one feedback row: time, account, game error, note, phone, agent and user info, each stored
 * as a string.
 */
using System.Web;

namespace houtai.Core.Entity
{
    public class Suggestion
    {
        public int Id { get; set; }
        public string Time { get; set; }
        public string Account { get; set; }
        public string GameError { get; set; }
        public string Des { get; set; }
        public string Tel { get; set; }
        public string Agent { get; set; }
        public string UserInfo { get; set; }
    }
}
