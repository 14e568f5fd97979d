/*
 * Fetches a student's timetable page by student number with a cookieless GET and turns each table
 * row into a Lesson, wrapped in a TimetableEntity. Cells are read by position: day, time, lesson
 * name, teacher, place and weeks.
 */
using System.Collections.Generic;

namespace WeiLorrovan.WeixinExtensions.CustomSpider
{
    public class TimetableSpider
    {
        //课表查询页按学号公开，无需登录
        public static TimetableEntity GetTimetable(string stuNo)
        {
            string timetableURL = @"http://jwc.school.example/kb/student?xh=" + stuNo;
            string html = SpiderHelper.HtmlHelper.GetResponse(timetableURL, null);
            HtmlAgilityPack.HtmlDocument htmlDocument = new HtmlAgilityPack.HtmlDocument();
            htmlDocument.LoadHtml(html);
            // Only rows of the first body table that contain td cells are selected, so a header
            // row made only of th cells is skipped.
            HtmlAgilityPack.HtmlNodeCollection rows = htmlDocument.DocumentNode.SelectNodes(@"/html[1]/body[1]/table[1]/tr[td]");

            List<Lesson> list = new List<Lesson>();
            // HtmlAgilityPack's SelectNodes gives null when nothing matches, and that case yields
            // an empty lessonList rather than null.
            if (rows != null)
            {
                foreach (HtmlAgilityPack.HtmlNode row in rows)
                {
                    HtmlAgilityPack.HtmlNodeCollection cells = row.SelectNodes("./td");
                    list.Add(new Lesson() { day = cells[0].InnerText.Trim(), time = cells[1].InnerText.Trim(), lessonName = cells[2].InnerText.Trim(), teacher = cells[3].InnerText.Trim(), place = cells[4].InnerText.Trim(), week = cells[5].InnerText.Trim() });
                }
            }
            return new TimetableEntity() { lessonList = list };
        }
    }

    public class TimetableEntity
    {
        public List<Lesson> lessonList;
    }

    public class Lesson
    {
        public string day { set; get; }
        public string time { set; get; }
        public string lessonName { set; get; }
        public string teacher { set; get; }
        public string place { set; get; }
        public string week { set; get; }
    }
}
