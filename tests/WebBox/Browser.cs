/*
 * Builds raw HTTP/1.1 requests by hand and passes them to Plant.Http. It keeps the sid from each
 * Set-Cookie so that later requests carry the same session.
 */
using System.Text.RegularExpressions;

namespace Tests.WebBox
{
    /// <summary>
    /// HTTP requests from inside the WebBox's namespace with the sid cookie the server set last.
    /// </summary>
    sealed class Browser
    {
        readonly Plant plant;
        public string Sid = "";

        public Browser(Plant plant)
        {
            this.plant = plant;
        }

        public string Get(string path)
        {
            return Send("GET " + path + " HTTP/1.1\r\nHost: 127.0.0.1:8080\r\nCookie: sid=" + Sid + "\r\nConnection: close\r\n\r\n");
        }

        public string Post(string path, string form)
        {
            return Send("POST " + path + " HTTP/1.1\r\nHost: 127.0.0.1:8080\r\nCookie: sid=" + Sid
                + "\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: " + form.Length + "\r\nConnection: close\r\n\r\n" + form);
        }

        string Send(string request)
        {
            // A null answer becomes empty, so the cookie match and the callers always get a
            // string.
            string answer = plant.Http(request) ?? "";
            // Matches only a sid value that is followed by a semicolon. When no such header
            // appears, the previous Sid is kept.
            Match cookie = Regex.Match(answer, "\r\nSet-Cookie: sid=([^;]*);");
            if (cookie.Success)
                Sid = cookie.Groups[1].Value;
            return answer;
        }
    }
}
