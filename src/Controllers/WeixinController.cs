/*
 * Exposes the WeChat endpoint and a timetable import action. A GET to Index checks the signature
 * against the token and echoes echostr back when it matches. A POST repeats the check, hands the
 * request body to CustomMessageHandler and wraps its reply in a WeixinResult. GetTimeTable finds
 * the bound user by openid, scrapes that student's lessons and stores one Timetable row per
 * lesson.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Senparc.Weixin.MP;
using Senparc.Weixin.MP.MvcExtension;
using WeiLorrovan.WeixinExtensions.CustomSpider;
using WeiLorrovan.Models;

namespace WeiLorrovan.Controllers
{
    public class WeixinController : Controller
    {
        // GET: Weixin
        private readonly string Token = "YOUR_TOKEN"; //与微信公众账号后台的Token设置保持一致，区分大小写。
        [ActionName("Index")]
        [HttpGet]
        public ActionResult Get(string signature, string timestamp, string nonce, string echostr)
        {
            if (CheckSignature.Check(signature, timestamp, nonce, Token))
            {
                return Content(echostr); //返回随机字符串则表示验证通过
            }
            else
            {
                return Content("failed:" + signature);
            }
        }

        [HttpPost]
        [ActionName("Index")]
        public ActionResult Post(string signature, string timestamp, string nonce, string echostr)
        {
            if (!CheckSignature.Check(signature, timestamp, nonce, Token))
            {
                return Content("参数错误！");
            }

            // The handler reads the posted message from the input stream, and Execute must run
            // before WeixinResult writes the reply.
            var messageHandler = new WeixinExtensions.CustomMessageHandler(Request.InputStream);
            messageHandler.Execute();
            return new WeixinResult(messageHandler);
        }

        public ActionResult GetTimeTable(string openid)
        {
            DBEntities db = new DBEntities();
            // Single throws when no user, or more than one user, has this openid, so this action
            // only works after binding.
            User currentUser = db.User.Single(p => p.openID == openid);

            List<Lesson> timetableList = TimetableSpider.GetTimetable(currentUser.stuNo).lessonList;

            foreach (Lesson lesson in timetableList)
            {
                db.Timetable.Add(new Timetable() { openID=openid,day=lesson.day,time=lesson.time,lessonName=lesson.lessonName,teacher=lesson.teacher,place=lesson.place,week=lesson.week });

            }
            // All lessons are written in one SaveChanges call, so nothing is stored if scraping
            // throws first.
            db.SaveChanges();
            db.Dispose();
            return Content("0");
        }

    }
}
