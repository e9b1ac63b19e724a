/*
 * Fills in camera HTTP requests. AuthenticateRequest sets keep-alive, user agent and Accept, and
 * adds encoding, language and charset headers. It also attaches a new cookie container holding one
 * cookie whose domain is DomainName. HasAllowedValue checks a brand and model pair against the
 * static Brands table.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Cameras.FrameGrabber.Properties;
using Authenticators;

namespace HttpRequestConfiguration
{
    internal sealed class HttpRequestConfigurator : IWebRequestAuthenticator
    {
        private static readonly Dictionary<string, List<string>> Brands;
        #region IWebRequestAuthenticator Members

        public string UserName { get; set; }
        public string Password { get; set; }
        public string DomainName { get; set; }

        public HttpWebRequest AuthenticateRequest(HttpWebRequest webRequest)
        {
            prepareWebRequest(webRequest);
            setHeaders(webRequest);

            webRequest.CookieContainer = createCookieContainer();
            return webRequest;
        }

        #endregion

        public static bool HasAllowedValue(string brand, string model)
        {
            // Exact, case-sensitive match on both names; a null brand makes ContainsKey throw.
            return  Brands.ContainsKey(brand) && Brands[brand].Contains(model);
        }

        private CookieContainer createCookieContainer()
        {
            // Capacity 1 suits the single cookie; a new container per request keeps cookies from
            // carrying over between requests.
            var cookieContainer = new CookieContainer(1);
            cookieContainer.Add(new Cookie(Resources.Cookie_Name,
                                           Resources.Cookie_PathValue,
                                           Resources.Cookie_Path,
                                           DomainName));
            return cookieContainer;
        }

        private static void setHeaders(WebRequest webRequest)
        {
            webRequest.Headers.Add(HttpRequestHeader.AcceptEncoding, Resources.Header_Encoding);
            webRequest.Headers.Add(HttpRequestHeader.AcceptLanguage, Resources.Header_Language);
            webRequest.Headers.Add(HttpRequestHeader.AcceptCharset, Resources.Header_Charset);
        }

        private static void prepareWebRequest(HttpWebRequest webRequest)
        {
            // Credentials go out only after the server sends an authentication challenge.
            webRequest.PreAuthenticate = false;
            webRequest.KeepAlive = true;
            webRequest.UserAgent = Resources.UserAgent;
            webRequest.Accept = Resources.Header_Accept;
        }

        static HttpRequestConfigurator()
        {
            // Built once; holds one brand mapped to one model of the same name.
            Brands = new Dictionary<string, List<string>>
            {
                {"Vividix", new List<string>{"Vividix"}},
            };
        }
    }
}
