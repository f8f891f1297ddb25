// Stand-in for CefSharp's cookie manager: it keeps the cookies it is given, per address, and
// hands them to no browser engine.
using System.Collections.Generic;

namespace CefSharp
{
    public static class Cef
    {
        private static readonly CookieManager GlobalCookieManager = new CookieManager();

        public static CookieManager GetGlobalCookieManager() => GlobalCookieManager;
    }

    public class CookieManager
    {
        private readonly List<KeyValuePair<string, Cookie>> cookies = new List<KeyValuePair<string, Cookie>>();

        public bool SetCookie(string url, Cookie cookie)
        {
            lock (cookies)
            {
                cookies.Add(new KeyValuePair<string, Cookie>(url, cookie));
            }

            return true;
        }
    }

    public class Cookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }
    }
}
