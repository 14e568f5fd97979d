/*
 * Scrapes a student's exam arrangements. It logs in to the public data system with the given
 * credentials and switches the session to the eams system. It then downloads one fixed exam table
 * page and parses the rows of its first table with HtmlAgilityPack into ExamArrangement items,
 * which are collected in an ExamTable.
 */
using System;
using System.Collections.Generic;
using WeiLorrovan.WeixinExtensions.SpiderHelper;

namespace WeiLorrovan.WeixinExtensions.CustomSpider
{
    class ExamTableSpider
    {

        public ExamTable GetExamTable(string username, string password)
        {
            SystemHelper systemHelper = new SystemHelper();
            var publicDataSystemCookieContainer = systemHelper.GetPublicDataSystemCookie(username, password);
            var eamsSystemCookieContainer = systemHelper.GetSwitchSystemCookie("eams", publicDataSystemCookieContainer);
            string examTableUrl = @"http://eams.school.example/eams/stdExamTable!examTable.action?semester.id=1152&examType.id=1";
            string html = SpiderHelper.HtmlHelper.GetResponse(examTableUrl, eamsSystemCookieContainer);
            //必须清除掉文档的换行和空格
            html = html.Replace("\r", "").Replace("\n", "").Replace("\t", "");
            HtmlAgilityPack.HtmlDocument htmlDocument = new HtmlAgilityPack.HtmlDocument();
            htmlDocument.LoadHtml(html);
            HtmlAgilityPack.HtmlNode htmlNode = htmlDocument.DocumentNode;

            // The absolute path expects rows directly under the first table with no tbody, and
            // SelectNodes returns null when nothing matches.
            HtmlAgilityPack.HtmlNodeCollection tables = htmlNode.SelectNodes(@"/html[1]/body[1]/table[1]/tr");
            

            ExamTable examTable = new ExamTable();
            List<ExamArrangement> list = new List<ExamArrangement>();
            if (tables != null)
            {
                // Starting at 1 and stopping before Count - 1 skips the first and the last row;
                // for example 5 rows yield rows 1 to 3.
                for (int i = 1; i < tables.Count - 1; i++)
                {

                    string courseName = tables[i].SelectSingleNode("./td[3]").InnerText.Trim();
                    string examType = tables[i].SelectSingleNode("./td[4]").InnerText.Trim();
                    string examTime=String.Empty;
                    string examPlace=String.Empty;
                    string examStatus=String.Empty;
                    // When column 5 holds the not-yet-published marker, time, place and status
                    // stay empty strings and columns 6 to 8 are not read.
                    if(tables[i].SelectSingleNode("./td[5]").InnerText.Trim()!=@"[考试情况尚未发布]"){
                        examTime = tables[i].SelectSingleNode("./td[6]").InnerText.Trim();
                        examPlace = tables[i].SelectSingleNode("./td[7]").InnerText.Trim();
                        examStatus = tables[i].SelectSingleNode("./td[8]").InnerText.Trim();
                    }
                    list.Add(new ExamArrangement() { courseName=courseName, examType=examType ,examTime=examTime,examPlace=examPlace,examStatus=examStatus});
                }
                examTable.examList = list;
            }
            // When no rows match, examList stays null rather than an empty list.
            return examTable;

        }
    }

    public class ExamTable
    {
        public List<ExamArrangement> examList;
    }

    public class ExamArrangement
    {
        public string courseName { set; get; }
        public string examType { set; get; }
        public string examTime { set; get; }
        public string examPlace { set; get; }
        public string examStatus { set; get; }
    }
}
