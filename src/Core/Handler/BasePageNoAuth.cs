/*
 * Base page that lazily loads the game server list once per page instance and maps accounts, ids
 * and app types to servers from it. ServerConn picks a game connection by the account's country
 * code, LogConn picks a log connection by server id, and GetServerForBind builds id and name
 * pairs.
 */
using Backstage.Core;
using houtai.Core;
using houtai.Core.Entity;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace houtai.Core.Handler
{
    public class BasePageNoAuth : Page
    {
        /// <summary>
        /// Null until Servers is first read.
        /// </summary>
        List<ServerList> servers = null;
        protected List<ServerList> Servers
        {
            get
            {
                if (servers == null)
                    servers = Utility.GetGameServerList();
                return servers;
            }
        }

        public class PowerItems
        {
            public double Max { get; set; }
            public double Min { get; set; }
            public double Rate { get; set; }
            public double Interval { get; set; }
            public double BaseValue { get; set; }
            public string BaseTime { get; set; }
            public override string ToString()
            {
                return string.Format("Max:{0},Min:{1},Rate:{2},Interval:{3},BaseValue:{4},BaseTime:{5}", Max, Min, Rate, Interval, BaseValue, BaseTime);
            }
        }

        public class TaskRewardListToItems
        {
            public int Type { get; set; }
            public int Num { get; set; }
            public override string ToString()
            {
                return string.Format("Type:{0},Num:{1}", Type, Num);
            }
        }

        protected async Task<string> ServerConn(string account)
        {
            // When the config connection string equals this one fixed value, server 2's game
            // connection is returned for every account and no user lookup happens.
            if (Utility._gameCfgConn== "server=192.168.1.17;uid=root;pwd=YOUR_PASSWORD;database=config3;Charset=utf8;")
            {
                return Servers.FirstOrDefault(o => o.ServerId == 2).GameConn;
            }
            User user = await Utility.FindUser(account);
            // Picks the first server whose CountryCode equals the account's; with no match the
            // caller gets an empty string, not null.
            ServerList ent = Servers.FirstOrDefault(o => o.CountryCode == user.CountryCode);
            if (ent != null) return ent.GameConn;
            return string.Empty;
        }

        protected string LogConn(int serverId)
        {
            ServerList ent = Servers.FirstOrDefault(o => o.ServerId == serverId);
            if (ent != null) return ent.LogConn;
            return string.Empty;
        }

        protected int GetDefaultServerId()
        {
            // Uses list order, so the first server returned by GetGameServerList is the default;
            // an empty list gives 0.
            ServerList ent = Servers.FirstOrDefault();
            if (ent != null) return ent.ServerId;
            return 0;
        }
        /// <summary>
        /// With no apktype every server is listed with its id appended to the name, e.g. id 3 named
        /// A becomes "A-3". With "JLSK" server 99999998 is added, then each server below 88888888
        /// through the else branch; "JLSKSDFF" adds nothing; any other value keeps servers below
        /// 88888888.
        /// </summary>
        protected object[] GetServerForBind(string apktype = "")
        {
            List<object> tmp = new List<object>();
            foreach (ServerList server in Servers)
            {
                if (apktype != "")
                {
                    if (apktype == "JLSK")
                    {
                        if (server.ServerId == 99999998)
                        {
                            tmp.Add(new object[] { server.ServerId, server.ServerName });
                        }
                    }
                    if (apktype == "JLSKSDFF")
                    {

                    }
                    else
                    {
                        if (server.ServerId < 88888888)
                        {
                            tmp.Add(new object[] { server.ServerId, server.ServerName });
                        }
                    }
                }
                else
                {
                    tmp.Add(new object[] { server.ServerId, server.ServerName + "-" + server.ServerId });
                }
            }
            return tmp.ToArray();
        }
    }
}
