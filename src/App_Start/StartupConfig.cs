/*
 * Holds the app's three startup registrations: Web API routes under api/, one global
 * error-handling filter, and MVC routes that skip .axd handler requests and default the action to
 * Index.
 */
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace WeiLorrovan
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional });
        }
    }

    public static class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }

    public static class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            // There is no controller default, so a bare root path matches no route.
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { action = "Index", id = UrlParameter.Optional });
        }
    }
}
