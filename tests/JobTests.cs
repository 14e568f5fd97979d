/*
 * End-to-end tests that drive the running app over HTTP on port 8080 as the WeChat platform would,
 * posting signed XML messages and reading the XML replies. Stored results are checked by querying
 * the app's SQLite database through the sqlite3 command-line tool. Send wraps a message body in
 * the envelope with a fixed account name and the caller's openid, and Text picks the reply's
 * Content. Tests that bind or delete data each use an openid no other test uses. The last two
 * tests call the GPA and exam spiders in process.
 */
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using WeiLorrovan.WeixinExtensions.CustomSpider;
using Xunit;

// Run from tests/bin by test.sh: talks to the app it started as the WeChat platform would; the school stand-in serves the spiders.
public class JobTests
{
    // sha1 of the sorted "123", "YOUR_TOKEN", "abc"
    const string Query = "http://127.0.0.1:8080/Weixin?timestamp=123&nonce=abc&signature=";
    const string Signature = "d50f9e7a8b1022215a6f58af74791aa34f97adc6";

    /// <summary>
    /// A fresh client per call, set to UTF-8 so the Chinese reply text decodes correctly.
    /// </summary>
    static WebClient Client() => new WebClient { Encoding = Encoding.UTF8 };

    /// <summary>
    /// The signature covers only the timestamp, nonce and token, so the same query string signs
    /// every body.
    /// </summary>
    static XElement Send(string openid, string message) =>
        XElement.Parse(Client().UploadString(Query + Signature, "<xml><ToUserName>gh_school</ToUserName><FromUserName>" + openid + "</FromUserName><CreateTime>1</CreateTime>" + message + "</xml>"));

    static string Text(string openid, string content) => (string)Send(openid, "<MsgType>text</MsgType><Content>" + content + "</Content>").Element("Content");

