// Stand-in for the results server that "Submit online" posts to: listens on 127.0.0.1, checks the
// auth header that the app derives from its key, stores each entry as one line in entries.txt and
// answers the entry's id. Arguments: PORT [KEY], the key defaulting to the placeholder the app ships.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

var server = new ResultsServer(int.Parse(args[0]), args.Length > 1 ? args[1] : "YOUR_SUBMIT_KEY");
Console.WriteLine("Listening on http://127.0.0.1:" + args[0]);
server.Run();

public class ResultsServer
{
    readonly HttpListener listener = new HttpListener();
    readonly string authKey;

    public ResultsServer(int port, string key)
    {
        // The same derivation as the app's DoWebPostRequest.
        string hash = BitConverter.ToString(SHA512.HashData(Encoding.UTF8.GetBytes(key)));
        authKey = Convert.ToBase64String(Encoding.UTF8.GetBytes(hash.Replace("-", ""))).TrimEnd('=');
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
    }

    /// <summary>Answers requests until Stop.</summary>
    public void Run()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (HttpListenerException)
            {
                return;
            }
            Answer(context.Request, context.Response);
        }
    }

    public void Stop()
    {
        listener.Close();
    }

    void Answer(HttpListenerRequest request, HttpListenerResponse response)
    {
        string answer;
        if (request.HttpMethod != "POST" || !request.Url.AbsolutePath.EndsWith("/submit.php"))
        {
            response.StatusCode = 404;
            answer = "Not found";
        }
        else if (!request.Headers.AllKeys.Any(name => request.Headers[name] == authKey))
        {
            answer = "Invalid key";
        }
        else
        {
            // A new GUID and a 24-digit hex owner token: 61 characters in six dash-separated parts.
            answer = Guid.NewGuid() + "-" + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(12));
            string fields = new StreamReader(request.InputStream).ReadToEnd();
            File.AppendAllText("entries.txt", answer + " " + fields + "\n");
        }
        byte[] body = Encoding.UTF8.GetBytes(answer);
        response.OutputStream.Write(body);
        response.Close();
    }
}
