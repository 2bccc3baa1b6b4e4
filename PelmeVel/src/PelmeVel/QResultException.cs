/*
 * Exception built from an HTTP response that keeps the first Set-Cookie header mentioning
 * "qresult". It exposes that header through QResult and ToString.
 */
using System;
using System.Net;
using System.Linq;

namespace PelmeVel
{
    public class QResultException : System.Exception
    {
        private String m_qresult;

        public QResultException(HttpWebResponse httpResponse)
        {
            String[] setCookies = httpResponse.Headers.GetValues("Set-Cookie");
            // With no Set-Cookie headers, QResult stays null.
            if (setCookies == null)
                return;
            foreach (string setCookie in setCookies)
            {
                if (setCookie.Contains("qresult"))
                {
                    // The whole cookie string is kept, attributes included, and later matches are
                    // ignored.
                    m_qresult=setCookie;
                    return;
                }
            }
        }

        public String QResult
        {
            get
            {
                return m_qresult;
            }
        }

        public override string ToString()
        {
            return String.Format("QResultException = {0}", QResult);
        }
    }
}
