using System;
using System.Collections.Generic;

namespace WeiLorrovan.WeixinExtensions.CustomSpider
{
    class GPASpider
    {
        public GPAEntity GetGPA(string username, string password)
        {
            SpiderHelper.SystemHelper systemHelper = new SpiderHelper.SystemHelper();
            var publicDataSystemCookieContainer = systemHelper.GetPublicDataSystemCookie(username, password);
            var eamsSystemCookieContainer = systemHelper.GetSwitchSystemCookie("eams", publicDataSystemCookieContainer);
            //获取数据，放于html变量中

            string gpaURL = @"http://eams.school.example/eams/teach/grade/course/person!historyCourseGrade.action?projectType=MAJOR";
            string html = WeiLorrovan.WeixinExtensions.SpiderHelper.HtmlHelper.GetResponse(gpaURL, eamsSystemCookieContainer);
            html = html.Replace("\r", "").Replace("\n", "").Replace("\t", "");
            HtmlAgilityPack.HtmlDocument htmlDocument = new HtmlAgilityPack.HtmlDocument();
            htmlDocument.LoadHtml(html);
            HtmlAgilityPack.HtmlNode htmlNode = htmlDocument.DocumentNode;


            HtmlAgilityPack.HtmlNodeCollection tables1 = htmlNode.SelectNodes(@"/html[1]/body[1]/table[1]/tbody[1]/tr");
            HtmlAgilityPack.HtmlNodeCollection tables2 = htmlNode.SelectNodes(@"/html[1]/body[1]/div[3]/table[1]/tbody[1]/tr");

            GPAEntity result = new GPAEntity();




            List<SemesterGPA> list1 = new List<SemesterGPA>();
            List<GPARecord> list2 = new List<GPARecord>();


            if (tables1 != null)
            {
                for (int i = 0; i < tables1.Count - 2; i++)
                {
                    string year = tables1[i].SelectSingleNode("./td[1]").InnerText.Trim();
                    string semester = tables1[i].SelectSingleNode("./td[2]").InnerText.Trim();
                    string courseNum = tables1[i].SelectSingleNode("./td[3]").InnerText.Trim();
                    string average = tables1[i].SelectSingleNode("./td[4]").InnerText.Trim();
                    string totalCredit = tables1[i].SelectSingleNode("./td[5]").InnerText.Trim();
                    string gpa = tables1[i].SelectSingleNode("./td[6]").InnerText.Trim();
                    list1.Add(new SemesterGPA() { year = year, semester = semester, courseNum = courseNum, average = average, totalCredit = totalCredit, gpa = gpa });
                }
                result.GPAOverall = list1;
                result.summary = new GPASummary() { 
                    courseNum=tables1[tables1.Count - 2].SelectSingleNode("./th[2]").InnerText.Trim(),
                    average=tables1[tables1.Count - 2].SelectSingleNode("./th[3]").InnerText.Trim(),
                    totalCredit=tables1[tables1.Count - 2].SelectSingleNode("./th[4]").InnerText.Trim(),
                    gpa=tables1[tables1.Count -2].SelectSingleNode("./th[5]").InnerText.Trim()
                };
            }
            if (tables2 != null)
            {
                for (int i = 0; i < tables2.Count ; i++)
                {
                    string semester = tables2[i].SelectSingleNode("./td[1]").InnerText.Trim();
                    string courseName = tables2[i].SelectSingleNode("./td[4]").InnerText.Trim();
                    string courseType = tables2[i].SelectSingleNode("./td[5]").InnerText.Trim();
                    string credit = tables2[i].SelectSingleNode("./td[6]").InnerText.Trim();
                    string score = tables2[i].SelectSingleNode("./td[8]").InnerText.Trim();
                    string gpa = tables2[i].SelectSingleNode("./td[9]").InnerText.Trim();
                    list2.Add(new GPARecord() {semester=semester,courseName=courseName,courseType=courseType,credit=credit,score=score,gpa=gpa});
                }
                result.GPADetail = list2;
            }
            return result;
        }



    }

    public class GPAEntity
    {
        public List<SemesterGPA> GPAOverall;
        public GPASummary summary;
        public List<GPARecord> GPADetail;
    }

    public class GPASummary
    {
        public string courseNum { set; get; }
        public string average { set; get; }
        public string totalCredit { set; get; }
        public string gpa { set; get; }
    }

    public class SemesterGPA
    {
        public string year { set; get; }
        public string semester { set; get; }
        public string courseNum { set; get; }
        public string average { set; get; }
        public string totalCredit { set; get; }
        public string gpa { set; get; }
    }

    public class GPARecord
    {
        public string semester { set; get; }
        public string courseName { set; get; }
        public string courseType { set; get; }
        public string credit { set; get; }
        public string score { set; get; }
        public string gpa { set; get; }
    }
}
