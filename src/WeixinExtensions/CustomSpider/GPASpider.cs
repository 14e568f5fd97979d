/*
 * Scrapes a student's grade history after the same public data login and eams switch that the exam
 * spider uses. Line breaks and tabs are stripped from the page, and then two tables are read. The
 * first gives per-semester totals plus a summary row. The table inside the third div gives one row
 * per course. Every value is kept as a trimmed string, and each part of GPAEntity stays null when
 * its table is missing.
 */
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


            // Both paths expect an explicit tbody in the markup, and either collection is null
            // when its path matches nothing.
            HtmlAgilityPack.HtmlNodeCollection semesterRows = htmlNode.SelectNodes(@"/html[1]/body[1]/table[1]/tbody[1]/tr");
            HtmlAgilityPack.HtmlNodeCollection courseRows = htmlNode.SelectNodes(@"/html[1]/body[1]/div[3]/table[1]/tbody[1]/tr");

            GPAEntity result = new GPAEntity();




            List<SemesterGPA> semesterGPAList = new List<SemesterGPA>();
            List<GPARecord> gpaRecordList = new List<GPARecord>();


            if (semesterRows != null)
            {
                // The loop leaves out the last two rows: the second-to-last is read as the summary
                // below, and the last is never read; for example 6 rows give semesters from rows 0
                // to 3 and the summary from row 4.
                for (int i = 0; i < semesterRows.Count - 2; i++)
                {
                    string year = semesterRows[i].SelectSingleNode("./td[1]").InnerText.Trim();
                    string semester = semesterRows[i].SelectSingleNode("./td[2]").InnerText.Trim();
                    string courseNum = semesterRows[i].SelectSingleNode("./td[3]").InnerText.Trim();
                    string average = semesterRows[i].SelectSingleNode("./td[4]").InnerText.Trim();
                    string totalCredit = semesterRows[i].SelectSingleNode("./td[5]").InnerText.Trim();
                    string gpa = semesterRows[i].SelectSingleNode("./td[6]").InnerText.Trim();
                    semesterGPAList.Add(new SemesterGPA() { year = year, semester = semester, courseNum = courseNum, average = average, totalCredit = totalCredit, gpa = gpa });
                }
                result.GPAOverall = semesterGPAList;
                // The summary reads th cells 2 to 5 of the second-to-last row as course count,
                // average, total credit and GPA.
                result.summary = new GPASummary() { 
                    courseNum=semesterRows[semesterRows.Count - 2].SelectSingleNode("./th[2]").InnerText.Trim(),
                    average=semesterRows[semesterRows.Count - 2].SelectSingleNode("./th[3]").InnerText.Trim(),
                    totalCredit=semesterRows[semesterRows.Count - 2].SelectSingleNode("./th[4]").InnerText.Trim(),
                    gpa=semesterRows[semesterRows.Count -2].SelectSingleNode("./th[5]").InnerText.Trim()
                };
            }
            if (courseRows != null)
            {
                // Every course row is read, and columns 2, 3 and 7 are skipped; SelectSingleNode
                // returns null for a missing cell, so a row with fewer than nine cells throws on
                // InnerText.
                for (int i = 0; i < courseRows.Count ; i++)
                {
                    string semester = courseRows[i].SelectSingleNode("./td[1]").InnerText.Trim();
                    string courseName = courseRows[i].SelectSingleNode("./td[4]").InnerText.Trim();
                    string courseType = courseRows[i].SelectSingleNode("./td[5]").InnerText.Trim();
                    string credit = courseRows[i].SelectSingleNode("./td[6]").InnerText.Trim();
                    string score = courseRows[i].SelectSingleNode("./td[8]").InnerText.Trim();
                    string gpa = courseRows[i].SelectSingleNode("./td[9]").InnerText.Trim();
                    gpaRecordList.Add(new GPARecord() {semester=semester,courseName=courseName,courseType=courseType,credit=credit,score=score,gpa=gpa});
                }
                result.GPADetail = gpaRecordList;
            }
            return result;
        }



    }

    /// <summary>
    /// Each field stays null when its matching table was not found.
    /// </summary>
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

    /// <summary>
    /// One row per semester as shown on the page; no value is parsed as a number.
    /// </summary>
    public class SemesterGPA
    {
        public string year { set; get; }
        public string semester { set; get; }
        public string courseNum { set; get; }
        public string average { set; get; }
        public string totalCredit { set; get; }
        public string gpa { set; get; }
    }

    /// <summary>
    /// One course grade; credit, score and gpa are kept as page text, so callers must parse them.
    /// </summary>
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
