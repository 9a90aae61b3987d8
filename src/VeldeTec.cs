/*
 * Runs as a Windows service that copies rows from a local SQL Server or MySQL database to a remote
 * web service, then writes the identifiers the service returns back into the local tables. OnStart
 * calls start_run, which reads the INI settings, checks the application key through an
 * initialization call, may subscribe to a message channel, and calls Get_SystemDt to load every
 * query, column map and the interval into static fields. A one-minute watchdog timer calls
 * start_run again when settings go missing, while a one-second timer counts ticks and runs the
 * upload methods in a fixed order once per interval. Each upload builds a JSON array by string
 * concatenation, posts it with the configured transport, and parses the reply by position to drive
 * local update statements. CompanyInfo must be filled before Get_SystemDt runs, because
 * registering a missing setting sends its first entry.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Timers;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using zalvoto_tools;
using System.Collections;
using System.Data;
using System.Diagnostics;
using MySqlHelper = zalvoto_tools.MySqlHelper;
namespace VeldeTec
{
    /// <summary>
    /// Every field and most methods are static, so the two timers' Elapsed callbacks, the
    /// message-channel callback and the service control overrides all read and write one shared set
    /// of settings; a reload in one callback changes what a running batch sees.
    /// </summary>
    public class VeldeTec : ServiceBase
    {
        /// <summary>
        /// One-second work timer, created by start_run only when useTimer is on; its ticks drive
        /// MydoEvent, and the watchdog turns it back on when the last recorded batch time grows too
        /// old.
        /// </summary>
        private static Timer t = null;
        /// <summary>
        /// One-minute watchdog timer; start_run disposes and recreates it on every call, including
        /// calls made from inside its own Elapsed handler.
        /// </summary>
        private static Timer t_main = null;
        /// <summary>
        /// Log and event source name; start_run replaces it with the fixed prefix followed by the
        /// application key, so logs for different keys stay apart.
        /// </summary>
        private static string TSourceName = "VeldeTec";  
        // 是否使用时钟服务
        private static bool useTimer = false;
        // 是否使用回写日志
        private static bool writeLogs = false;
        private static string LocalDB = "";  // 本地数据库连接
        private static string LocalSQL = "";  // 本地数据库查询语句
        private static string LocalUpdateSQL = ""; // 本地数据库更新语句
        /// <summary>
        /// Every branch compares this against "mssql" exactly; any other value, including the
        /// listed userdefine option, goes through the MySQL helper.
        /// </summary>
        private static string LocalDBType = ""; // 本地数据库的类型 

        /// <summary>
        /// Application key read from the INI file; it is sent with every remote call and becomes
        /// part of the log source name.
        /// </summary>
        private static string AppKey = "";
        /// <summary>
        /// Minutes between upload batches. It holds 30 until Get_SystemDt replaces it with the
        /// configured value, whose registered default is 1; zero or a negative value makes
        /// MydoEvent skip all work.
        /// </summary>
        private static int expire_minute = 30;
        /// <summary>
        /// Count of one-second ticks since the last batch; MydoEvent runs a batch when it reaches
        /// expire_minute * 60, for example 1800 ticks for 30 minutes, and then sets it back to 0.
        /// </summary>
        private static int expire_time = 0;
        /// <summary>
        /// Read once when the type is first used, so a changed URL in the INI file takes effect
        /// only after the process restarts, not on a later start_run.
        /// </summary>
        private static readonly string webServiceUrl = IniFiles.ReadString("system", "webServiceUrl", "http://sync.example/EFwebService_Synchro.asmx");
        /// <summary>
        /// Names of local columns whose values are swapped for display text before upload; index i
        /// here pairs with index i of LocalReplaceColumn_Table.
        /// </summary>
        private static List<string> LocalReplaceColumn = new List<string>();
        /// <summary>
        /// For each replaced column, a lookup string of code:text pairs, each ended by "|", for
        /// example "1:A|2:B|".
        /// </summary>
        private static List<string> LocalReplaceColumn_Table = new List<string>();
        private static bool upload_info = false; 
         
        /// <summary>
        /// Parameter names for LocalUpdateSQL; after a successful base upload, every name is bound
        /// to the same returned value.
        /// </summary>
        private static string[] LocalUpdateParm;
        /// <summary>
        /// Parameter names for LocalUpdateSQL_End; each is bound to the record list that the
        /// completion reply returns.
        /// </summary>
        private static string[] LocalUpdateParm_End;
        /// <summary>
        /// Local result-set column names, paired by index with RemoteColumns to form the JSON keys.
        /// </summary>
        private static string[] LocalColumns;

        #region 本地结算信息参数（工程师相关）
        private static string LocalUpdateMoney = "";
        private static string LocalUpdateMoney_Engineer = "";
        /// <summary>
        /// Names used for the commission status update; each name is both the parameter name and
        /// the column read from the same result row.
        /// </summary>
        private static string[] LocalUpdateMoney_Engineer_Parm;
        /// <summary>
        /// "|"-separated list of commission query columns whose values are joined into the "values"
        /// field; an empty name leaves an empty slot.
        /// </summary>
        private static string LocalUpdateMoney_Engineer_Columns = "";
        private static string LocalUpdateMoney_Engineer_SQL = "";
        #endregion

        #region 上传本地用户信息（含工程师企业）
        private static string LocalUpdateUserInfo_Company = "";
        private static string LocalUpdateUserInfo_Engineer = "";
        #endregion

        /// <summary>
        /// Result of the initialization call in start_run. Entry 0 is sent as companyid and
        /// record_company, and entry 2 sets record_isself and decides whether companyID is added;
        /// start_run rejects the key when there are fewer than two entries or the first is empty.
        /// </summary>
        private static string[] CompanyInfo;  //企业参数信息
        /// <summary>
        /// Transport selector, compared in upper case: "POST" and "GET" pick those helpers, and any
        /// other value falls back to the SOAP helper.
        /// </summary>
        private static string PostType = "";
        /// <summary>
        /// Rows of transname/transvalue pairs from the server; null means no usable configuration,
        /// which also makes Exists_System return false.
        /// </summary>
        private static DataTable systemDt = null; //受否有启用
        private static bool useRedis = true; // 是否使用Redis进行消息管理
        /// <summary>
        /// Set true only when Get_SystemDt gets a reply holding at least one table; start_run
        /// clears it first, so a failed load keeps both timers on their retry path.
        /// </summary>
        private static bool isRunTime = false; // 是否存在预订点未被处理
        /// <summary>
        /// Remote JSON key names, paired by index with LocalColumns.
        /// </summary>
        private static string[] RemoteColumns;
        /// <summary>
        /// Query text for new feedback; a "NO" value selects the built-in query in Get_SystemDt.
        /// </summary>
        private static string LocalMessage_FeedBack = "";
        private static string LocalMessage_Reply = "";

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Allowing pause and continue makes the service controller call OnPause and OnContinue.
        /// </summary>
        public VeldeTec()
        {
            InitializeComponent();
            this.CanPauseAndContinue = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }

        private static DataSet dstError = null;
        /// <summary>
        /// Completion-data counterparts of LocalSQL, LocalUpdateSQL, LocalColumns and
        /// RemoteColumns, used only by UpLoad_Info_End and UpLoad_End_Sub; an empty LocalSQL_End
        /// turns that upload off.
        /// </summary>
        private static string LocalSQL_End = "";
        private static string LocalUpdateSQL_End = "";
        private static string[] LocalColumns_End;
        private static string[] RemoteColumns_End;
        /// <summary>
        /// Fetches the configuration table and rebuilds the setting fields from it. A transport
        /// exception, an error reply or a parse error leaves systemDt null; fields are reassigned
        /// only after a successful parse, and an exception partway through leaves some of them
        /// updated and the rest unchanged. Each Get_SystemDt_* call below also registers its key
        /// with the server when the key is missing, so a single load can make many remote calls.
        /// </summary>
        private static void Get_SystemDt()
        {
            Hashtable objParameter = new Hashtable(); // 存储参数
            objParameter.Add("transtype", "U"); 
            objParameter.Add("appkey", AppKey);
            objParameter.Add("Linces", "zalvoto"); // 系统注册编码           
            try
            {
                string s = "";
                // Upper-casing lets the INI value be written in any case; the same three-way
                // switch is repeated for every remote call in this class.
                string sPostType = PostType.ToUpper();
                switch (sPostType)
                {
                    case "POST":
                        s = WebserviceHelper.QueryPostWebService_String(webServiceUrl, "Get_SystemTrans_Valid", objParameter, 30 * 1000);
                        break;
                    case "GET":
                        s = WebserviceHelper.QueryGetWebService_String(webServiceUrl, "Get_SystemTrans_Valid", objParameter, 30 * 1000);
                        break;
                    default:
                        s = WebserviceHelper.QuerySoapWebService_String(webServiceUrl, "Get_SystemTrans_Valid", objParameter, 30 * 1000);
                        break;
                }
                // The reply is wrapped: "Error" found at index 2, right after two leading
                // characters, marks a failure; otherwise the text between the first two and the
                // last two characters is read as XML. For a 10-character reply, Substring(2, 6)
                // keeps characters 2 through 7. A reply shorter than four characters makes
                // Substring throw, and the catch then sets systemDt to null.
                if (s.IndexOf("Error") != 2)
                {
                    DataSet dst = new DataSet();
                    using (StringReader sr = new StringReader(s.Substring(2, s.Length - 4)))
                    {
                        XmlTextReader xmlReader = new XmlTextReader(sr);
                        xmlReader.WhitespaceHandling = WhitespaceHandling.All;
                        dst.ReadXml(xmlReader);
                        xmlReader.Close();
                        dst.Dispose();
                    }

                    //systemDt
                    if (dst != null)
                    {
                        WriteLog("获取企业参数配置成功");
                        if (dst.Tables.Count > 0)
                        {
                            // Copy keeps the settings table independent of the DataSet; only the
                            // first table is used.
                            systemDt = dst.Tables[0].Copy();
                            isRunTime = true;   //存在预订点未被处理
                        }
                        else
                        {
                            systemDt = null;
                            WriteLog("获取到的服务器参数为空，请联系解忧平台!");
                        }

                        // Both lists are rebuilt from scratch on each load, so reloads triggered
                        // by the message channel do not append duplicate entries.
                        LocalReplaceColumn = new List<string>();
                        LocalReplaceColumn_Table = new List<string>();

                        // A non-numeric stored value makes int.Parse throw; the catch then sets
                        // systemDt to null, and the fields below keep their previous values.
                        expire_minute = Get_SystemDt_Int("expire_minute", 1, "循环时间**分钟");
                        LocalSQL_End = Get_SystemDt_String("localsql_end", "", "完工数据本地查询语句");
                        LocalUpdateSQL_End = Get_SystemDt_String("localupdatesql_end", "", "完工数据本地更新语句");
                        // Split always returns at least one element, so an empty setting gives an
                        // array holding one empty string rather than an empty array.
                        LocalColumns_End = Get_SystemDt_String("localcolumns_end", "", "完工数据本地更新列数据").Split('|');
                        RemoteColumns_End = Get_SystemDt_String("remotecolumns_end", "", "完工数据解忧更新列数据").Split('|');
                        LocalUpdateParm_End = Get_SystemDt_String("localupdateparm_end", "", "完工数据本地更新参数").Split('|');


                        LocalDB = Get_SystemDt_String("localdb", "", "本地数据连接字符串");
                        LocalSQL = Get_SystemDt_String("localsql", "", "本地数据查询语句");
                        LocalUpdateSQL = Get_SystemDt_String("localupdatesql", "", "本地数据库更新语句");
                        LocalUpdateParm = Get_SystemDt_String("localupdateparm", "", "本地数据库更新参数").Split('|');
                        LocalDBType = Get_SystemDt_String("localdbtype", "mssql", "本地数据库类型"); //可选项：mssql、mysql、userdefine
                        LocalColumns = Get_SystemDt_String("localcolumns", "", "本地数据库列").Split('|');
                        RemoteColumns = Get_SystemDt_String("remotecolumns", "", "解忧数据库列").Split('|');

                        LocalUpdateMoney = Get_SystemDt_String("localupdatemoney", "", "本地上传结算信息语句");
                        LocalUpdateMoney_Engineer = Get_SystemDt_String("localupdatemoney_engineer", "", "本地上传结算信息-人工提成费用语句");
                        LocalUpdateMoney_Engineer_SQL = Get_SystemDt_String("localupdatemoney_engineer_sql", "", "本地上传结算信息-人工提成费用状态更新语句");
                        LocalUpdateMoney_Engineer_Parm = Get_SystemDt_String("localupdatemoney_engineer_sql_parm", "", "本地上传结算信息-人工提成费用状态更新参数").Split('|');
                        LocalUpdateMoney_Engineer_Columns = Get_SystemDt_String("localupdatemoney_engineer_columns", "", "本地上传结算信息列");

                        LocalUpdateUserInfo_Company = Get_SystemDt_String("upload_company_user_info", "", "上传公司员工编码到解忧的语句");
                        LocalUpdateUserInfo_Engineer = Get_SystemDt_String("upload_engineer_user_info", "", "上传工程师编码到解忧的语句");

                        // Insert is false for these two keys, so a missing key is not registered
                        // on the server; the "NO" sentinel then selects the built-in queries
                        // below.
                        LocalMessage_FeedBack = Get_SystemDt_String("localmessage_feedback", "NO", "上传企业新增回复信息",false);
                        LocalMessage_Reply = Get_SystemDt_String("localmessage_reply", "NO", "上传企业回复信息",false);
                        // Both built-in queries return at most 20 rows, so each batch sends at
                        // most 20 messages. The feedback query takes rows whose feedbackstatus is
                        // null or '0' and whose appid is empty; the reply query takes rows that
                        // have an appid and reply text but whose replystatus is not '1'.
                        if (LocalMessage_FeedBack.Equals("NO")) LocalMessage_FeedBack = "select top 20 ylwt feedback_content ,wtlx feedback_type,czry feedback_person,pgdh record_number, xh record_xh from da_wxjl_ylwt where isnull(feedbackstatus,'0')='0' and isnull(appid,'')='' order by ylrq asc";
                        if (LocalMessage_Reply.Equals("NO")) LocalMessage_Reply = "select top 20 clqk feedback_content ,'企业回复' feedback_type,clry feedback_person,pgdh record_number, xh record_xh,appid from da_wxjl_ylwt where isnull(replystatus,'')<>'1' and isnull(appid,'')>'' and isnull(clqk,'')>'' order by clrq asc";
                         

                        // For each name, the setting "localreplacecolumn_<name>_table" is either a
                        // literal lookup string or, when it begins with "SQL", a query (the text
                        // after those three letters) whose first two columns become code:text
                        // pairs. Both lists get exactly one entry per name, so their indexes stay
                        // aligned even when the query yields nothing usable.
                        string[] is_replacename = Get_SystemDt_String("localreplacecolumn", "", "本地替换列").Split('|');
                        for(int i=0;i<is_replacename.Length;i++)
                        {
                            LocalReplaceColumn.Add(is_replacename[i]);
                            // This read registers the setting when it is missing; the reads below
                            // pass insert as false, so registration happens only once.
                            if (Get_SystemDt_String("localreplacecolumn_" + is_replacename[i] + "_table", "", "本地替换列对应关系" + is_replacename[i]).StartsWith("SQL"))
                            {
                                // Substring(3) removes the "SQL" prefix, leaving the query text.
                                string sql2 = Get_SystemDt_String("localreplacecolumn_" + is_replacename[i] + "_table", "", "", false).Substring(3);
                                DataSet dst2 = LocalDBType == "mssql" ? SqlHelper.ExecuteDataset(LocalDB, CommandType.Text, sql2) : MySqlHelper.GetDataSet(LocalDB, CommandType.Text, sql2);
                                // When there is no DataSet or fewer than two columns, an empty
                                // lookup string is stored, and values of that column are then sent
                                // unchanged.
                                if (dst2!=null && dst2.Tables[0].Columns.Count >= 2)
                                {
                                    string ss = "";
                                    for (int j = 0; j < dst2.Tables[0].Rows.Count; j++)
                                    {
                                        // Example: rows (1, A) and (2, B) build "1:A|2:B|".
                                        ss+=dst2.Tables[0].Rows[j][0] + ":" + dst2.Tables[0].Rows[j][1] + "|";
                                    }
                                    LocalReplaceColumn_Table.Add(ss);
                                }
                                else
                                {
                                    LocalReplaceColumn_Table.Add("");
                                }

                            }
                            else
                            {
                                LocalReplaceColumn_Table.Add(Get_SystemDt_String("localreplacecolumn_" + is_replacename[i] + "_table", "", "", false));
                            }
                        }
                        // Records which features the loaded configuration enables, as flags such
                        // as "SC1|DB|", in the INI file; Exists_System later checks the live
                        // fields against these flags to detect a configuration that lost settings.
                        string is_system = "";
                        if (LocalUpdateMoney_Engineer_Columns != "" && LocalUpdateMoney_Engineer != "") is_system += "JE|";
                        if (LocalSQL != "") is_system += "SC1|";
                        if (LocalSQL_End != "") is_system += "SC2|";
                        if (LocalUpdateUserInfo_Company != "") is_system += "BM1|";
                        if (LocalUpdateUserInfo_Engineer != "") is_system += "BM2|";
                        if (LocalDB != "") is_system += "DB|";
                        IniFiles.WriteString("system", "current_system", is_system);
                    }
                    else
                    {
                        systemDt = null;
                    }

                }
                else
                {
                    systemDt = null;
                }
            }
            catch (Exception e)
            {
                // Any exception while fetching or parsing ends here with systemDt null; isRunTime
                // is not cleared, but the null table makes the watchdog's Exists_System check fail
                // and call start_run.
                WriteLog(e.Message);
                systemDt = null;
            }

        }
        /// <summary>
        /// Returns true only for the exact strings "1" and "true", so "True" gives false. When the
        /// key is absent or no table is loaded, it returns def and, if insert is set, registers def
        /// as "1" or "0".
        /// </summary>
        private static bool Get_SystemDt_Bool(string name, bool def, string memo, bool insert = true)
        {
            DataRow[] drs = null;
            // The first row whose transname matches wins; later duplicates are ignored.
            if (systemDt != null) drs = systemDt.Select("transname='" + name + "'");
            if (drs != null && drs.Length > 0)
            {
                string s = drs[0]["transvalue"].ToString();
                if (s == "1" || s == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (insert)
                {
                    if (def) Set_SystemDt(name, "1", memo); else Set_SystemDt(name, "0", memo);
                }
                return def;
            }

        }
        /// <summary>
        /// String lookup with the same fallback: it returns def when the key is absent and, unless
        /// insert is false, registers def under name with memo as its description. If the INI file
        /// overrides the key, Set_SystemDt sends the override, but this method still returns def.
        /// </summary>
        private static string Get_SystemDt_String(string name, string def, string memo, bool insert = true)
        {
            DataRow[] drs = null;
            if (systemDt != null) drs = systemDt.Select("transname='" + name + "'");
            if (drs != null && drs.Length > 0)
            {
                return drs[0]["transvalue"].ToString();
            }
            else
            {
                if (insert) Set_SystemDt(name, def, memo);
                return def;
            }

        }
        /// <summary>
        /// Integer lookup; the stored text must parse with int.Parse, or the exception reaches the
        /// caller.
        /// </summary>
        private static int Get_SystemDt_Int(string name, int def, string memo, bool insert = true)
        {
            DataRow[] drs = null;
            if (systemDt != null) drs = systemDt.Select("transname='" + name + "'");
            if (drs != null && drs.Length > 0)
            {
                return int.Parse(drs[0]["transvalue"].ToString());
            }
            else
            {
                if (insert) Set_SystemDt(name, def.ToString(), memo);
                return def;
            }

        }
        /// <summary>
        /// Registers one setting on the server through the "Add_SystemTrans" call. CompanyInfo must
        /// already be set, because entry 0 is sent as companyid. Failures are only logged, so
        /// callers always go on with their default value.
        /// </summary>
        private static void Set_SystemDt(string name, string value, string memo)
        {
            Hashtable t_parm = new Hashtable();
            t_parm.Add("companyid", CompanyInfo[0]);
            t_parm.Add("transname", name);
            t_parm.Add("isvalid", "1");
            t_parm.Add("memo", memo);
            t_parm.Add("transtype", "U"); 
            t_parm.Add("appkey", AppKey);
            // A non-empty value for the same key in the INI "synchronous" section replaces the
            // value sent, which lets local settings seed the server entry.
            if (IniFiles.ReadString("synchronous", name, "") != "") value = IniFiles.ReadString("synchronous", name, "");
            t_parm.Add("transvalue", value);
            t_parm.Add("Linces", "zalvoto");
            try
            {
                string s = "";
                string sPostType = PostType.ToUpper();
                switch (sPostType)
                {
                    case "POST":
                        s = WebserviceHelper.QueryPostWebService_String(webServiceUrl, "Add_SystemTrans", t_parm, 30 * 1000);
                        break;
                    case "GET":
                        s = WebserviceHelper.QueryGetWebService_String(webServiceUrl, "Add_SystemTrans", t_parm, 30 * 1000);
                        break;
                    default:
                        s = WebserviceHelper.QuerySoapWebService_String(webServiceUrl, "Add_SystemTrans", t_parm, 30 * 1000);
                        break;
                }
                WriteLog("写入参数配置（" + name + ")" + s);
            }
            catch (Exception ee)
            {
                WriteLog("写入参数配置时失败：" + ee.Message);
            }
        }

        protected override void OnStart(string[] args)
        {
            // The log files must exist before start_run writes to them.
            FileLogs.CreateLogs();
            start_run();
        }
        /// <summary>
        /// Starts or restarts the whole service state, and is also called from both timer handlers
        /// when they detect trouble. It never throws: every failure is logged, and the watchdog
        /// timer, which is created first, retries a minute later.
        /// </summary>
        private static void start_run()
        {
            try
            {
                // The old watchdog is disposed before a new one is made, so repeated restarts do
                // not leave several one-minute timers running.
                if (t_main != null)
                {
                    t_main.Stop();
                    t_main.Dispose();
                    t_main = null;
                }
                t_main = new System.Timers.Timer(1 * 60 * 1000); //设置"事件执行的间隔时间"和"执行的事件"，间隔时间：1分钟

                t_main.AutoReset = true;    //设置执行一次（false）或一直执行(true)，默认为true
                t_main.Enabled = true;    //是否执行System.Timers.Timer.Elapsed事件，默认为false
                t_main.Elapsed += new ElapsedEventHandler(MydoEvent_Main);//执行的事件

                // Cleared before loading, so only a successful Get_SystemDt during this call can
                // put the service back into running mode.
                isRunTime = false;
                useTimer = IniFiles.ReadBool("system", "useTimer", false);
                writeLogs = IniFiles.ReadBool("system", "writeLogs", true);
                AppKey = IniFiles.ReadString("synchronous", "appkey", "");
                // From here on, WriteLog writes under the key-specific name.
                TSourceName = "VeldeTec_" + AppKey;
                PostType = IniFiles.ReadString("system", "posttype", "POST");
                useRedis = IniFiles.ReadBool("system", "useRedis", true);

                // The initialization call returns company details for the key; the code judges the
                // key valid only by the array length and its first entry.
                CompanyInfo = redisHelper_Exchange.Set_init2(AppKey,webServiceUrl, TSourceName);
                if (CompanyInfo.Length >= 2 && CompanyInfo[0]!="")
                {
                   WriteLog("APPKEY有效检测通过");
                    // Each message on the key's channel reloads the configuration through
                    // onReceive.
                    if (useRedis) redisHelper_Exchange.Subscribe(IniFiles.ReadString("system", "redisServer", "localhost"), AppKey, onReceive, TSourceName);
                    Get_SystemDt();
                    if (isRunTime)
                    {
                        string sr_run = "";
                        // Without the timer setting the service loads its configuration but runs
                        // no uploads; only the watchdog keeps running.
                        if (useTimer)
                        {
                            WriteLog("开始启动时钟服务");
                            // Stores the start time in the INI file in the same compact format
                            // that the watchdog compares against.
                            IniFiles.WriteString("system", "current_time", DateTime.Now.ToString("yyyy-MM-ddHH:mm:ss"));
                            // Stopping and disposing before replacing means a restart cannot leave
                            // two one-second timers calling MydoEvent.
                            if (t != null)
                            {
                                t.Stop();
                                t.Dispose();
                                t = null;
                            }
                            t = new System.Timers.Timer(1 * 1000); //设置"事件执行的间隔时间"和"执行的事件"，间隔时间：1000毫秒即1秒

                            t.AutoReset = true;    //设置执行一次（false）或一直执行(true)，默认为true
                            t.Enabled = true;    //是否执行System.Timers.Timer.Elapsed事件，默认为false
                            t.Elapsed += new ElapsedEventHandler(MydoEvent);//执行的事件
                            sr_run += " 使用时钟功能";
                            // Reset so the first batch runs a full interval after start, for
                            // example after 1800 ticks for a 30-minute interval.
                            expire_time = 0;
                        }
                        else
                        {
                            WriteLog("不需要启动时钟服务");
                        }
                        // A service-started entry goes to the event log under TSourceName, noting
                        // when the timer is in use.
                        MyEvent.Warning(TSourceName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ":服务已启动" + sr_run);
                    }
                    else
                    {
                        WriteLog("获取服务器参数失败，可能是网络问题或其他原因，稍后再试!");
                    }
                }
                else
                {
                    WriteLog("企业信息检测失败，准备重新传输");
                    // A one-time INI flag requests a company upload while the key is invalid. The
                    // database settings come from the INI file because no server configuration is
                    // available, and the flag is cleared whether or not the upload worked.
                    if (IniFiles.ReadBool("synchronous", "upload_company_info", false))
                    {
                        LocalDB = IniFiles.ReadString("synchronous", "localdb", "");
                        LocalDBType = IniFiles.ReadString("synchronous", "localdbtype", "mssql");
                        UpLoad_Company_Info();
                        IniFiles.WriteBool("synchronous", "upload_company_info", false);
                    }
                    // Leaves a prompt for the operator in the INI file; because isRunTime stays
                    // false, the watchdog calls start_run again each minute.
                    IniFiles.WriteString("synchronous", "info", "请输入平台APPKEY及在企业后台维护参数配置，并重新启动服务" + DateTime.Now.ToString());
                }
            }
            catch (Exception e)
            {
                WriteLog(e.Message);
            }
            finally
            {
            }
        }
        /// <summary>
        /// Channel and message are ignored: any message triggers a full reload, which replaces the
        /// settings even while a batch may be using them.
        /// </summary>
        private static void onReceive(string channel, string message)
        {
            // 当{channel}收到消息：{message} 
            Get_SystemDt();

        }
        /// <summary>
        /// Stops the work timer when running mode and the timer setting are both on, then stops the
        /// watchdog, so neither callback fires while the service is paused.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            if (isRunTime)
            {
                if (useTimer)
                {
                    t.Stop();  //定时器.Elapsed执行完
                    WriteLog("服务暂停，时钟服务关闭");
                }
            }
            t_main.Stop();
            MyEvent.Warning(TSourceName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ":服务已暂停");
        }

        /// <summary>
        /// Mirrors OnPause: it restarts the work timer under the same conditions, then the
        /// watchdog.
        /// </summary>
        protected override void OnContinue()
        {
            base.OnContinue();
            if (isRunTime)
            {
                if (useTimer)
                {
                    t.Start();  //定时器.Elapsed执行完
                    WriteLog("服务继续，时钟服务恢复");
                }
            }
            t_main.Start();
            MyEvent.Warning(TSourceName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ":服务已恢复");

        }
        /// <summary>
        /// Turns off and disposes both timers and sets their fields to null; the work timer is
        /// handled only under the same conditions as in OnPause.
        /// </summary>
        protected override void OnStop()
        {
            if (isRunTime)
            {
                if (useTimer)
                {
                    t.Enabled = false;
                    t.Dispose();
                    t = null;
                }
            }
            t_main.Enabled = false;
            t_main.Dispose();
            t_main = null;
            WriteLog("服务停止，时钟服务销毁");
            MyEvent.Warning(TSourceName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ":服务已停止");

        }
        #region  //辅助方法

        //守护系统
        private static bool Exists_System()
        {
            // Returns true only when the flag string saved by Get_SystemDt is non-empty, every
            // flag it holds still has its settings non-empty, and systemDt is loaded; a flag
            // absent from the string adds no condition. Example: a saved "SC1|DB|" with LocalSQL
            // now empty gives false, and the watchdog restarts the service.
            string sys = IniFiles.ReadString("system", "current_system", "");
            if (sys == "")  return false;      
            if ((sys.IndexOf("JE|") == -1 || (LocalUpdateMoney_Engineer_Columns!="" && LocalUpdateMoney_Engineer!="")) && (sys.IndexOf("SC1|") == -1 || LocalSQL!="") && (sys.IndexOf("SC2|") == -1 || LocalSQL_End != "") && (sys.IndexOf("BM1|") == -1 || LocalUpdateUserInfo_Company != "") && (sys.IndexOf("BM2|") == -1 || LocalUpdateUserInfo_Engineer != "") && (sys.IndexOf("DB|") == -1 || LocalDB != "") && systemDt!=null)
            {
                return true;
            }
            else
            {
               return false;
            }
           
        }
        /// <summary>
        /// Watchdog that runs every minute. It first starts the separate watch service named below
        /// when that service is installed and stopped. It then either restarts everything through
        /// start_run or, when the settings are intact, checks whether the work timer has gone
        /// quiet.
        /// </summary>
        public static void MydoEvent_Main(object source, ElapsedEventArgs e)
        {
            // CheckServiceStart reports true when the service is not installed, so StartService is
            // called only for an installed, stopped service.
            if (!CheckServiceStart("ZALVOTO_Watch"))
            {
                StartService("ZALVOTO_Watch");
            }
                
                
            if (isRunTime)
            {
                if(!Exists_System())
                {
                    WriteLog("********************重新启动服务*********************");
                    start_run();
                }
                else
                {
                    // The work timer counts as stalled after four intervals without a recorded
                    // batch: for expire_minute 30 that is 30 * 60 * 4 = 7200 seconds, or two
                    // hours.
                    long iCount = expire_minute * 60 * 4;
                    string s = IniFiles.ReadString("system", "current_time", "");
                    if (useTimer && s!="")
                    {
                        DateTime c = DateTime.Now;
                        c=c.AddSeconds(-iCount);
                        // The fixed-width "yyyy-MM-ddHH:mm:ss" text sorts in the same order as the
                        // times, so a string comparison works. With now at 12:00 and a two-hour
                        // limit, c is 10:00; a recorded time of 09:50 compares smaller, so the
                        // timer is turned back on.
                        if (c.ToString("yyyy-MM-ddHH:mm:ss").CompareTo(s)>0)
                        {
                            t.Enabled = true;    //是否执行System.Timers.Timer.Elapsed事件，默认为false
                            t.Start();
                            WriteLog("*****************重新开启时钟服务*****************");
                        }
                    }
                    WriteLog("*****************检测事务时钟是否正常****************");
                }
            }
            else
            {
                WriteLog("**************重新启动服务***************");
                start_run();
            }
        }
        /// <summary>
        /// Runs every second while the work timer is on, and most ticks only count. If running mode
        /// was lost, it calls start_run instead, which replaces this very timer.
        /// </summary>
        public static void MydoEvent(object source, ElapsedEventArgs e)
        {
            // 这个方法相当于一个循环执行体 
             
            if (!isRunTime)
            {
                WriteLog("********************重新启动服务*********************");
                start_run();
            }
            else
            {
                try
                {
                    WriteLog("01事务循环开始...");
                    //看循环事件是否大于0
                    if (expire_minute > 0)
                    {
                        // Reached once per interval; below that, each tick adds one to the
                        // counter.
                        if (expire_time >= expire_minute * 60)  //达到预约循环点了
                        {
                            // The batch start time recorded here feeds the watchdog's stall check.
                            IniFiles.WriteString("system", "current_time", DateTime.Now.ToString("yyyy-MM-ddHH:mm:ss"));
                            WriteLog("02到达循环时间，开始处理事务...");   // 这个方法相当于一个循环执行体  
                            // Turning the timer off for the length of the batch keeps new ticks
                            // from counting or starting another batch while the slow remote calls
                            // run.
                            t.Enabled = false;
                            expire_time = 0;
                            //上传工程师信息
                            try
                            {
                                // The order is fixed: engineers, company staff and engineer
                                // commissions, then completion data before base records, then
                                // feedback and replies. Each upload method catches and logs its
                                // own errors, so one failure does not stop the others.
                                if (LocalUpdateUserInfo_Engineer != "") { UpLoad_User_Info("engineer", LocalUpdateUserInfo_Engineer); } //上传工程师
                                if (LocalUpdateUserInfo_Company != "") { UpLoad_User_Info("company", LocalUpdateUserInfo_Company); } //上传公司员工
                                if (LocalUpdateMoney_Engineer_Columns != ""&&LocalUpdateMoney_Engineer!="") { UpLoad_User_Money(LocalUpdateMoney_Engineer); } //上传工程师提成
                                // These uploads run only when the initialization result has more
                                // than one entry; otherwise the URL and the first entry are
                                // logged.
                                if (CompanyInfo.Length > 1)
                                {
                                    //上传企业单据 
                                    WriteLog("04开始准备上传用户完工单据信息");
                                    UpLoad_Info_End(); //上传完工（图片）信息
                                    UpLoad_Info_Base(); //上传基础信息（包括图片）  
                                    if (LocalMessage_FeedBack != "") UpLoad_Message_Feedback();//上传企业反馈信息
                                    if (LocalMessage_Reply != "") UpLoad_Message_Reply();//上传企业回复信息
                                }
                                else
                                {
                                    WriteLog("Err:"+webServiceUrl+":"+CompanyInfo[0]);
                                }
                            }
                            catch
                            {

                            }
                            // The timer is turned back on whatever happened during the batch,
                            // because the surrounding catch swallows every error.
                            t.Enabled = true;
                            WriteLog("继续启动时钟服务...");
                        }
                        else
                        {
                            expire_time++;
                            WriteLog("10循环中...");
                        }
                    }
                }
                catch (Exception Exp)
                {
                    // Any error that escapes the tick also turns the timer back on, so counting
                    // resumes.
                    t.Enabled = true;
                    WriteLog("Err:"+Exp.Message);      
                    WriteLog("继续启动时钟服务");
                }
            }
        }

        /// <summary>
        /// Sends company replies. It reads rows with LocalMessage_Reply, maps them to JSON objects
        /// and passes the comma-joined batch to UpLoad_MessageReply_Sub. The query must return the
        /// columns appid, feedback_type, feedback_person, feedback_content, record_number and
        /// record_xh, as the built-in query does; a missing column throws and is logged.
        /// </summary>
        private static void UpLoad_Message_Reply()
        {
            try
            {
                WriteLog("31开始准备上传企业回复信息");
                //获取数据
                string sql = LocalMessage_Reply;   
                string msg = "";
                string bigmsg = "";
                DataSet dst = null;
                if (LocalDBType == "mssql")
                {
                    dst = SqlHelper.ExecuteDataset(LocalDB, CommandType.Text, sql);
                  
                }
                else
                {
                    dst = MySqlHelper.GetDataSet(LocalDB, CommandType.Text, sql);
                }
                // Tables[0] is read directly, so a DataSet with no tables throws into the catch
                // below.
                if (dst != null && dst.Tables[0].Rows.Count > 0)
                {
                    WriteLog("22开始准备上传用户反馈信息，解析信息" + dst.Tables[0].Rows.Count);
                    for (var k = 0; k < dst.Tables[0].Rows.Count; k++)
                    {
                        // The local feedback_type fills reply_node and feedback_person fills
                        // reply_person. Backslashes in the content are doubled before Str_Replace,
                        // so the escapes Str_Replace adds are not doubled again; the other values
                        // are inserted without escaping.
                        msg="{\"info_num\":\"" + dst.Tables[0].Rows[k]["appid"] + "\",\"subid\":\"\",\"reply_node\":\"" + dst.Tables[0].Rows[k]["feedback_type"] + "\",\"reply_person\":\"" + dst.Tables[0].Rows[k]["feedback_person"] + "\",\"reply_content\":\"" + Str_Replace(dst.Tables[0].Rows[k]["feedback_content"].ToString().Replace("\\", "\\\\")) + "\",\"record_table\":\"\",\"record_number\":\"" + dst.Tables[0].Rows[k]["record_number"] + "\",\"record_xh\":\"" + dst.Tables[0].Rows[k]["record_xh"] + "\"}";
                        // Each object ends with a comma, and the sub method removes the last one:
                        // "{a},{b}," becomes "[{a},{b}]".
                        bigmsg = bigmsg + msg + ",";
                    }
                    if (bigmsg != "") UpLoad_MessageReply_Sub(bigmsg); else WriteLog("23上传数据准备出现错误");
                }
                else
                {
                    WriteLog("24没有需要上传的数据");
                }
            }
            catch (Exception Exp)
            {
                WriteLog("上传反馈信息失败：" + Exp.Message);
            }
        }
        /// <summary>
        /// Posts the reply batch. On a reply containing "ok", it drops the first four characters
        /// and treats the rest as a comma-separated list of record numbers, running the local
        /// update procedure once for each. Empty items, such as those left by a trailing comma, are
        /// skipped.
        /// </summary>
        private static void UpLoad_MessageReply_Sub(string objParam)
        {
            string result = "";
            try
            {
                // The caller's string always ends with a comma, which is removed here before the
                // brackets are added.
                objParam = "[" + objParam.Substring(0, objParam.Length - 1) + "]";
                Hashtable t_parm = new Hashtable();
                t_parm.Add("objParam", objParam);
                t_parm.Add("appkey", AppKey);
                t_parm.Add("Linces", "zalvoto"); // 系统注册编码   
                try
                {
                    string is_result = "";
                    string sPostType = PostType.ToUpper();
                    switch (sPostType)
                    {
                        case "POST":
                            is_result = WebserviceHelper.QueryPostWebService_String(webServiceUrl, "UPLoad_MessageReply_Info", t_parm, 30 * 1000);
                            break;
                        case "GET":
                            is_result = WebserviceHelper.QueryGetWebService_String(webServiceUrl, "UPLoad_MessageReply_Info", t_parm, 30 * 1000);
                            break;
                        default:
                            is_result = WebserviceHelper.QuerySoapWebService_String(webServiceUrl, "UPLoad_MessageReply_Info", t_parm, 30 * 1000);
                            break;
                    }
                    // When "Error" appears after the first character, the reply is logged together
                    // with the payload; the reply is still checked for success below.
                    if (is_result.IndexOf("Error") > 0) WriteLog(is_result + "/" + objParam);
                    result = is_result;
                }
                catch (Exception e)
                {
                    WriteLog(e.Message + "/" + objParam);
                    result = "";
                }
                // Any reply containing "ok" counts as success; an empty result from the exception
                // path is not logged a second time.
                if (result.IndexOf("ok") != -1) //数据上传成功
                {
                    string[] result_items = result.Substring(4).Split(',');
                    for (var i = 0; i < result_items.Length; i++)
                    {
                        if (result_items[i] != "")
                        {
                            if (LocalDBType == "mssql")
                            {
                                List<SqlParameter> t_parms = new List<SqlParameter>();
                                //上传企业反馈信息：0
                                t_parms.Add(UtilDAL_MsSql.CreateParameter("record_number", result_items[i]));
                                // The record number is bound as a parameter to an "execute"
                                // statement run as plain text.
                                SqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, "execute proc_exec_app_message_reply_update  @record_number", t_parms.ToArray());

                            }
                            else
                            {

                                List<MySqlParameter> t_parms = new List<MySqlParameter>();
                                //上传企业反馈信息：0
                                t_parms.Add(UtilDAL.CreateParameter("record_number", result_items[i]));
                                MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, "execute proc_exec_app_message_reply_update  @record_number", t_parms.ToArray());

                            }
                        }
                    }

                    WriteLog("26数据上传成功");
                }
                else
                {
                    if (!result.Equals("")) WriteLog("07数据上传错误" + result);
                }
            }
            catch (Exception Exp)
            {
                WriteLog("上传回复信息失败：" + Exp.Message);
            }
        }
        /// <summary>
        /// Same flow as the reply upload, but for new feedback: info_num is left empty and
        /// feedback_operator is fixed to "C". The query must return feedback_type, feedback_person,
        /// feedback_content, record_number and record_xh.
        /// </summary>
        private static void UpLoad_Message_Feedback()
        {
            try
            {
                WriteLog("21开始准备上传企业反馈信息");
                //获取数据
                string sql = LocalMessage_FeedBack;   
                string msg = "";
                string bigmsg = "";
                DataSet dst = null;
                if (LocalDBType == "mssql")
                {
                    dst = SqlHelper.ExecuteDataset(LocalDB, CommandType.Text, sql);
                  
                }
                else
                {
                    dst = MySqlHelper.GetDataSet(LocalDB, CommandType.Text, sql);
                }
                if (dst != null && dst.Tables[0].Rows.Count > 0)
                {
                    WriteLog("22开始准备上传用户反馈信息，解析信息" + dst.Tables[0].Rows.Count);
                    for (var k = 0; k < dst.Tables[0].Rows.Count; k++)
                    {
                        msg="{\"info_num\":\"\",\"subid\":\"\",\"feedback_type\":\"" + dst.Tables[0].Rows[k]["feedback_type"] + "\",\"feedback_person\":\"" + dst.Tables[0].Rows[k]["feedback_person"] + "\",\"feedback_content\":\"" + Str_Replace(dst.Tables[0].Rows[k]["feedback_content"].ToString().Replace("\\", "\\\\")) + "\",\"feedback_operator\":\"C\",\"record_table\":\"\",\"record_number\":\"" + dst.Tables[0].Rows[k]["record_number"] + "\",\"record_xh\":\"" + dst.Tables[0].Rows[k]["record_xh"] + "\"}";
                        bigmsg = bigmsg + msg + ",";
                    }
                    if (bigmsg != "") UpLoad_Message_Sub(bigmsg); else WriteLog("23上传数据准备出现错误");
                }
                else
                {
                    WriteLog("24没有需要上传的数据");
                }
            }
            catch (Exception Exp)
            {
                WriteLog("上传反馈信息失败：" + Exp.Message);
            }
        }
        /// <summary>
        /// Posts the feedback batch. On success, each reply item carries a record number and an app
        /// id that are written back through the local procedure. Unlike the reply version, an empty
        /// failure result is logged too.
        /// </summary>
        private static void UpLoad_Message_Sub(string objParam)
        {
            string result = "";
            try
            {
                objParam = "[" + objParam.Substring(0, objParam.Length - 1) + "]";
                Hashtable t_parm = new Hashtable();
                t_parm.Add("objParam", objParam);
                t_parm.Add("appkey", AppKey);
                t_parm.Add("Linces", "zalvoto"); // 系统注册编码   
                try
                {
                    string is_result = "";
                    string sPostType = PostType.ToUpper();
                    switch (sPostType)
                    {
                        case "POST":
                            is_result = WebserviceHelper.QueryPostWebService_String(webServiceUrl, "UPLoad_MessageFeedback_Info", t_parm, 30 * 1000);
                            break;
                        case "GET":
                            is_result = WebserviceHelper.QueryGetWebService_String(webServiceUrl, "UPLoad_MessageFeedback_Info", t_parm, 30 * 1000);
                            break;
                        default:
                            is_result = WebserviceHelper.QuerySoapWebService_String(webServiceUrl, "UPLoad_MessageFeedback_Info", t_parm, 30 * 1000);
                            break;
                    }
                    if (is_result.IndexOf("Error") > 0) WriteLog(is_result + "/" + objParam);
                    result = is_result;
                }
                catch (Exception e)
                {
                    WriteLog(e.Message + "/" + objParam);
                    result = "";
                }
                if (result.IndexOf("ok") != -1) //数据上传成功
                {
                    // The first four characters are skipped before splitting on commas, as in the
                    // reply upload.
                    string[] result_items = result.Substring(4).Split(',');
                    for (var i = 0; i < result_items.Length; i++)
                    {
                        if (result_items[i] != "")
                        {
                            // The split sets the item layout: the part after ":" is the app id,
                            // and the part before it is split on "+", whose second piece is the
                            // record number. Example: "x+R1:77" gives appid "77" and record_number
                            // "R1". An item missing either separator throws on the index, and the
                            // catch ends the loop.
                            string[] sid_pgdh = result_items[i].Split(':');
                            string[] sid_kh = sid_pgdh[0].Split('+');
                            if (LocalDBType == "mssql")
                            {
                                List<SqlParameter> t_parms = new List<SqlParameter>();
                                //上传企业反馈信息：0
                                t_parms.Add(UtilDAL_MsSql.CreateParameter("appid", sid_pgdh[1]));
                                t_parms.Add(UtilDAL_MsSql.CreateParameter("record_number", sid_kh[1]));
                                SqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, "execute proc_exec_app_message_feedback_update @appid,@record_number", t_parms.ToArray());

                            }
                            else
                            {

                                List<MySqlParameter> t_parms = new List<MySqlParameter>();
                                //上传企业反馈信息：0
                                t_parms.Add(UtilDAL.CreateParameter("appid", sid_pgdh[1]));
                                t_parms.Add(UtilDAL.CreateParameter("record_number", sid_kh[1]));
                                MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, "execute proc_exec_app_message_feedback_update @appid,@record_number", t_parms.ToArray());

                            }
                        }
                    }

                    WriteLog("26数据上传成功");
                }
                else
                {
                    WriteLog("07数据上传错误" + result);
                }
            }
            catch (Exception Exp)
            {
                WriteLog("上传反馈信息失败：" + Exp.Message);
            }
        }
        //上传基础信息：00
        private static void UpLoad_Info_Base()
        {
            // Uploads base records. It runs LocalSQL, turns each row into a JSON object from the
            // LocalColumns/RemoteColumns pairs with company fields in front, and sends the objects
            // through UpLoad_Sub. There is one batch per run of equal record_table values, or a
            // single batch for all rows when that column is absent.
            try
            {
                WriteLog("04开始准备上传用户单据信息");
                //获取数据
                string msg = "";
                string bigmsg = "";
                DataSet dst = null;
                // A length mismatch is only logged. Columns are still paired by index: extra
                // remote columns are logged for each row, and extra local ones are ignored.
                if (RemoteColumns.Length != LocalColumns.Length)
                {
                    WriteLog("04列信息不匹配-解忧端" + RemoteColumns.Length + "列，本地端" + LocalColumns.Length + "列");
                }
                string column_value = "";
                // Every object starts with empty user fields plus record_isself and record_company
                // taken from CompanyInfo, which therefore needs at least three entries here.
                string msg_company = "\"userID\":\"\",\"user_name\":\"\",\"user_phone\":\"\",\"record_isself\":\"" + CompanyInfo[2] + "\",\"record_company\":\"" + CompanyInfo[0] + "\"";
                if (CompanyInfo[2] == "1") msg_company += ",\"companyID\":\"" + CompanyInfo[0] + "\"";
                if (LocalDBType == "mssql")
                {
                    dst = SqlHelper.ExecuteDataset(LocalDB, CommandType.Text, LocalSQL);
                  
                }
                else
                {
                    dst = MySqlHelper.GetDataSet(LocalDB, CommandType.Text, LocalSQL);
                }
                if (dst != null && dst.Tables[0].Rows.Count > 0)
                {
                    string s1 = "";
                    string sv = "";
                    Int32 iLocation = 0;
                    int iInt = 0;
                    int iCount = 0;
                    bool is_recordtable = false;
                    string is_table_old = "";
                    WriteLog("04开始准备上传用户单据信息，解析用户信息" + dst.Tables[0].Rows.Count);
                    // With a record_table column, iCount counts the rows of each batch; without
                    // it, one batch holds every row and iCount is the total row count.
                    if (dst.Tables[0].Columns.IndexOf("record_table") >= 0)
                    {
                        is_recordtable = true;
                        iCount = 0;
                    }
                    else
                    {
                        iCount = dst.Tables[0].Rows.Count;
                    }
                  
                    for (var k = 0; k < dst.Tables[0].Rows.Count; k++)
                    {
                        if (is_recordtable == true)
                        {
                            // Batches follow runs of consecutive rows, so rows should arrive
                            // sorted by record_table. Example: with tables A, A, B, the third row
                            // sends the A batch with count 2, and the end of the loop sends B with
                            // count 1. Rows of one table separated by another table's rows go out
                            // in separate batches.
                            if (dst.Tables[0].Rows[k]["record_table"].ToString() != is_table_old)
                            {
                                if (is_table_old != "")
                                {
                                    UpLoad_Sub(bigmsg, iCount, is_table_old);
                                    iCount = 0;
                                    bigmsg = "";
                                }
                                is_table_old = dst.Tables[0].Rows[k]["record_table"].ToString();
                            }
                            iCount++;
                        }
                        msg = "";
                        for (var j = 0; j < RemoteColumns.Length; j++)
                        {
                            if (LocalColumns.Length > j)
                            {
                                // A configured local column that is missing from the result set is
                                // skipped silently for that row.
                                if (dst.Tables[0].Columns.IndexOf(LocalColumns[j]) >= 0)
                                {

                                    column_value = "";
                                    // For a replaced column, the row value is looked up in its
                                    // code:text string. Example: with table "1:A|2:B|" and value
                                    // 2, sv is "1:A|2:B||" and s1 is "2:", found at index 4; the
                                    // next "|" is at 7, so the length is 7 - 4 - 2 = 1 and the
                                    // text is "B". If the value is not found, or its text is
                                    // empty, the raw value is sent.
                                    iInt = LocalReplaceColumn.IndexOf(LocalColumns[j]);
                                    if (iInt >= 0)
                                    {
                                        sv = LocalReplaceColumn_Table[iInt] + "|";
                                        s1 = dst.Tables[0].Rows[k][LocalColumns[j]] + ":";
                                        iLocation = sv.IndexOf(s1);
                                        if (iLocation >= 0)
                                        {
                                            column_value = sv.Substring(iLocation + s1.Length, sv.IndexOf("|", iLocation) - iLocation - s1.Length);
                                        }
                                    }
                                    if (column_value != "")
                                    {
                                        msg += ",\"" + RemoteColumns[j] + "\":\"" + Str_Replace(column_value) + "\"";
                                    }
                                    else
                                    {
                                        msg += ",\"" + RemoteColumns[j] + "\":\"" + Str_Replace(dst.Tables[0].Rows[k][LocalColumns[j]].ToString().Replace("\\", "\\\\")) + "\"";
                                    }
                                }
                            }
                            else
                            {
                                WriteLog("04开始准备上传用户单据信息-远程存储的列大于本地来源列,远程列名:" + RemoteColumns[j]);
                            }
                        }
                        // A row that maps no columns adds nothing to the batch, but it has still
                        // been counted in iCount.
                        if (msg != "")
                        {
                            msg = "{" + msg_company + msg + "}";
                            bigmsg = bigmsg + msg + ",";
                        }

                    }
                    // The last batch is sent here. Without a record_table column, is_table_old is
                    // still empty, so UpLoad_Sub adds no record_table parameter.
                    if (bigmsg != "") UpLoad_Sub(bigmsg, iCount, is_table_old); else WriteLog("08上传数据准备出现错误");
                }
                else
                {
                    WriteLog("09没有需要上传的数据");
                }

            }
            catch (Exception Exp)
            {
                WriteLog("上传用户基本单据信息失败：" + Exp.Message);
            }
        }
        private static string Str_Replace(string oldStr)
        {
            // Escapes the characters that would break a JSON string literal: double quote, CR, LF
            // and tab. Callers double backslashes first, because doing it afterwards would double
            // the backslashes added here. Example: a"b\c becomes a"b\\c and then a\"b\\c.
            return oldStr.Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
        }
        /// <summary>
        /// Sends one base-record batch and writes the result back locally. The reply is split on
        /// "|": field 1 is bound to every name in LocalUpdateParm, and fields 2 and 3 are logged as
        /// failures when they are longer than five characters. A success reply with fewer than four
        /// fields throws on the index after the update has run, and the catch logs it.
        /// </summary>
        private static void UpLoad_Sub(string objParam, int iCount, string record_table)
        {

            WriteLog(objParam);
            try
            {
                objParam = "[" + objParam.Substring(0, objParam.Length - 1) + "]";
                WriteLog("05共" + iCount + "条数据已准备就绪，开始上传" + objParam);
                //对象基本信息
                string result = UpLoad(objParam);
                if (result.IndexOf("ok") != -1) //数据上传成功
                {
                    string[] result_parts = result.Split('|');
                    if (LocalDBType == "mssql")
                    {
                        //回写单号
                        List<SqlParameter> t_parms = new List<SqlParameter>();
                        for (var i = 0; i < LocalUpdateParm.Length; i++)
                        {
                            t_parms.Add(UtilDAL_MsSql.CreateParameter(LocalUpdateParm[i], result_parts[1]));
                        }
                        // The @record_table parameter is added only for a non-empty table name, so
                        // LocalUpdateSQL must work without it when the query has no record_table
                        // column.
                        if (record_table != "") t_parms.Add(UtilDAL_MsSql.CreateParameter("record_table", record_table));
                        SqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, LocalUpdateSQL, t_parms.ToArray());
                    }
                    else
                    {
                        //回写单号
                        List<MySqlParameter> t_parms = new List<MySqlParameter>();
                        for (var i = 0; i < LocalUpdateParm.Length; i++)
                            t_parms.Add(UtilDAL.CreateParameter(LocalUpdateParm[i], result_parts[1]));
                        if (record_table != "") t_parms.Add(UtilDAL.CreateParameter("record_table", record_table));
                        MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, LocalUpdateSQL, t_parms.ToArray());
                    }
                    WriteLog("06数据上传成功");
                    if (result_parts[2].Length > 5) WriteLog("06数据上传失败：" + result_parts[2]);
                    if (result_parts[3].Length > 5) WriteLog("06数据上传失败：" + result_parts[3]);
                }
                else
                {
                    WriteLog("07数据上传错误" + result);
                }
            }
            catch (Exception Exp)
            {
                WriteLog("上传用户单据信息失败：" + Exp.Message);
            }
        }

        /// <summary>
        /// Posts a batch to the "UpLoad" call. It returns "" on any exception, and callers treat
        /// that as a failure because it contains no "ok".
        /// </summary>
        private static string UpLoad(string objParam)
        {
            try
            {
                Hashtable t_parm = new Hashtable();
                t_parm.Add("objParam", objParam);
                t_parm.Add("appkey", AppKey);
                t_parm.Add("Linces", "zalvoto"); // 系统注册编码   
                try
                {
                    string is_result = "";
                    string sPostType = PostType.ToUpper();
                    switch (sPostType)
                    {
                        case "POST":
                            is_result = WebserviceHelper.QueryPostWebService_String(webServiceUrl, "UpLoad", t_parm, 30 * 1000);
                            break;
                        case "GET":
                            is_result = WebserviceHelper.QueryGetWebService_String(webServiceUrl, "UpLoad", t_parm, 30 * 1000);
                            break;
                        default:
                            is_result = WebserviceHelper.QuerySoapWebService_String(webServiceUrl, "UpLoad", t_parm, 30 * 1000);
                            break;
                    }
                    if (is_result.IndexOf("Error") > 0) WriteLog(is_result + "/" + objParam);
                    return is_result;
                }
                catch (Exception e)
                {
                    WriteLog(e.Message + "/" + objParam);
                    return "";
                }
            }
            catch (Exception Exp)
            {
                WriteLog("上传失败：" + Exp.Message);
                return "";
            }
        }

        /// <summary>
        /// Registers the company on the server from the local company table. It stops at the first
        /// row that already has a code and adds the code column when reading it throws. It posts
        /// each remaining row and, on success, stores the returned code on rows with the same name
        /// whose code is still empty.
        /// </summary>
        private static void UpLoad_Company_Info()
        {
            try
            {
                string sql = "select * from da_dwxx";
                DataSet dst = null;
                if (LocalDBType == "mssql")
                {
                    dst = SqlHelper.ExecuteDataset(LocalDB, CommandType.Text, sql);
                  
                }
                else
                {
                    dst = MySqlHelper.GetDataSet(LocalDB, CommandType.Text, sql);
                }
                if (dst != null && dst.Tables[0].Rows.Count > 0)
                {

                    string strbase = "";
                    for (int m = 0; m < dst.Tables[0].Rows.Count; m++) //遍历行数
                    {
                        strbase = "";
                        try
                        {
                            // A database null is not C# null; its ToString() gives "", so both
                            // cases count as no code. A missing column makes the indexer throw,
                            // which lands in the catch.
                            if (dst.Tables[0].Rows[m]["jieyoucode"] == null) strbase = ""; else strbase = dst.Tables[0].Rows[m]["jieyoucode"].ToString();
                        }
                        catch
                        {
                            sql = "alter table da_dwxx add jieyoucode varchar(30)";
                            if (LocalDBType == "mssql")
                            {
                                SqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql);
                            }
                            else
                            {
                                MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql);
                            }
                            // "-1" marks the column as just created, so the row is still uploaded.
                            strbase = "-1";
                        }

                        // A single row that already has a code ends the whole method, so later
                        // rows are not examined.
                        if (strbase != "" && strbase != "-1")
                        {
                            return;
                        }
                        else
                        {

                            Hashtable t_parm = new Hashtable();
                            t_parm.Add("name", dst.Tables[0].Rows[m]["dwmc"].ToString());
                            t_parm.Add("lxry", "");
                            t_parm.Add("lxdh", dst.Tables[0].Rows[m]["lxdh"].ToString());
                            t_parm.Add("khyh", dst.Tables[0].Rows[m]["khyh"].ToString());
                            t_parm.Add("yhzh", dst.Tables[0].Rows[m]["yhzh"].ToString());
                            t_parm.Add("address", dst.Tables[0].Rows[m]["dwdz"].ToString());
                            t_parm.Add("appkey", AppKey);
                            t_parm.Add("Linces", "zalvoto");
                            try
                            {
                                string s = "";
                                string sPostType = PostType.ToUpper();
                                switch (sPostType)
                                {
                                    case "POST":
                                        s = WebserviceHelper.QueryPostWebService_String(webServiceUrl, "UpLoad_Company_Info", t_parm, 30 * 1000);
                                        break;
                                    case "GET":
                                        s = WebserviceHelper.QueryGetWebService_String(webServiceUrl, "UpLoad_Company_Info", t_parm, 30 * 1000);
                                        break;
                                    default:
                                        s = WebserviceHelper.QuerySoapWebService_String(webServiceUrl, "UpLoad_Company_Info", t_parm, 30 * 1000);
                                        break;
                                }
                                // An error reply ends the method at once and skips the remaining
                                // rows.
                                if (s.IndexOf("Error") > 0)
                                {
                                    WriteLog(s);
                                    return;
                                }
                                if (s.IndexOf("ok") > 0)
                                {
                                    // Removes the (" and ") wrapper; Substring(2) then drops two
                                    // more leading characters to get the code. Example: ("okABC")
                                    // becomes okABC, and the stored code is ABC.
                                    s = s.Replace("(\"", "").Replace("\")", "");
                                    if (LocalDBType == "mssql")
                                    {
                                        sql = "update da_dwxx set jieyoucode=@jieyoucode where dwmc=@dwmc and isnull(jieyoucode,'')=''";
                                        List<SqlParameter> t_parms = new List<SqlParameter>();
                                        t_parms.Add(UtilDAL_MsSql.CreateParameter("jieyoucode", s.Substring(2)));
                                        t_parms.Add(UtilDAL_MsSql.CreateParameter("dwmc", dst.Tables[0].Rows[m]["dwmc"].ToString()));
                                        SqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql, t_parms.ToArray());
                                    }
                                    else
                                    {
                                        sql = "update da_dwxx set jieyoucode=@jieyoucode where dwmc=@dwmc and ifnull(jieyoucode,'')=''";
                                        List<MySqlParameter> t_parms = new List<MySqlParameter>();
                                        t_parms.Add(UtilDAL.CreateParameter("jieyoucode", s.Substring(2)));
                                        t_parms.Add(UtilDAL.CreateParameter("dwmc", dst.Tables[0].Rows[m]["dwmc"].ToString()));
                                        MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql, t_parms.ToArray());
                                    }
                                    // After a successful registration, the stored key is replaced
                                    // by prompt text in both the INI file and memory, so the
                                    // operator must enter the platform key and restart the
                                    // service.
                                    IniFiles.WriteString("synchronous", "appkey", "请输入平台APPKEY,并重新启动服务");
                                    AppKey = "请输入平台APPKEY";
                                }
                            }
                            catch (Exception e)
                            {
                                WriteLog("上传企业编码数据失败：" + e.Message);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // When the query returns no DataSet, the method only adds the code column and
                    // uploads nothing.
                    if (dst == null)
                    {
                        sql = "alter table da_dwxx add jieyoucode varchar(30)";
                        if (LocalDBType == "mssql")
                        {
                            SqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql);
                        }
                        else
                        {
                            MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql);
                        }
        
                    }
                }

            }
            catch (Exception e)
            {
                WriteLog("上传企业信息失败:" + e.Message);
            }
        }

        /// <summary>
        /// Uploads staff records of one type ("engineer" or "company", as MydoEvent passes them)
        /// from the local personnel tables. Rows without a code are added remotely and get the
        /// returned code written back; rows with a code are sent as modifications. In both cases a
        /// success sets jieyoustatus to '1', and the query uses that to skip the row next time.
        /// </summary>
        private static void UpLoad_User_Info(string type, string tmp)
        {
            try
            {
                // tmp is appended verbatim after the fixed join conditions, so it must be valid
                // SQL that continues the WHERE clause. Status becomes 'B' when gzzt is '1' and 'A'
                // otherwise; the four named grades map to 1 through 4, and anything else maps to
                // 5.
                string sql = "select a.ygbh,a.ygmc,isnull(a.lxfs,'') lxfs,isnull(a.ygzz,'') ygzz,a.ygxb,b.name gzzw,c.name gzbm,isnull(a.jieyoucode,'') jieyoucode,case  when gzzt='1' then 'B' else 'A' end status,case gzzc when '初级' then 1 when '中级' then 2 when '高级' then 3 when '特级' then 4 else 5 end gzzc from rsgl_jbda a,rsgl_zwbm b,rsgl_bmbm c where isnull(jieyoustatus,'')<>'1' and a.gzzw=b.code and a.gzbm=c.code " + tmp;
                DataSet dst = null;
                if (LocalDBType == "mssql")
                {
                    dst = SqlHelper.ExecuteDataset(LocalDB, CommandType.Text, sql);
                  
                }
                else
                {
                    dst = MySqlHelper.GetDataSet(LocalDB, CommandType.Text, sql);
                }
                if (dst != null && dst.Tables[0].Rows.Count > 0)
                {
                    string strbase = "";
                    for (int m = 0; m < dst.Tables[0].Rows.Count; m++) //遍历行数
                    {
                        strbase = "";
                        try
                        {
                            // If reading jieyoucode throws, the catch adds both tracking columns
                            // and treats the row as new.
                            if (dst.Tables[0].Rows[m]["jieyoucode"] == null) strbase = ""; else strbase = dst.Tables[0].Rows[m]["jieyoucode"].ToString();
                        }
                        catch
                        {
                            sql = "alter table rsgl_jbda add jieyoucode varchar(30)";
                            if (LocalDBType == "mssql")
                            {
                                SqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql);
                            }
                            else
                            {
                                MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql);
                            }
                            sql = "alter table rsgl_jbda add jieyoustatus varchar(1)";
                            if (LocalDBType == "mssql")
                            {
                                SqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql);
                            }
                            else
                            {
                                MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql);
                            }
                            strbase = "-1";
                        }

                        if (strbase == "" || strbase == "-1")
                        {

                            Hashtable t_parm = new Hashtable();
                            t_parm.Add("lxdh", dst.Tables[0].Rows[m]["lxfs"].ToString());
                            t_parm.Add("ygmc", dst.Tables[0].Rows[m]["ygmc"].ToString());
                            t_parm.Add("address", dst.Tables[0].Rows[m]["ygzz"].ToString());
                            t_parm.Add("sex", dst.Tables[0].Rows[m]["ygxb"].ToString());

                            t_parm.Add("gzzw", dst.Tables[0].Rows[m]["gzzw"].ToString());
                            t_parm.Add("gzbm", dst.Tables[0].Rows[m]["gzbm"].ToString());

                            t_parm.Add("status", dst.Tables[0].Rows[m]["status"].ToString());

                            // 新增字段
                            t_parm.Add("gzzc", dst.Tables[0].Rows[m]["gzzc"].ToString());
                            t_parm.Add("type", type);
                            t_parm.Add("appkey", AppKey);
                            t_parm.Add("Linces", "zalvoto");
                            try
                            {
                                string s = "";
                                string sPostType = PostType.ToUpper();
                                switch (sPostType)
                                {
                                    case "POST":
                                        s = WebserviceHelper.QueryPostWebService_String(webServiceUrl, "UpLoad_User_Info", t_parm, 30 * 1000);
                                        break;
                                    case "GET":
                                        s = WebserviceHelper.QueryGetWebService_String(webServiceUrl, "UpLoad_User_Info", t_parm, 30 * 1000);
                                        break;
                                    default:
                                        s = WebserviceHelper.QuerySoapWebService_String(webServiceUrl, "UpLoad_User_Info", t_parm, 30 * 1000);
                                        break;
                                }
                                // An error reply stops the method and leaves the later rows for
                                // the next batch; other non-ok replies are logged with the
                                // employee number, and the loop continues.
                                if (s.IndexOf("Error") > 0)
                                {
                                    WriteLog(s);
                                    return;
                                }
                                if (s.IndexOf("ok") > 0)
                                {
                                    // Same wrapper removal and two-character skip as in the
                                    // company upload.
                                    s = s.Replace("(\"", "").Replace("\")", "");
                                    if (LocalDBType == "mssql")
                                    {
                                        // The code is written only while it is still empty, so a
                                        // code stored in the meantime is not overwritten.
                                        sql = "update rsgl_jbda set jieyoucode=@jieyoucode,jieyoustatus='1' where ygbh=@ygbh and isnull(jieyoucode,'')=''";
                                        List<SqlParameter> t_parms = new List<SqlParameter>();
                                        t_parms.Add(UtilDAL_MsSql.CreateParameter("jieyoucode", s.Substring(2)));
                                        t_parms.Add(UtilDAL_MsSql.CreateParameter("ygbh", dst.Tables[0].Rows[m]["ygbh"].ToString()));
                                        SqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql, t_parms.ToArray());

                                    }
                                    else
                                    {
                                        sql = "update rsgl_jbda set jieyoucode=@jieyoucode,jieyoustatus='1' where ygbh=@ygbh and ifnull(jieyoucode,'')=''";
                                        List<MySqlParameter> t_parms = new List<MySqlParameter>();
                                        t_parms.Add(UtilDAL.CreateParameter("jieyoucode", s.Substring(2)));
                                        t_parms.Add(UtilDAL.CreateParameter("ygbh", dst.Tables[0].Rows[m]["ygbh"].ToString()));
                                        MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql, t_parms.ToArray());

                                    }
                                }
                                else
                                {
                                    WriteLog(dst.Tables[0].Rows[m]["ygbh"].ToString() + " " + s);
                                }
                            }
                            catch (Exception e)
                            {
                                WriteLog("上传用户信息失败" + e.Message);
                                return;
                            }
                        }
                        else
                        {
                            Hashtable t_parm = new Hashtable();
                            t_parm.Add("lxdh", dst.Tables[0].Rows[m]["lxfs"].ToString());
                            t_parm.Add("ygmc", dst.Tables[0].Rows[m]["ygmc"].ToString());
                            t_parm.Add("address", dst.Tables[0].Rows[m]["ygzz"].ToString());
                            t_parm.Add("sex", dst.Tables[0].Rows[m]["ygxb"].ToString());

                            t_parm.Add("gzzw", dst.Tables[0].Rows[m]["gzzw"].ToString());
                            t_parm.Add("gzbm", dst.Tables[0].Rows[m]["gzbm"].ToString());
                            t_parm.Add("status", dst.Tables[0].Rows[m]["status"].ToString());
                            // The modify call also sends the stored code along with the other
                            // fields.
                            t_parm.Add("jieyoucode", dst.Tables[0].Rows[m]["jieyoucode"].ToString());
                            // 新增字段
                            t_parm.Add("gzzc", dst.Tables[0].Rows[m]["gzzc"].ToString());
                            t_parm.Add("type", type);
                            t_parm.Add("appkey", AppKey);
                            t_parm.Add("Linces", "zalvoto");
                            try
                            {
                                string s = "";
                                string sPostType = PostType.ToUpper();
                                switch (sPostType)
                                {
                                    case "POST":
                                        s = WebserviceHelper.QueryPostWebService_String(webServiceUrl, "UpLoad_User_Info_Modify", t_parm, 30 * 1000);
                                        break;
                                    case "GET":
                                        s = WebserviceHelper.QueryGetWebService_String(webServiceUrl, "UpLoad_User_Info_Modify", t_parm, 30 * 1000);
                                        break;
                                    default:
                                        s = WebserviceHelper.QuerySoapWebService_String(webServiceUrl, "UpLoad_User_Info_Modify", t_parm, 30 * 1000);
                                        break;
                                }
                                if (s.IndexOf("Error") > 0)
                                {
                                    WriteLog(s);
                                    return;
                                }
                                if (s.IndexOf("ok") > 0)
                                {
                                    s = s.Replace("(\"", "").Replace("\")", "");
                                    if (LocalDBType == "mssql")
                                    {
                                        // Only the status is set here; the stored code stays as it
                                        // is.
                                        sql = "update rsgl_jbda set jieyoustatus='1' where ygbh=@ygbh";
                                        List<SqlParameter> t_parms = new List<SqlParameter>();
                                        t_parms.Add(UtilDAL_MsSql.CreateParameter("ygbh", dst.Tables[0].Rows[m]["ygbh"].ToString()));
                                        SqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql, t_parms.ToArray());

                                    }
                                    else
                                    {
                                        sql = "update rsgl_jbda set jieyoustatus='1' where ygbh=@ygbh";
                                        List<MySqlParameter> t_parms = new List<MySqlParameter>();
                                        t_parms.Add(UtilDAL.CreateParameter("ygbh", dst.Tables[0].Rows[m]["ygbh"].ToString()));
                                        MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql, t_parms.ToArray());

                                    }
                                }
                                else
                                {
                                    WriteLog(dst.Tables[0].Rows[m]["ygbh"].ToString() + " " + s);
                                }
                            }
                            catch (Exception e)
                            {
                                WriteLog("上传用户信息更新失败:" + e.Message);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // With no DataSet, both tracking columns are added and nothing is uploaded.
                    if (dst == null)
                    {
                        sql = "alter table rsgl_jbda add jieyoucode varchar(30)";
                        if (LocalDBType == "mssql")
                        {
                            SqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql);
                        }
                        else
                        {
                            MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql);
                        }
                        sql = "alter table rsgl_jbda add jieyoustatus varchar(1)";
                        if (LocalDBType == "mssql")
                        {
                            SqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql);
                        }
                        else
                        {
                            MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                WriteLog("上传用户人事档案信息失败:" + e.Message);
            }
        }

        /// <summary>
        /// Uploads engineer commissions row by row, using the query text passed in. Each row sends
        /// pgdh, the engineer code from jieyoucode, an optional record_table and a "|"-joined value
        /// list. After a success, the status update runs with parameters read from the same row.
        /// </summary>
        private static void UpLoad_User_Money(string tmp)
        {
            try
            {
                bool is_recordtable = false;
                string sql = tmp;
                DataSet dst = null;
                if (LocalDBType == "mssql")
                {
                    dst = SqlHelper.ExecuteDataset(LocalDB, CommandType.Text, sql);
                  
                }
                else
                {
                    dst = MySqlHelper.GetDataSet(LocalDB, CommandType.Text, sql);
                }
                if (dst != null && dst.Tables[0].Rows.Count > 0)
                {
                    if (dst.Tables[0].Columns.IndexOf("record_table") >= 0) is_recordtable = true;
                    // Example: columns "a||b" with row values x and y give "x||y|"; every slot,
                    // empty or not, ends with "|".
                    string[] sva = LocalUpdateMoney_Engineer_Columns.Split('|');
                    string svv = "";
                    string record_table = "";
                    for (int m = 0; m < dst.Tables[0].Rows.Count; m++) //遍历行数
                    {
                        svv = "";
                        for (int k = 0; k < sva.Length; k++)
                        {
                            if (sva[k] != "")
                            { svv += dst.Tables[0].Rows[m][sva[k]] + "|"; }
                            else
                            {
                                svv += "|";
                            }
                        }
                       
                        if (is_recordtable == true)
                        {
                            record_table = dst.Tables[0].Rows[m]["record_table"].ToString();
                        }
                        else
                        {
                            record_table = "";
                        }
                        Hashtable t_parm = new Hashtable();
                        t_parm.Add("pgdh", dst.Tables[0].Rows[m]["pgdh"].ToString());
                        t_parm.Add("wxry", dst.Tables[0].Rows[m]["jieyoucode"].ToString());
                        t_parm.Add("values", svv);
                        t_parm.Add("appkey", AppKey);
                        t_parm.Add("record_table", record_table);
                        t_parm.Add("Linces", "zalvoto"); // 系统注册编码              
                        try
                        {
                            string s = "";
                            string sPostType = PostType.ToUpper();
                            switch (sPostType)
                            {
                                case "POST":
                                    s = WebserviceHelper.QueryPostWebService_String(webServiceUrl, "UpLoad_User_Money", t_parm, 30 * 1000);
                                    break;
                                case "GET":
                                    s = WebserviceHelper.QueryGetWebService_String(webServiceUrl, "UpLoad_User_Money", t_parm, 30 * 1000);
                                    break;
                                default:
                                    s = WebserviceHelper.QuerySoapWebService_String(webServiceUrl, "UpLoad_User_Money", t_parm, 30 * 1000);
                                    break;
                            }
                            if (s.IndexOf("Error") > 0)
                            {
                                WriteLog(s);
                                return;
                            }
                            // A reply saying the record number was not found on the server is
                            // handled like a success, so the row still gets its local status
                            // update.
                            if (s.IndexOf("ok") > 0 || s.IndexOf("系统找不到企业单据号") > 0)
                            {

                                if (LocalDBType == "mssql")
                                {
                                    List<SqlParameter> t_parms = new List<SqlParameter>();
                                    for (var i = 0; i < LocalUpdateMoney_Engineer_Parm.Length; i++)
                                    {
                                        // Each parameter name is also read as a column of the
                                        // current row; the SQL Server branch passes the raw value,
                                        // and the MySQL branch passes its text.
                                        t_parms.Add(UtilDAL_MsSql.CreateParameter(LocalUpdateMoney_Engineer_Parm[i], dst.Tables[0].Rows[m][LocalUpdateMoney_Engineer_Parm[i]]));
                                    }
                                    if (record_table != "") t_parms.Add(UtilDAL_MsSql.CreateParameter("record_table", record_table));
                                    SqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, LocalUpdateMoney_Engineer_SQL, t_parms.ToArray());

                                }
                                else
                                {
                                    List<MySqlParameter> t_parms = new List<MySqlParameter>();
                                    for (var i = 0; i < LocalUpdateMoney_Engineer_Parm.Length; i++)
                                    {
                                        t_parms.Add(UtilDAL.CreateParameter(LocalUpdateMoney_Engineer_Parm[i], dst.Tables[0].Rows[m][LocalUpdateMoney_Engineer_Parm[i]].ToString()));
                                    }
                                    if (record_table != "") t_parms.Add(UtilDAL.CreateParameter("record_table", record_table));
                                    MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, LocalUpdateMoney_Engineer_SQL, t_parms.ToArray());

                                }
                            }
                            else
                            {
                                // A non-success reply is logged with pgdh and the loop moves on to
                                // the next row; error replies and exceptions stop the loop.
                                WriteLog(dst.Tables[0].Rows[m]["pgdh"].ToString() + " " + s);
                            }
                        }
                        catch (Exception e)
                        {
                            WriteLog("上传工程师提成失败1：" + e.Message);
                            return;
                        }
                    }
                }
                else
                {
                    // With no DataSet, the status column is added and every existing commission
                    // row is marked '1' in a single update.
                    if (dst == null)
                    {
                        sql = "alter table da_wxjl_wxry add jieyoustatus varchar(1)";
                        if (LocalDBType == "mssql")
                        {
                            SqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql);
                        }
                        else
                        {
                            MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql);
                        }
           
                        sql = "update da_wxjl_wxry set jieyoustatus='1'";
                        if (LocalDBType == "mssql")
                        {
                            SqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql);
                        }
                        else
                        {
                            MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, sql);
                        }

                    }
                }

            }
            catch (Exception e)
            {
                WriteLog("上传工程师提成失败2：" + e.Message);
            }
        }

        /// <summary>
        /// Uploads completion data. It first calls Upload_Reset, then reads LocalSQL_End and
        /// batches rows by runs of record_table the same way the base upload does. The objects
        /// carry no company prefix, and replaced columns are not translated.
        /// </summary>
        private static void UpLoad_Info_End()
        {
            try
            {
                //获取数据
                string msg = "";
                string bigmsg = "";
                string is_table_old = "";
                int iCount = 0;
                bool is_recordtable = false;
                // An empty completion query turns this upload off entirely, including the reset.
                if (LocalSQL_End == "") return;
                // The reset procedure runs before every read, with an empty record number and an
                // empty table.
                Upload_Reset("");

                WriteLog("04:开始获取完工数据");
                DataSet dst = LocalDBType == "mssql" ? SqlHelper.ExecuteDataset(LocalDB, CommandType.Text, LocalSQL_End) : MySqlHelper.GetDataSet(LocalDB, CommandType.Text, LocalSQL_End);
                WriteLog("04:开始准备完工数据【" + dst.Tables[0].Rows.Count + "】条");
                if (dst.Tables[0].Columns.IndexOf("record_table") >= 0)
                {
                    is_recordtable = true;
                    iCount = 0;
                }
                else
                {
                    iCount = dst.Tables[0].Rows.Count;
                }
                
                for (var k = 0; k < dst.Tables[0].Rows.Count; k++)
                {

                    if (is_recordtable == true)
                    {
                        if (dst.Tables[0].Rows[k]["record_table"].ToString() != is_table_old)
                        {
                            if (is_table_old != "")
                            {
                                UpLoad_End_Sub(bigmsg, iCount, is_table_old);
                                iCount = 0;
                                bigmsg = "";
                            }
                            is_table_old = dst.Tables[0].Rows[k]["record_table"].ToString();
                        }
                        iCount++;
                    }


                    msg = "";
                    for (var j = 0; j < RemoteColumns_End.Length; j++)
                    {
                        if (LocalColumns_End.Length > j)
                        {
                            if (dst.Tables[0].Columns.IndexOf(LocalColumns_End[j]) >= 0)
                            {
                                msg += ",\"" + RemoteColumns_End[j] + "\":\"" + Str_Replace(dst.Tables[0].Rows[k][LocalColumns_End[j]].ToString().Replace("\\", "\\\\")) + "\"";
                            }
                        }
                        else
                        {
                            WriteLog("04开始准备上传用户单据信息-远程存储的列大于本地来源列,远程列名:" + RemoteColumns_End[j]);
                        }
                    }
                    if (msg != "")
                    {
                        // Substring(1) removes the leading comma that the first pair added.
                        msg = "{" + msg.Substring(1) + "}";
                        bigmsg = bigmsg + msg + ",";

                    }
                }
                if (bigmsg != "")
                {
                    UpLoad_End_Sub(bigmsg, iCount, is_table_old);
                  
                }
            }
            catch (Exception Exp)
            {
                WriteLog("上传完工信息失败：" + Exp.Message);
            }
        }

        /// <summary>
        /// Calls the local error procedure with type "end_reset"; any failure, including a missing
        /// procedure, is swallowed so the upload continues.
        /// </summary>
        private static void Upload_Reset(string record_table)
        {
            try
            {
                if (LocalDBType == "mssql")
                {
                    List<SqlParameter> t_parms = new List<SqlParameter>();
                    t_parms.Add(UtilDAL_MsSql.CreateParameter("pgdh", ""));
                    t_parms.Add(UtilDAL_MsSql.CreateParameter("type", "end_reset"));
                    t_parms.Add(UtilDAL_MsSql.CreateParameter("record_table", record_table));
                    SqlHelper.ExecuteNonQuery(LocalDB, CommandType.StoredProcedure, "proc_exec_jieyou_upload_err", t_parms.ToArray());
                }
                else
                {
                    List<MySqlParameter> t_parms = new List<MySqlParameter>();
                    t_parms.Add(UtilDAL.CreateParameter("pgdh", ""));
                    t_parms.Add(UtilDAL.CreateParameter("type", "end_reset"));
                    t_parms.Add(UtilDAL.CreateParameter("record_table", record_table));
                    MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.StoredProcedure, "proc_exec_jieyou_upload_err", t_parms.ToArray());

                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Posts a completion batch and splits a reply containing "ok" on "|". A non-empty field 1
        /// is bound to every LocalUpdateParm_End name for the completion update and then recorded
        /// as "success" through the error procedure. A non-empty field 2 is recorded with type
        /// "end" and logged as not found or not updated.
        /// </summary>
        private static void UpLoad_End_Sub(string objParam, int iCount, string record_table)
        {
            // This line runs before the try, so an exception here goes to UpLoad_Info_End's catch;
            // callers pass only non-empty batches.
            objParam = "[" + objParam.Substring(0, objParam.Length - 1) + "]";
            Hashtable t_parm = new Hashtable();
            t_parm.Add("objParam", objParam);
            t_parm.Add("appkey", AppKey);
            t_parm.Add("Linces", "zalvoto"); // 系统注册编码              
            try
            {
                string s = "";
                string sPostType = PostType.ToUpper();
                switch (sPostType)
                {
                    case "POST":
                        s = WebserviceHelper.QueryPostWebService_String(webServiceUrl, "UpLoad_End", t_parm, 30 * 1000);
                        break;
                    case "GET":
                        s = WebserviceHelper.QueryGetWebService_String(webServiceUrl, "UpLoad_End", t_parm, 30 * 1000);
                        break;
                    default:
                        s = WebserviceHelper.QuerySoapWebService_String(webServiceUrl, "UpLoad_End", t_parm, 30 * 1000);
                        break;
                }
                if (s.IndexOf("ok") != -1) //数据上传成功
                {
                    string[] result_parts = s.Split('|');
                    if (result_parts[1] != "")
                    {
                        if (LocalDBType == "mssql")
                        {
                            List<SqlParameter> t_parms = new List<SqlParameter>();
                            //回写单号
                            for (var i = 0; i < LocalUpdateParm_End.Length; i++)
                            {
                                t_parms.Add(UtilDAL_MsSql.CreateParameter(LocalUpdateParm_End[i], result_parts[1]));
                            }

                            if (record_table != "") t_parms.Add(UtilDAL_MsSql.CreateParameter("record_table", record_table));
                            
                            SqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, LocalUpdateSQL_End, t_parms.ToArray());

                            List<SqlParameter> err_parms = new List<SqlParameter>();
                            err_parms.Add(UtilDAL_MsSql.CreateParameter("pgdh", result_parts[1]));
                            err_parms.Add(UtilDAL_MsSql.CreateParameter("type", "success"));
                            err_parms.Add(UtilDAL_MsSql.CreateParameter("record_table", record_table));
                            SqlHelper.ExecuteNonQuery(LocalDB, CommandType.StoredProcedure, "proc_exec_jieyou_upload_err", err_parms.ToArray());
                        }
                        else
                        {

                            List<MySqlParameter> t_parms = new List<MySqlParameter>();
                            //回写单号
                            for (var i = 0; i < LocalUpdateParm_End.Length; i++)
                            {
                                t_parms.Add(UtilDAL.CreateParameter(LocalUpdateParm_End[i], result_parts[1]));
                            }

                            if (record_table != "" )
                            {
                                t_parms.Add(UtilDAL.CreateParameter("record_table", record_table));
                            }
                            MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.Text, LocalUpdateSQL_End, t_parms.ToArray());

                            List<MySqlParameter> err_parms = new List<MySqlParameter>();
                            err_parms.Add(UtilDAL.CreateParameter("pgdh", result_parts[1]));
                            err_parms.Add(UtilDAL.CreateParameter("type", "success"));
                            err_parms.Add(UtilDAL.CreateParameter("record_table", record_table));
                            MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.StoredProcedure, "proc_exec_jieyou_upload_err", err_parms.ToArray());
                        }
                    }
                    if (result_parts[2] != "")
                    {

                        if (LocalDBType == "mssql")
                        {
                            List<SqlParameter> err_parms = new List<SqlParameter>();
                            err_parms.Add(UtilDAL_MsSql.CreateParameter("pgdh", result_parts[2]));
                            err_parms.Add(UtilDAL_MsSql.CreateParameter("type", "end"));           
                            err_parms.Add(UtilDAL_MsSql.CreateParameter("record_table", record_table));    
                            SqlHelper.ExecuteNonQuery(LocalDB, CommandType.StoredProcedure, "proc_exec_jieyou_upload_err", err_parms.ToArray());
                        }
                        else
                        {
                            List<MySqlParameter> err_parms = new List<MySqlParameter>();
                            err_parms.Add(UtilDAL.CreateParameter("pgdh", result_parts[2]));
                            err_parms.Add(UtilDAL.CreateParameter("type", "end"));
                            err_parms.Add(UtilDAL.CreateParameter("record_table", record_table));         
                            MySqlHelper.ExecuteNonQuery(LocalDB, CommandType.StoredProcedure, "proc_exec_jieyou_upload_err", err_parms.ToArray());
                        }
                        WriteLog("04客户完工数据上传更新时:" + result_parts[2] + ",在解忧平台中不存在或更新失败。");

                    }
                    WriteLog("04客户完工数据上传成功");
                }
                else
                {
                    // A failure reply is logged together with the full payload.
                    WriteLog(s + "/" + objParam);
                }
            }
            catch (Exception Exp)
            {
                WriteLog("04:完工数据上传失败-" + Exp.Message + "/" + objParam);
            }
        }



        /// <summary>
        /// Starts the updater executable from the service's base directory unless IsExistProcess
        /// reports a process matching that exact string.
        /// </summary>
        private void AutoUpdate()
        {
            string url = AppDomain.CurrentDomain.BaseDirectory + "\\autoupdate_upload.exe";
            if (!IsExistProcess(url))
            {
                System.Diagnostics.Process.Start(url);
            }
            else
            {

            }
        }

        /// <summary>
        /// Compares each running process's ProcessName with the argument using string CompareTo and
        /// returns true at the first equal one.
        /// </summary>
        private bool IsExistProcess(string processName)
        {
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();

            //遍历进程组中的进程    
            foreach (Process process in processes)
            {
                if (process.ProcessName.CompareTo(processName) == 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// writeLogs starts false and is read from the INI file (default true) in start_run, so
        /// messages logged before that point are dropped.
        /// </summary>
        public static void WriteLog(string str)
        {
            if (writeLogs)
            {
                FileLogs.WriteLog(TSourceName, str);
            }

        }
        /// <summary>
        /// Starts each service whose trimmed name matches and waits up to 30 seconds for it to
        /// reach Running; successes and errors are both logged under "watch". A timeout from the
        /// wait is caught and logged like any other error.
        /// </summary>
        private static void StartService(string serviceName)
        {
            try
            {
                ServiceController[] scs = ServiceController.GetServices();
                foreach (ServiceController sc in scs)
                {
                    if (sc.ServiceName.Trim() == serviceName.Trim())
                    {
                        sc.Start();
                        sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30)); //等待
                        FileLogs.WriteLog("watch", string.Format("启动服务:{0}", serviceName));
                    }
                }

            }
            catch (Exception ex)
            {
                FileLogs.WriteLog("watch", ex.Message);
            }
        }

        /// <summary>
        /// Returns false only when a matching service is found Stopped or StopPending. A service
        /// that is not installed, or an error while listing services, yields true, so
        /// MydoEvent_Main does not try to start it.
        /// </summary>
        private static bool CheckServiceStart(string serviceName)
        {
            bool isStart = true;
            try
            {
                ServiceController[] scs = ServiceController.GetServices();
                foreach (ServiceController sc in scs)
                {
                    if (sc.ServiceName.Trim() == serviceName.Trim())
                    {
                        if (sc.Status == ServiceControllerStatus.Stopped || sc.Status == ServiceControllerStatus.StopPending)
                        {
                            isStart = false;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                FileLogs.WriteLog("watch", ex.Message);
            }

            return isStart;
        }
        #endregion
    }
}
