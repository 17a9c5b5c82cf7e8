/*
 * One game server entry: its id, name, country code, and the game and log connection strings that
 * BasePageNoAuth picks by ServerId or CountryCode.
 */
using System;

namespace houtai.Core.Entity
{
    public class ServerList
    {
        public int ServerId { get; set; }
        public string ServerName { get; set; }
        public string GameConn { get; set; }
        public string LogConn { get; set; }
        public DateTime OpenTime { get; set; }
        public string CountryCode { get; set; }
        public string ClientServiceUrl { get; set; }
    }
}
