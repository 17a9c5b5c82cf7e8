/*
 * Saves a submitted feedback form as one row of the tousudata table, stamped with the server's
 * current time; the page writes no response body itself.
 */
using Backstage.Core;
using houtai.Core.Entity;
using Dapper;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace houtai
{
    public class Suggest : Core.Handler.BasePageNoAuth
    {
        private Dictionary<string, string> GetData()
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            foreach (string key in Request.Params)
            {
                param[key] = Request.Params[key];
            }
            return param;
        }

        protected async void Page_Load(object sender, EventArgs e)
        {
            // All four fields must be present in the request, or the dictionary lookup throws
            // before the insert.
            Dictionary<string, string> param = GetData();
            string Name = param["Name"];
            string Email = param["Email"];
            string Subject = param["Subject"];
            string Message = param["Message"];

            using (var conn = Utility.ObtainConn(Utility._gameDbConn))
            {
                // Name, Email, Subject and Message go into the Account, Tel, GameError and Msg
                // columns through Dapper parameters.
                string strSql = "insert tousudata (Account,Tel,GameError,Msg,Time)values(@Name,@Email,@Subject,@Message,@Time)";
                await conn.ExecuteAsync(strSql, new { Name, Email, Subject, Message, Time = DateTime.Now });
            }
        }
    }
}
