// Stand-in for the bug tracker the game's reports go to (not the real one): an issue posted to
// api/issue/add, a multipart form of fields (title, description, version) and files (the log, the
// screenshot), is kept in a folder of its own, a file for each part, and the answer tells whether it
// was kept, as the reports read it: an issue needs a title that is not empty.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Tracker
{
    public sealed class TrackerServer : Backend.LoopbackHttpServer
    {
        readonly string folder;

        // The folders of the issues kept since the start, in order.
        public readonly List<string> Issues = new List<string>();

        public TrackerServer(string folder, int port) : base(port)
        {
            this.folder = folder;
        }

        protected override void Answer(HttpListenerContext context)
        {
            using (HttpListenerResponse response = context.Response)
            {
                if (context.Request.Url.AbsolutePath != "/api/issue/add")
                {
                    response.StatusCode = 404;
                    return;
                }
                Dictionary<string, byte[]> parts = new Dictionary<string, byte[]>();
                ReadForm(context.Request, (name, file, body) => parts[name] = body);
                bool kept = parts.ContainsKey("title") && parts["title"].Length > 0;
                if (kept)
                    lock (Issues)
                    {
                        string issue = Path.Combine(folder, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fffffff"));
                        Directory.CreateDirectory(issue);
                        foreach (var part in parts)
                            File.WriteAllBytes(Path.Combine(issue, part.Key), part.Value);
                        Issues.Add(issue);
                    }
                byte[] answer = Encoding.UTF8.GetBytes("{\"result\":" + (kept ? "true" : "false") + "}");
                response.OutputStream.Write(answer, 0, answer.Length);
            }
        }
    }
}