    static string Sql(string query, string openid)
    {
        // The openid is bound as the sqlite3 parameter @openid, which the queries reference. The
        // database path is relative to tests/bin, so the tests must run from there. Output columns
        // come back joined by | and rows joined by newlines.
        var sqlite = Process.Start(new ProcessStartInfo("sqlite3", "-cmd \".parameter set @openid '" + openid + "'\" ../../src/App_Data/DB.db \"" + query + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
        string output = sqlite.StandardOutput.ReadToEnd().Trim();
        sqlite.WaitForExit();
        return output;
    }

    [Fact]
    public void ServerUrlCheckEchoesOnlyWithRightSignature()
    {
        Assert.Equal("hello", Client().DownloadString(Query + Signature + "&echostr=hello"));
        // A wrong signature gets "failed:" followed by the signature it received, instead of the
        // echo.
        Assert.Equal("failed:bad", Client().DownloadString(Query + "bad&echostr=hello"));
    }

    [Fact]
    public void MessageWithWrongSignatureIsRefused()
    {
        // The refusal is plain text, not XML, so the raw reply string is compared.
        Assert.Equal("参数错误！", Client().UploadString(Query + "bad", "<xml><MsgType>text</MsgType><Content>新闻</Content></xml>"));
    }

    [Fact]
    public void SubscribeGetsWelcomeWithEveryCommand()
    {
        XElement reply = Send("subscriber", "<MsgType>event</MsgType><Event>subscribe</Event>");
        Assert.Equal("subscriber", (string)reply.Element("ToUserName"));
        Assert.Equal("gh_school", (string)reply.Element("FromUserName"));
        string content = (string)reply.Element("Content");
        Assert.Contains("\n#学号#公共数据平台密码\n回复【1】\t查看新闻\n", content);
        // Counts the menu lines, each starting with 回复【, so adding or dropping a command changes
        // the expected six.
        Assert.Equal(6, content.Split('\n').Count(line => line.StartsWith("回复【")));
    }

    [Fact]
    public void NewsWithTwoArticles()
    {
        XElement reply = Send("reader", "<MsgType>text</MsgType><Content>新闻</Content>");
        Assert.Equal("news", (string)reply.Element("MsgType"));
        Assert.Equal(new[] { "http://news.school.example/structure/xwzz/cdkx_con_155748_1.htm", "http://wechat-app.example/Activity/Index" },
            reply.Descendants("Url").Select(url => url.Value));
    }

    [Fact]
    public void TimetableMenu()
    {
        Assert.Equal("回复【51】\t查看我的课表\n回复【52】查看全校课表", Text("reader", "课表"));
    }

    [Fact]
    public void UnknownTextAndOtherMessageTypes()
    {
        Assert.Equal("指令错误，请重新输入！", Text("reader", "hello"));
        // The #number#password shape alone is not enough for the message to be taken as a binding.
        Assert.Equal("指令错误，请重新输入！", Text("reader", "#123#short"));
        // Message types other than text and subscribe fall to the default reply, which has its own
        // wording.
        Assert.Equal("您输入的指令有误！", (string)Send("reader", "<MsgType>image</MsgType><PicUrl>http://x/y.jpg</PicUrl>").Element("Content"));
    }

    [Fact]
    public void ActivityPage()
    {
        Assert.Contains("<html>", Client().DownloadString("http://127.0.0.1:8080/Activity/Index"));
    }

    [Fact]
    public void BindingSavesUserAndFetchesTimetableOnce()
    {
        Assert.Equal("绑定成功！", Text("binder", "#2014000001#pass01"));
        Assert.Equal("2014000001|pass01", Sql("select stuNo, password from User where openID = @openid", "binder"));
        // Binding also stores the student's timetable rows, compared here in id order.
        Assert.Equal("高等数学|王明\n大学英语|李红", Sql("select lessonName, teacher from Timetable where openID = @openid order by id", "binder"));
        // A second bind for the same openid is refused and, as the next check shows, adds no user
        // row.
        Assert.Equal("你已经绑定过了哦^_^", Text("binder", "#2014000002#pass02"));
        Assert.Equal("1", Sql("select count(*) from User where openID = @openid", "binder"));
    }

    [Fact]
    public void MyTimetableNeedsBoundAccount()
    {
        Assert.StartsWith("亲，你还未绑定账号哟！", Text("newcomer", "51"));
        Text("newcomer", "#2014000002#pass02");
        Assert.Equal("Success!", Text("newcomer", "51"));
    }

    [Fact]
    public void GetTimeTableStoresEveryLessonOfTheStudent()
    {
        Text("fetcher", "#2014000002#pass02");
        // Clearing the stored rows first means the rows checked below come only from this
        // GetTimeTable call.
        Sql("delete from Timetable where openID = @openid", "fetcher");
        Assert.Equal("0", Client().DownloadString("http://127.0.0.1:8080/Weixin/GetTimeTable?openid=fetcher"));
        Assert.Equal("星期二|5-6节|程序设计|赵强|实验楼301|1-8周\n星期四|1-2节|大学物理|孙丽|教二105|1-16周\n星期五|3-4节|思想政治|周平|教三201|9-16周",
            Sql("select day, time, lessonName, teacher, place, week from Timetable where openID = @openid order by id", "fetcher"));
    }

    [Fact]
    public void GpaOfLoggedInStudent()
    {
        GPAEntity gpa = new GPASpider().GetGPA("2014000001", "pass01");
        SemesterGPA first = gpa.GPAOverall[0];
        Assert.Equal(new[] { "2013-2014", "1", "2", "82.50", "9", "3.33" }, new[] { first.year, first.semester, first.courseNum, first.average, first.totalCredit, first.gpa });
        Assert.Equal(2, gpa.GPAOverall.Count);
        Assert.Equal(new[] { "3", "81.67", "10", "3.30" }, new[] { gpa.summary.courseNum, gpa.summary.average, gpa.summary.totalCredit, gpa.summary.gpa });
        GPARecord last = gpa.GPADetail.Last();
        Assert.Equal(new[] { "2013-2014 2", "体育", "选修", "1", "80", "3.0" }, new[] { last.semester, last.courseName, last.courseType, last.credit, last.score, last.gpa });
        Assert.Equal(3, gpa.GPADetail.Count);

        // A wrong password yields an entity with null lists rather than an exception.
        GPAEntity refused = new GPASpider().GetGPA("2014000001", "wrong");
        Assert.Null(refused.GPAOverall);
        Assert.Null(refused.GPADetail);
    }

    [Fact]
    public void ExamTableLeavesUnpublishedExamsEmpty()
    {
        var exams = new ExamTableSpider().GetExamTable("2014000001", "pass01").examList;
        Assert.Equal(new[] { "线性代数", "期末考试", "09:00-11:00", "教一101", "正常" }, new[] { exams[0].courseName, exams[0].examType, exams[0].examTime, exams[0].examPlace, exams[0].examStatus });
        // An exam without a published schedule keeps its course name, while its time, place and
        // status are empty strings.
        Assert.Equal(new[] { "大学英语", "", "", "" }, new[] { exams[1].courseName, exams[1].examTime, exams[1].examPlace, exams[1].examStatus });
        Assert.Equal(2, exams.Count);
    }
}
