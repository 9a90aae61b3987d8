/*
 * Each test calls Harness to reset the ERP database, the platform's data folder and config.ini,
 * and to register the company. It then drives the service through its lifecycle methods and the
 * one-second timer, and checks three things: what PlatformServer appended to its per-method files,
 * the ERP rows and the log text. The assembly attribute turns off parallel runs because every test
 * shares the same things. These are port 8732 of the one static PlatformServer, config.ini, the
 * logs folder and the database.
 */
using System.IO;
using System.Linq;
using StackExchange.Redis;
using Xunit;
using zalvoto_tools;
using static VeldeTec.Tests.Harness;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VeldeTec.Tests
{
    // One test a job of JOBS.md, through the service as mono-service drives it, against the stand-ins and MariaDB.
    public class JobTests
    {
        [Fact]
        public void Service_starts_pauses_continues_and_stops()
        {
            // Registered leaves the service paused, so Continue must come first for the continue
            // line to reach the log before the second pause.
            Service service = Registered();
            service.Continue();
            service.Pause();
            service.Stop();
            string log = Logs();
            Assert.Contains("APPKEY有效检测通过", log);
            Assert.Contains("开始启动时钟服务", log);
            Assert.Contains("服务暂停，时钟服务关闭", log);
            Assert.Contains("服务继续，时钟服务恢复", log);
            Assert.Contains("服务停止，时钟服务销毁", log);
        }

        [Fact]
        public void Refused_appkey_registers_the_company_once()
        {
            // Reset alone registers no company, so companies.txt is empty and the template appkey
            // in config.ini is refused by PlatformServer.Call.
            Reset();
            Service service = new Service();
            service.Start();
            string[] company = Company();
            // The name and the code can only come from UpLoad_Company_Info, the one call that
            // PlatformServer answers without an appkey. The code it hands out (C0001 for the first
            // company) is expected in da_dwxx.jieyoucode.
            Assert.Equal("Velde Service Co.", company[2]);
            Assert.Equal(company[4], Erp("select jieyoucode from da_dwxx").Rows[0][0]);
            Assert.StartsWith("请输入平台APPKEY", IniFiles.ReadString("synchronous", "appkey", ""));
            Assert.False(IniFiles.ReadBool("synchronous", "upload_company_info", true));
            Assert.NotEqual("", IniFiles.ReadString("synchronous", "info", ""));

            // A second Start with the still-refused appkey must not register again. companies.txt
            // keeps its single line, and the timer must not start.
            service.Start();
            Assert.Single(File.ReadAllLines(Path.Combine(Data, "companies.txt")));
            Assert.Contains("企业信息检测失败", Logs());
            Assert.DoesNotContain("开始启动时钟服务", Logs());
        }

        [Fact]
        public void Parameters_are_seeded_from_the_ini_and_loaded()
        {
            Registered();
            string[] pars = File.ReadAllLines(Path.Combine(CompanyDir(), "params.txt"));
            // params.txt is written only by Add_SystemTrans, so these lines show that the service
            // sent the ini's values to the platform on the first start with a valid appkey.
            Assert.Contains("expire_minute=1", pars);
            Assert.Contains("localreplacecolumn_fwlx_table=SQLselect code,name from fwlx", pars);
            Assert.Contains("localmessage_feedback", string.Join("\n", pars));
            Assert.Equal("JE|SC1|SC2|BM1|BM2|DB|", IniFiles.ReadString("system", "current_system", ""));
        }

        [Fact]
        public void Watchdog_reloads_changed_parameters_and_restarts_a_stalled_timer()
        {
            Service service = Registered();
            // A current_time far in the past is the stalled-timer case. The watchdog must restart
            // the timer but not the whole service.
            IniFiles.WriteString("system", "current_time", "2000-01-0100:00:00");
            Watchdog();
            Assert.Contains("重新开启时钟服务", Logs());
            Assert.Contains("not implemented", Logs());
            Assert.DoesNotContain("重新启动服务", Logs());

            // Clearing current_system, which after loading holds "JE|SC1|SC2|BM1|BM2|DB|", is the
            // case the watchdog answers with a service restart. The Pause afterwards leaves the
            // service paused again.
            IniFiles.WriteString("system", "current_system", "");
            Watchdog();
            service.Pause();
            Assert.Contains("重新启动服务", Logs());
        }

        [Fact]
        public void Work_cycle_runs_after_expire_minute()
        {
            Registered();
            // With expire_minute=1, sixty ticks leave UpLoad.txt unwritten and the 61st tick runs
            // the cycle, the same count that Cycle uses.
            Tick(60);
            Assert.Equal("", Delivered("UpLoad"));
            Tick(1);
            Assert.Contains("02到达循环时间", Logs());
            Assert.NotEqual("", Delivered("UpLoad"));
        }

        [Fact]
        public void Staff_upload_on_mysql_adds_the_jieyou_columns()
        {
            Service service = Registered();
            Cycle(service);
            // On MySQL the staff upload is expected to add exactly two columns whose names start
            // with jieyou to rsgl_jbda, and to send no UpLoad_User_Info.
            Assert.Equal(2, Erp("select * from rsgl_jbda").Columns.Cast<System.Data.DataColumn>().Count(c => c.ColumnName.StartsWith("jieyou")));
            Assert.Equal("", Delivered("UpLoad_User_Info"));
        }

        [Fact]
        public void Commissions_are_uploaded_and_marked()
        {
            Service service = Registered();
            Cycle(service);
            // The expected text follows the order of the posted form fields. PlatformServer.Fields
            // keeps that order, drops appkey and Linces, and adds no jieyoucode here because it is
            // passed null.
            Assert.Contains("\"pgdh\":\"P001\",\"wxry\":\"E01\",\"record_table\":\"\",\"values\":\"1|35.50|\"", Delivered("UpLoad_User_Money"));
            Assert.Equal("1", Erp("select jieyoustatus from da_wxjl_wxry").Rows[0][0]);
        }

        [Fact]
        public void Completed_orders_are_uploaded_once_the_platform_holds_the_order()
        {
            Service service = Registered();
            Cycle(service);
            // PlatformServer takes an UpLoad_End record only if its record_number is already in
            // UpLoad.txt. After the first cycle P001 was refused, with nothing delivered and
            // jieyouerr set to 1. After the second cycle the earlier UpLoad holds it, so it is
            // taken and jieyouerr is cleared.
            Assert.Equal("", Delivered("UpLoad_End"));
            Assert.Equal("1", Erp("select jieyouerr from da_wxjl where pgdh='P001'").Rows[0][0]);

            Cycle(service);
            Assert.Contains("\"record_number\":\"P001\"", Delivered("UpLoad_End"));
            Assert.Equal(1, Erp("select * from da_wxjl where pgdh='P001' and jieyouend='1' and jieyouerr is null").Rows.Count);
        }

        [Fact]
        public void Orders_are_uploaded_by_record_table_with_their_replace_columns_and_marked()
        {
            Service service = Registered();
            Cycle(service);
            string orders = Delivered("UpLoad");
            // In the C# literal, \\\" is the JSON escape \" that JavaScriptSerializer writes for
            // each quote inside record_content.
            Assert.Contains("\"record_number\":\"P002\",\"customer_name\":\"Qian Lei\",\"customer_phone\":\"13900000002\",\"record_content\":\"fit a \\\"smart\\\" heater\",\"service_type\":\"installation\"", orders);
            Assert.Contains("\"record_isself\":\"0\",\"record_company\":\"1\",\"record_number\":\"P001\"", orders);
            // PlatformServer.Objects refuses the whole batch on a raw control character inside a
            // JSON string. Finding this record in UpLoad.txt shows that the carriage return, line
            // feed and tab were sent escaped.
            Assert.Contains("\"record_content\":\"fridge noise\\r\\n\\tat night\"", orders);
            Assert.Contains("05共1条数据", Logs());
            Assert.Contains("05共2条数据", Logs());
            // Three rows with jieyoustatus '1' means every order taken in the cycle was marked.
            Assert.Equal(3, Erp("select * from da_wxjl where jieyoustatus='1'").Rows.Count);
        }

        [Fact]
        public void Feedback_messages_reach_the_platform()
        {
            Service service = Registered();
            Cycle(service);
            Assert.Contains("\"feedback_content\":\"engineer came late\"", Delivered("UPLoad_MessageFeedback_Info"));
            Assert.Contains("上传反馈信息失败", Logs());
        }

        [Fact]
        public void Reply_messages_reach_the_platform()
        {
            Service service = Registered();
            Cycle(service);
            Assert.Contains("\"info_num\":\"F9\"", Delivered("UPLoad_MessageReply_Info"));
        }

        [Fact]
        public void Redis_message_reloads_the_parameters()
        {
            Registered();
            // CountLoads counts the log lines of a successful parameter load. One publish on the
            // channel named by the appkey must add exactly one such line.
            int loads = CountLoads();
            using (ConnectionMultiplexer redis = ConnectionMultiplexer.Connect("localhost"))
            {
                redis.GetSubscriber().Publish(RedisChannel.Literal(Company()[0]), "x");
            }
            // The reload follows the publish asynchronously, so the loop polls every 100 ms for at
            // most 50 rounds (five seconds) and stops as soon as the count changes.
            for (int i = 0; i < 50 && CountLoads() == loads; i++) System.Threading.Thread.Sleep(100);
            Assert.Equal(loads + 1, CountLoads());
        }

        private static int CountLoads()
        {
            return Logs().Split('\n').Count(l => l.Contains("获取企业参数配置成功"));
        }

        [Theory]
        [InlineData("GET")]
        [InlineData("SOAP")]
        public void Get_and_soap_reach_the_platform(string posttype)
        {
            // Reset puts the posttype line into config.ini. GET sends the fields in the query
            // string, and SOAP sends them in an envelope with a SOAPAction header, as
            // PlatformServer.Handle reads them.
            Service service = Registered("posttype=" + posttype);
            Cycle(service);
            Assert.Contains("\"record_number\":\"P003\"", Delivered("UpLoad"));
            Assert.Equal(3, Erp("select * from da_wxjl where jieyoustatus='1'").Rows.Count);
        }
    }
}
