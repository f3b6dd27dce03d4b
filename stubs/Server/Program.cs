// Stand-in for the maker's speech server and web server, which can't be had here.
// Start: mono StubServer.exe PORT DATA_FOLDER   (listens on http://127.0.0.1:PORT/ only)
//   GET  /Ashx/SpeechHandler.ashx?text=...&rd=...
//        audio/wav of the text, synthesised by Debian's espeak-ng (voice cmn: Chinese, latin as English).
//   GET  /Api/CheckUser?rentId=...&chainId=...&userId=...&token=...
//        "1" when DATA_FOLDER/users.txt has the line rentId,chainId,userId,token; else "0".
//   POST /Api/AddCall   form fields phone, file, rentId, chainId, xpartsId, userId, state
//        appends the line time<TAB>phone<TAB>file<TAB>rentId<TAB>chainId<TAB>xpartsId<TAB>userId<TAB>state
//        to DATA_FOLDER/calls.txt (UTF-8); answers "1".
// Anything else answers 404; a missing field 400.
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace StubServer
{
    public static class Program
    {
        private static string _data;

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: StubServer.exe PORT DATA_FOLDER");
                return 2;
            }
            _data = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(_data);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + args[0] + "/, data in " + _data);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(context.Request.Url + ": " + ex.Message);
                    try
                    {
                        Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.ToLowerInvariant();
            NameValueCollection fields = request.QueryString;
            if (request.HttpMethod == "POST")
            {
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    fields = HttpUtility.ParseQueryString(reader.ReadToEnd(), Encoding.UTF8);
                }
            }
            string[] names;
            if (path == "/ashx/speechhandler.ashx")
            {
                names = new[] { "text" };
            }
            else if (path == "/api/checkuser")
            {
                names = new[] { "rentId", "chainId", "userId", "token" };
            }
            else if (path == "/api/addcall" && request.HttpMethod == "POST")
            {
                names = new[] { "phone", "file", "rentId", "chainId", "xpartsId", "userId", "state" };
            }
            else
            {
                Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                return;
            }
            string[] values = names.Select(n => fields[n]).ToArray();
            if (values.Contains(null))
            {
                Reply(context, 400, "text/plain", Encoding.UTF8.GetBytes("needs " + string.Join(", ", names)));
                return;
            }
            Console.WriteLine(request.HttpMethod + " " + path + " " + string.Join(" ", values));
            if (names.Length == 1)
            {
                Reply(context, 200, "audio/wav", Synthesise(values[0]));
            }
            else if (names.Length == 4)
            {
                string file = Path.Combine(_data, "users.txt");
                bool known = File.Exists(file) && File.ReadAllLines(file, Encoding.UTF8).Any(l => l.Trim() == string.Join(",", values));
                Reply(context, 200, "text/plain", Encoding.UTF8.GetBytes(known ? "1" : "0"));
            }
            else
            {
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + string.Join("\t", values.Select(v => v.Replace('\t', ' ').Replace('\n', ' ')));
                File.AppendAllText(Path.Combine(_data, "calls.txt"), line + "\n", new UTF8Encoding(false));
                Reply(context, 200, "text/plain", Encoding.UTF8.GetBytes("1"));
            }
        }

        /// <summary>
        /// The WAV that espeak-ng makes of the text (given on its standard input).
        /// </summary>
        private static byte[] Synthesise(string text)
        {
            string file = Path.GetTempFileName();
            try
            {
                ProcessStartInfo info = new ProcessStartInfo("espeak-ng", "-v cmn --stdin -w \"" + file + "\"");
                info.UseShellExecute = false;
                info.RedirectStandardInput = true;
                using (Process process = Process.Start(info))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    process.StandardInput.BaseStream.Write(bytes, 0, bytes.Length);
                    process.StandardInput.Close();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new InvalidOperationException("espeak-ng failed with exit code " + process.ExitCode);
                    }
                }
                return File.ReadAllBytes(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static void Reply(HttpListenerContext context, int status, string type, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
