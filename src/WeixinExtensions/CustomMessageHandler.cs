/*
 * Answers the WeChat messages passed here by WeixinController. Subscribing users get a welcome
 * text plus a menu built from CustomCommand.CommandList. Text messages are classified by
 * CustomCommand.getCommandType and sent on to account binding, a fixed news reply, a timetable
 * submenu or a check of whether the sender is bound. Binding stores the student number and
 * password against the sender's openID. It then calls the site's GetTimeTable action over HTTP, so
 * the lessons are scraped and saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Net;
using Senparc.Weixin;
using Senparc.Weixin.MP.Context;
using Senparc.Weixin.MP.Entities;
using Senparc.Weixin.MP.MessageHandlers;
using Senparc.Weixin.MP.Helpers;
using WeiLorrovan.WeixinExtensions.CustomSpider;
using WeiLorrovan.Models;

namespace WeiLorrovan.WeixinExtensions
{
    public class CustomMessageHandler : MessageHandler<MessageContext>
    {

        public CustomMessageHandler(Stream inputStream)
            : base(inputStream)
        {
        }


        /// <summary>
        /// 默认回复
        /// </summary>
        /// <param name="requestMessage"></param>
        /// <returns></returns>
        public override IResponseMessageBase DefaultResponseMessage(IRequestMessageBase requestMessage)
        {

            // Returned for request types this class does not override; text requests never reach
            // it because OnTextRequest has its own fallback reply.
            var responseMessage = CreateResponseMessage<ResponseMessageText>();
            responseMessage.Content = "您输入的指令有误！";
            return responseMessage;
        }

        /// <summary>
        /// 处理用户添加关注事件
        /// </summary>
        /// <param name="requestMessage"></param>
        /// <returns></returns>
        public override IResponseMessageBase OnEvent_SubscribeRequest(RequestMessageEvent_Subscribe requestMessage)
        {
            var responseMessage = CreateResponseMessage<ResponseMessageText>();

            string commandMenu = String.Empty;
            // Each entry adds one menu line; for example shortcut 1 and name 新闻 give 回复【1】\t查看新闻.
            foreach (CustomCommand.Command com in CustomCommand.CommandList)
            {
                commandMenu += String.Format("回复【{0}】\t查看{1}\n", com.commandShortcut, com.commandName);
            }

            string welcome = "欢迎关注示例微助手！请按如下格式绑定你的账号以获得更多实用的功能:" + "\n#学号#公共数据平台密码\n";
            responseMessage.Content = welcome + commandMenu;
            return responseMessage;
        }

        public override IResponseMessageBase OnTextRequest(RequestMessageText requestMessage)
        {
            string input = requestMessage.Content;
            string commandType = CustomCommand.getCommandType(input);
            if (commandType == "BindingAccount")
            {
                return BindingAccount(requestMessage);
            }
            else if (commandType == "News")
            {
                return NewsResponse(requestMessage);
            }
            else if (commandType == "Timetable")
            {
                var responsemessage=CreateResponseMessage<ResponseMessageText>();
                responsemessage.Content = "回复【51】\t查看我的课表\n回复【52】查看全校课表";
                return responsemessage;
            }
            else if (input == "51")
            {
                var responsemessage = EntityHelper.CreateResponseMessage<ResponseMessageText>(RequestMessage);
                DBEntities db = new DBEntities();
                string currentOpenID = requestMessage.FromUserName;
                // Any non-zero count counts as bound, and the context is closed right after this
                // single query.
                int flag = db.User.Count(p => p.openID == currentOpenID);
                db.Dispose();
                if (flag == 0)
                {
                    responsemessage.Content = "亲，你还未绑定账号哟！\n请按如下格式绑定你的账号:" + "\n#学号#公共数据平台密码\n";
                }
                else
                {
                    responsemessage.Content = "Success!";
                }

                return responsemessage;
            }
            else
            {
                var responseMessage = CreateResponseMessage<ResponseMessageText>();
                responseMessage.Content = "指令错误，请重新输入！";
                return responseMessage;
            }

        }

        public ResponseMessageText BindingAccount(RequestMessageText requestMessage)
        {
            string command = requestMessage.Content;
            // When reached through OnTextRequest, the pattern guarantees # at index 0, ten digits
            // at 1 to 10 and # at 11, so these offsets are valid; for example "#1234567890#pw"
            // gives studentNo 1234567890 and password pw.
            string studentNo = command.Substring(1, 10);
            string password = command.Substring(12);

            string currentOpenID = requestMessage.FromUserName;

            ResponseMessageText responseMessage = EntityHelper.CreateResponseMessage<ResponseMessageText>(RequestMessage);


            DBEntities db = new DBEntities();
            // A sender who is already bound keeps the stored account, and a second binding message
            // only gets a reply.
            if (db.User.Count(p => p.openID == currentOpenID) == 0)
            {
                User newUser = new User() { openID = currentOpenID, password = password, stuNo = studentNo };
                db.User.Add(newUser);
                // The user row is saved before the request below because GetTimeTable looks the
                // user up by openid, and its Single call fails without the row.
                db.SaveChanges();
                HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create("http://wechat-app.example/weixin/GetTimeTable?openid=" + currentOpenID);
                // GetResponse blocks until GetTimeTable finishes, so the reply waits for the
                // scrape; an error response throws out of this method after the user is already
                // saved.
                myHttpWebRequest.GetResponse().Close();
                responseMessage.Content = "绑定成功！";
            }
            else
            {
                responseMessage.Content = "你已经绑定过了哦^_^";
            }
            db.Dispose();

            return responseMessage;
        }

        public ResponseMessageNews NewsResponse(RequestMessageText requestMessage)
        {
            // Builds the same two fixed articles for every request.
            var responseMessage = EntityHelper.CreateResponseMessage<ResponseMessageNews>(RequestMessage);

            responseMessage.Articles.Add(new Article()
            {
                Title = "我校举行2013-2014学年第二学期期末总结大会",
                Description = "7月3日下午，示例大学2013-2014学年第二学期期末总结大会在行政楼一楼报告厅召开。副校长李华主持会议，校党政领导，党委委员、纪委委员，各院（系、所）正副院长（系主任、所长），各基层党委（总支）、直属支部正副书记，机关各部、处、室正副负责人，教辅及直属单位正副负责人，校工、青、妇正副负责人，各民主党派主要负责人，各校级研究中心主要负责人，校教学督导组、关工委负责人和校党风廉政监督员出席会议会议。",
                PicUrl = "http://news.school.example/upload/htmleditor/Image/140707032130.JPG",
                Url = "http://news.school.example/structure/xwzz/cdkx_con_155748_1.htm"
            });

            responseMessage.Articles.Add(new Article()
            {
                Title = "【军训】校领导慰问2013级军训学生和承训官兵",
                Description = "第二条带连接的内容",
                PicUrl = "http://news.school.example/upload/htmleditor/Image/140706010602.jpg",
                Url = "http://wechat-app.example/Activity/Index"
            });

            return responseMessage;
        }

    }
}
