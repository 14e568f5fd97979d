// Stand-in for the WeChat SDK (not served by the registry here): only the members this app calls,
// written from the public WeChat message protocol (passive-reply XML, SHA-1 signature).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Mvc;
using System.Xml.Linq;
using Senparc.Weixin.MP.Context;
using Senparc.Weixin.MP.Entities;
using Senparc.Weixin.MP.Helpers;
using Senparc.Weixin.MP.MessageHandlers;

namespace Senparc.Weixin.MP
{
    public static class CheckSignature
    {
        public static bool Check(string signature, string timestamp, string nonce, string token)
        {
            return signature == GetSignature(timestamp, nonce, token);
        }

        public static string GetSignature(string timestamp, string nonce, string token)
        {
            string[] parts = { token, timestamp, nonce };
            Array.Sort(parts, StringComparer.Ordinal);
            using (SHA1 sha1 = SHA1.Create())
            {
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(string.Concat(parts))).Select(b => b.ToString("x2")));
            }
        }
    }
}

namespace Senparc.Weixin.MP.Context
{
    /// <summary>
    /// This stub leaves the class empty, unlike the SDK's message context, which keeps each user's
    /// recent request and response messages.
    /// </summary>
    public class MessageContext { }
}

namespace Senparc.Weixin.MP.Entities
{
    public interface IRequestMessageBase
    {
        string ToUserName { get; }
        string FromUserName { get; }
    }

    public class RequestMessageBase : IRequestMessageBase
    {
        public string ToUserName { get; set; }
        public string FromUserName { get; set; }
    }

    public class RequestMessageText : RequestMessageBase
    {
        public string Content { get; set; }
    }

    public class RequestMessageEvent_Subscribe : RequestMessageBase { }

    public interface IResponseMessageBase
    {
        XElement ToXml();
    }

    public abstract class ResponseMessageBase : IResponseMessageBase
    {
        public string ToUserName { get; set; }
        public string FromUserName { get; set; }
        protected abstract string MsgType { get; }
        protected abstract object Body();

        public XElement ToXml()
        {
            return new XElement("xml", new XElement("ToUserName", ToUserName), new XElement("FromUserName", FromUserName),
                new XElement("CreateTime", DateTimeOffset.UtcNow.ToUnixTimeSeconds()), new XElement("MsgType", MsgType), Body());
        }
    }

    public class ResponseMessageText : ResponseMessageBase
    {
        public string Content { get; set; }
        protected override string MsgType => "text";
        protected override object Body() => new XElement("Content", Content);
    }

    public class ResponseMessageNews : ResponseMessageBase
    {
        public List<Article> Articles { get; } = new List<Article>();
        protected override string MsgType => "news";

        protected override object Body()
        {
            return new[] { new XElement("ArticleCount", Articles.Count), new XElement("Articles", Articles.Select(a => new XElement("item",
                new XElement("Title", a.Title), new XElement("Description", a.Description), new XElement("PicUrl", a.PicUrl), new XElement("Url", a.Url)))) };
        }
    }

    public class Article
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string PicUrl { get; set; }
        public string Url { get; set; }
    }
}

namespace Senparc.Weixin.MP.Helpers
{
    public static class EntityHelper
    {
        public static T CreateResponseMessage<T>(IRequestMessageBase requestMessage) where T : ResponseMessageBase, new()
        {
            return new T { ToUserName = requestMessage.FromUserName, FromUserName = requestMessage.ToUserName };
        }
    }
}

namespace Senparc.Weixin.MP.MessageHandlers
{
    public abstract class MessageHandler<TC>
    {
        public IRequestMessageBase RequestMessage { get; }
        public IResponseMessageBase ResponseMessage { get; private set; }

        protected MessageHandler(Stream inputStream)
        {
            XElement xml = XElement.Load(inputStream);
            string msgType = (string)xml.Element("MsgType");
            // Only text and subscribe messages get their own classes here; every other type, such
            // as image, becomes a bare RequestMessageBase and goes to DefaultResponseMessage,
            // whereas the SDK parses each message type into its own class.
            RequestMessageBase request = msgType == "text" ? new RequestMessageText { Content = (string)xml.Element("Content") }
                : msgType == "event" && (string)xml.Element("Event") == "subscribe" ? new RequestMessageEvent_Subscribe() : new RequestMessageBase();
            request.ToUserName = (string)xml.Element("ToUserName");
            request.FromUserName = (string)xml.Element("FromUserName");
            RequestMessage = request;
        }

        public void Execute()
        {
            ResponseMessage = RequestMessage is RequestMessageText text ? OnTextRequest(text)
                : RequestMessage is RequestMessageEvent_Subscribe subscribe ? OnEvent_SubscribeRequest(subscribe) : DefaultResponseMessage(RequestMessage);
        }

        public T CreateResponseMessage<T>() where T : ResponseMessageBase, new()
        {
            return EntityHelper.CreateResponseMessage<T>(RequestMessage);
        }

        public virtual IResponseMessageBase OnTextRequest(RequestMessageText requestMessage) => DefaultResponseMessage(requestMessage);
        public virtual IResponseMessageBase OnEvent_SubscribeRequest(RequestMessageEvent_Subscribe requestMessage) => DefaultResponseMessage(requestMessage);
        public abstract IResponseMessageBase DefaultResponseMessage(IRequestMessageBase requestMessage);
    }
}

namespace Senparc.Weixin.MP.MvcExtension
{
    public class WeixinResult : ContentResult
    {
        public WeixinResult(MessageHandler<MessageContext> messageHandler)
        {
            Content = messageHandler.ResponseMessage.ToXml().ToString();
            ContentType = "text/xml";
        }
    }
}
