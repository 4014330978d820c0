// Stand-in for the game's content server (the web server the updater, the language files and the init
// data are downloaded from; not the real one): serves the files of a folder over HTTP on loopback. In a
// text file, {name} stands for the address of the stand-in server of that name (the messages file's
// first line hands the game the backend and matchmaking addresses). Published files are served
// packed as the content server keeps the init data: gzipped, then Base64. A file posted to an
// uploadFile.php (a match's replay) is kept in the folder and served from there.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace Host
{
    public sealed class ContentServer : Backend.LoopbackHttpServer
    {
        readonly string folder;
        readonly Dictionary<string, string> published = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // The addresses that {name} stands for in the served text files.
        public readonly Dictionary<string, string> Addresses = new Dictionary<string, string>();
        // The paths asked for, in order, with the status they got.
        public readonly List<string> Served = new List<string>();

        public ContentServer(string folder, int port) : base(port)
        {
            this.folder = folder;
        }

        // Serves the file under the path, packed.
        public void Publish(string path, string file)
        {
            published[path] = file;
        }

        protected override void Answer(HttpListenerContext context)
        {
            using (HttpListenerResponse response = context.Response)
            {
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                byte[] body = Path.GetFileName(path) == "uploadFile.php" ? Keep(Path.GetDirectoryName(path), context.Request) : Read(path);
                response.StatusCode = body == null ? 404 : 200;
                lock (Served)
                    Served.Add(path + " " + response.StatusCode);
                if (body != null)
                    response.OutputStream.Write(body, 0, body.Length);
            }
        }

        byte[] Read(string path)
        {
            string file;
            if (published.TryGetValue(path, out file))
                return Encoding.UTF8.GetBytes(Pack(File.ReadAllText(file)));
            file = Path.GetFullPath(Path.Combine(folder, path));
            if (!file.StartsWith(Path.GetFullPath(folder)) || !File.Exists(file))
                return null;
            if (file.EndsWith(".unity3d"))
                return File.ReadAllBytes(file);
            // Latin-1 keeps each byte as it is, so a binary file (a replay) passes unchanged.
            string text = Encoding.Latin1.GetString(File.ReadAllBytes(file));
            foreach (var address in Addresses)
                text = text.Replace("{" + address.Key + "}", address.Value);
            return Encoding.Latin1.GetBytes(text);
        }

        // An upload as FileUploader posts it: a multipart form with the folder under "path" and the
        // file under "file". The file is kept in that folder beside uploadFile.php, where its download
        // looks; the answer is empty, or null when the form names no file.
        byte[] Keep(string directory, HttpListenerRequest request)
        {
            string place = string.Empty, name = null;
            byte[] contents = null;
            ReadForm(request, (field, fileName, body) =>
            {
                if (field == "path")
                    place = Encoding.UTF8.GetString(body);
                else if (field == "file")
                {
                    name = fileName;
                    contents = body;
                }
            });
            if (name == null)
                return null;
            string file = Path.Combine(folder, directory, place, name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, contents);
            return new byte[0];
        }

        static string Pack(string text)
        {
            MemoryStream packed = new MemoryStream();
            using (GZipStream gzip = new GZipStream(packed, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                gzip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(packed.ToArray());
        }
    }
}
