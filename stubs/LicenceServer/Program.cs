// Stand-in for the program's licence server: the Firebase database and the token server that
// src/Utils/RestClient.cs talks to, written from RestClient's callers. RestClient asks the token
// server for "token.php?id=<user>" and the database for "licences/<user>.json", "settings.json",
// and posts to or deletes from "licences/<user>/hardwareIds". Point the settings FirebaseUrl and
// TokenServerUrl at this server (e.g. http://127.0.0.1:8123/) to run the program without the
// real servers.
//
// It always refuses: every request gets 403 Forbidden with an empty body. It hands out no token,
// licence, settings or hardware id, and no argument or setting changes that, so the program
// treats the licence as not confirmed, as with a server that denies access.
//
// Usage: mono LicenceServer.exe [port]   (port 8123 when none is given)

namespace LicenceServer
{
    using System;
    using System.Globalization;
    using System.Net;

    /// <summary>
    /// Listens on http://127.0.0.1:&lt;port&gt;/, logs each request and answers it with 403.
    /// </summary>
    internal static class Program
    {
        private const int DefaultPort = 8123;

        private static int Main(string[] args)
        {
            int port = DefaultPort;
            if (args.Length > 0
                && (!int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port) || port < 1 || port > 65535))
            {
                Console.Error.WriteLine("Usage: LicenceServer.exe [port]   (1-65535, default {0})", DefaultPort);
                return 1;
            }

            var prefix = string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port);
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Licence server stand-in listening on {0}; every request is refused with 403. Ctrl+C ends it.", prefix);

            while (true)
            {
                Refuse(listener.GetContext());
            }
        }

        /// <summary>
        /// Writes the method and path (the query, which carries the user id or auth token, is
        /// left out) and answers 403 Forbidden without a body.
        /// </summary>
        private static void Refuse(HttpListenerContext context)
        {
            Console.WriteLine(
                "{0:yyyy-MM-dd HH:mm:ss} {1} {2} -> 403",
                DateTime.Now,
                context.Request.HttpMethod,
                context.Request.Url.AbsolutePath);

            try
            {
                context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                context.Response.ContentLength64 = 0;
                context.Response.Close();
            }
            catch (HttpListenerException ex)
            {
                // The client went away before the answer was sent.
                Console.WriteLine("  not sent: {0}", ex.Message);
            }
        }
    }
}
