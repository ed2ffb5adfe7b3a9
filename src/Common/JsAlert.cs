/*
 * Writes a browser alert script carrying the message into the current HTTP response.
 */
using System.Web;

namespace BELVIDEX.RENVETRO.Common
{
    public static class JsAlert
    {
        public static void Alert(string message)
        {
            HttpContext.Current.Response.Write("<script language='javascript'>alert('" + message + "');</script>");
        }
    }
}
