using System;
using houtai.Core;

namespace Backstage.Core
{
    /// <summary>
    /// Per-partner settings keyed by Dc; AES_KEY and AES_IV decrypt the incoming "x" payload.
    /// </summary>
    public class TransCfg
    {
        public int Id { get; set; }
        public string Dc { get; set; }
        public string API_URL { get; set; }
        public string Currency { get; set; }
        public int OpCode { get; set; }
        public string Channel { get; set; }
        public string AES_KEY { get; set; }
        public string AES_IV { get; set; }
        public string CB_METHOD_KEY { get; set; }
        public string CB_METHOD_IV { get; set; }
        public int Enable { get; set; }
        public string GameList { get; set; }
    }

    /// <summary>
    /// Backstage account; CountryCode selects the game server in ServerConn.
    /// </summary>
    public class User
    {
        public string Account { get; set; }
        public string Name { get; set; }
        public string Tel { get; set; }
        public string Password { get; set; }
        public DateTime? IngotExpireTime { get; set; }
        public RoleType RoleType { get; set; }

        public string CountryCode { get; set; }

        public int ChannelID { get; set; }

        public int? AreaId { get; set; }
        public int? RoleId { get; set; }
        public int? BuildId { get; set; }
        public int? GroupId { get; set; }
        public int? MissionId { get; set; }
    }

    /// <summary>
    /// Agent account: a User with the partner (Dc) it belongs to and its country.
    /// </summary>
    public class Agent : User
    {
        public string Dc { get; set; }
        public string Country { get; set; }
    }

    /// <summary>
    /// Player row of agent_user; UserId is the player's id in the game database.
    /// </summary>
    public class GameUser
    {
        public string Account { get; set; }
        public string Dc { get; set; }
        public long UserId { get; set; }
        public string PaDaiLi { get; set; }
        public string Country { get; set; }
    }

    /// <summary>
    /// One game of a partner's game list; image is the icon URL without its language and ".png".
    /// </summary>
    public class GameListCfg
    {
        public int gType { get; set; }
        public string image { get; set; }
        public string name { get; set; }
    }
}
