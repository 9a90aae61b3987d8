using System;
using System.Collections;
using System.Collections.Generic;
using StackExchange.Redis;

namespace zalvoto_tools
{
    /// <summary>The company behind an appkey, from the platform, and the Redis channels that announce its changes.</summary>
    public static class redisHelper_Exchange
    {
        private static ConnectionMultiplexer redis = null;
        private static readonly List<string> channels = new List<string>();

        // The company's fields that the platform holds for the appkey: [0] id, [1] name, [2] record_isself; { "" } when it is refused.
        public static string[] Set_init2(string appkey, string webServiceUrl, string sourceName)
        {
            Hashtable t_parm = new Hashtable();
            t_parm.Add("appkey", appkey);
            try
            {
                string s = WebserviceHelper.QueryPostWebService_String(webServiceUrl, "Get_AppKey_Valid", t_parm, 30 * 1000);
                s = s.Replace("(\"", "").Replace("\")", "");
                if (s.StartsWith("Error"))
                {
                    FileLogs.WriteLog(sourceName, s);
                    return new string[] { "" };
                }
                return s.Split('|');
            }
            catch (Exception e)
            {
                FileLogs.WriteLog(sourceName, "APPKEY: " + e.Message);
                return new string[] { "" };
            }
        }

        // Calls onMessage for each message on the channel; each channel is subscribed once a process.
        public static void Subscribe(string server, string channel, Action<string, string> onMessage, string sourceName)
        {
            lock (channels)
            {
                if (channels.Contains(channel)) return;
                try
                {
                    if (redis == null) redis = ConnectionMultiplexer.Connect(server);
                    redis.GetSubscriber().Subscribe(RedisChannel.Literal(channel), (c, m) => onMessage(c.ToString(), m.ToString()));
                    channels.Add(channel);
                    FileLogs.WriteLog(sourceName, "Redis: subscribed to " + channel);
                }
                catch (Exception e)
                {
                    FileLogs.WriteLog(sourceName, "Redis: " + e.Message);
                }
            }
        }
    }
}
