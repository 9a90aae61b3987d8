/*
 * Checks the rules the upload jobs apply: a plain code:name replace mapping, the company id sent
 * when record_isself is 1, and orders left unmarked when the platform answers with an error.
 */
using System.IO;
using Xunit;
using static VeldeTec.Tests.Harness;

namespace VeldeTec.Tests
{
    // The rules and branches that the upload jobs rest on.
    public class RuleTests
    {
        [Fact]
        public void A_plain_replace_mapping_replaces_the_codes_it_names_and_leaves_the_others()
        {
            // "2:fitting" maps only the code 2. P002's service_type becomes fitting, while a
            // record with code 1 keeps "1", because the mapping has no entry for it.
            Service service = Registered("localreplacecolumn_fwlx_table=2:fitting");
            Cycle(service);
            string orders = Delivered("UpLoad");
            Assert.Contains("\"record_number\":\"P002\",\"customer_name\":\"Qian Lei\",\"customer_phone\":\"13900000002\",\"record_content\":\"fit a \\\"smart\\\" heater\",\"service_type\":\"fitting\"", orders);
            Assert.Contains("\"record_content\":\"washer leaks\",\"service_type\":\"1\"", orders);
        }

        [Fact]
        public void A_company_that_records_for_itself_sends_its_id()
        {
            Service service = Registered();
            string[] company = Company();
            // record_isself is the fourth field of the company line. The Stop and Start make the
            // service ask Get_AppKey_Valid again, whose answer is id|name|record_isself.
            company[3] = "1";
            File.WriteAllText(Path.Combine(Data, "companies.txt"), string.Join("\t", company) + "\n");
            service.Stop();
            service.Start();
            service.Pause();
            Cycle(service);
            Assert.Contains("\"record_isself\":\"1\",\"record_company\":\"1\",\"companyID\":\"1\",\"record_number\":\"P001\"", Delivered("UpLoad"));
        }

        [Fact]
        public void An_error_answer_leaves_the_orders_unmarked()
        {
            Service service = Registered();
            // CompanyDir reads companies.txt, so the folder is taken before the file is emptied.
            string dir = CompanyDir();
            // With companies.txt empty, every call after this is answered with the appkey-refused
            // text before PlatformServer.Deliver runs, so UpLoad.txt is never created.
            File.WriteAllText(Path.Combine(Data, "companies.txt"), "");
            Cycle(service);
            Assert.False(File.Exists(Path.Combine(dir, "UpLoad.txt")));
            Assert.Contains("07数据上传错误(\"Error: appkey refused\")", Logs());
            Assert.Equal(0, Erp("select * from da_wxjl where jieyoustatus='1'").Rows.Count);
        }
    }
}
