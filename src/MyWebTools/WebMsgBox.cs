/*
 * Shows a message as a browser alert on the current page.
 */
using System.Web;
using System.Web.UI;

namespace MyWebTools
{
    /// <summary>
    /// 網頁訊息框
    /// </summary>
    public static class WebMsgBox
    {
        /// <summary>
        /// 在目前的頁面以 alert 顯示訊息
        /// </summary>
        /// <param name="strMsg">訊息</param>
        public static void Show(string strMsg)
        {
            Page page = (Page)HttpContext.Current.Handler;
            // The message doubles as the script key, so the same text shown twice in one request
            // gives one alert.
            page.ClientScript.RegisterStartupScript(typeof(WebMsgBox), strMsg, "alert(" + HttpUtility.JavaScriptStringEncode(strMsg, true) + ");", true);
        }
    }
}
