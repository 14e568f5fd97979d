/*
 * Serves the activity page by rendering the default view for Index.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace WeiLorrovan.Controllers
{
    public class ActivityController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
