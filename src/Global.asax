<%@ Application Inherits="WeiLorrovan.MvcApplication" Language="C#" %>
