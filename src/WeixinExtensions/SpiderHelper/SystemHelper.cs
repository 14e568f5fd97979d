/*
 * Builds a cookie session: the login posts escaped credentials into a fresh container, and the
 * switch call reuses that container, so later requests carry every cookie gathered by both steps.
 */
using System;
using System.Net;

namespace WeiLorrovan.WeixinExtensions.SpiderHelper
{
    public class SystemHelper
    {
        //登录公共数据平台，密码错误时得不到会话Cookie
        public CookieContainer GetPublicDataSystemCookie(string username, string password)
        {
            CookieContainer cookieContainer = new CookieContainer();
            string postData = "username=" + Uri.EscapeDataString(username) + "&password=" + Uri.EscapeDataString(password);
            // The response body is thrown away; only the cookies set on the container matter.
            HtmlHelper.GetResponse(@"http://ids.school.example/login", cookieContainer, postData);
            return cookieContainer;
        }

        //从公共数据平台切换到指定系统（如eams），跳转后的Cookie存入同一容器
        public CookieContainer GetSwitchSystemCookie(string systemName, CookieContainer cookieContainer)
        {
            HtmlHelper.GetResponse(@"http://ids.school.example/switch?system=" + systemName, cookieContainer);
            return cookieContainer;
        }
    }
}
