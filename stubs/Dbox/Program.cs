// Stand-in for the dbox API: serves GET <DBOX_API>title_ids/<id> on 127.0.0.1 from titles.json
// beside it, and 404 for an id it doesn't hold.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

class Dbox
{
    static void Main()
    {
        JObject titles = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "titles.json")));
        HttpListener listener = new HttpListener();
        string prefix = Environment.GetEnvironmentVariable("DBOX_API");
        listener.Prefixes.Add(prefix);
        listener.Start();
        Console.WriteLine("Dbox: serving " + prefix);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string[] path = context.Request.Url.AbsolutePath.Split('/');
            JToken title = path[path.Length - 2] == "title_ids" ? titles[path[path.Length - 1]] : null;
            try
            {
                if (title == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    byte[] body = Encoding.UTF8.GetBytes(title.ToString());
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
            catch (IOException)
            {
                // The program gave up waiting and closed the connection
            }
        }
    }
}
