/*
 * Reads named values from a dictionary of request data. Inside a request the dictionary is rebuilt
 * from HttpContext.Current on every call. Elsewhere it is the one stored for the current thread by
 * SetHttpContextDataToCurrentThread, which must run first on that thread, or every lookup returns
 * the default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace SelraNia.Server.Utilities
{
    /// <summary>
    /// The context parameters of the current request (ABSID, ABWebIdentity, ClientVersion,
    /// MappedPathDownload); off a request thread, those set for the thread.
    /// </summary>
    public static class HttpContextUtils
    {
        /// <summary>
        /// ThreadStatic, so each thread sees its own dictionary, which stays null until that thread
        /// sets it.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, object> threadParams;

        public static void SetHttpContextDataToCurrentThread(Dictionary<string, object> data)
        {
            threadParams = data;
        }

        public static string GetParameterFromContextParams(string name, string defaultValue)
        {
            return GetParameterFromContextParams<string>(name, defaultValue);
        }

        public static T GetParameterFromContextParams<T>(string name, T defaultValue)
        {
            Dictionary<string, object> parameters = HttpContext.Current != null ? GetContextParams(HttpContext.Current) : threadParams;
            object value;
            // A missing name, a null value or a value of another type all give defaultValue; a
            // null value fails the is T test.
            if (parameters != null && parameters.TryGetValue(name, out value) && value is T)
            {
                return (T)value;
            }
            return defaultValue;
        }

        public static Dictionary<string, object> GetContextParams(HttpContext context)
        {
            HttpRequest request = context.Request;
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The header wins over the query string when both are present.
            parameters["ABSID"] = request.Headers["ABSID"] ?? request.QueryString["ABSID"];
            parameters["ClientVersion"] = request.Headers["ClientVersion"];
            parameters["ABWebIdentity"] = context.User == null ? null : context.User.Identity as ABWebIdentity;
            // Not taken from the request: always Download/Client/Downloads.xml under the
            // application's base directory.
            parameters["MappedPathDownload"] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", "Client", "Downloads.xml");
            return parameters;
        }
    }
}
