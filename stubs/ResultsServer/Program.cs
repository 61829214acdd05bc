// Stand-in for the results server that "Submit online" posts to: listens with HTTPS on 127.0.0.1,
// checks the auth header that the app derives from its key, stores each entry as one line in
// entries.txt and answers the entry's id. Arguments: PORT [KEY], the key defaulting to the
// placeholder the app ships. Its certificate for 127.0.0.1 is made on the first start, kept in the
// user's certificate store and trusted there, as a developer certificate is.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

var server = new ResultsServer(int.Parse(args[0]), args.Length > 1 ? args[1] : "YOUR_SUBMIT_KEY");
Console.WriteLine("Listening on https://127.0.0.1:" + args[0]);
server.Run();

public class ResultsServer
{
    const string SUBJECT = "CN=Results server stand-in";
    readonly WebApplication app;
    readonly string authKey;

    public ResultsServer(int port, string key)
    {
        // The same derivation as the app's DoWebPostRequest.
        string hash = BitConverter.ToString(SHA512.HashData(Encoding.UTF8.GetBytes(key)));
        authKey = Convert.ToBase64String(Encoding.UTF8.GetBytes(hash.Replace("-", ""))).TrimEnd('=');
        var certificate = Certificate();
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(certificate)));
        app = builder.Build();
        app.Run(Answer);
        app.StartAsync().Wait();
    }

    /// <summary>Answers requests until Stop.</summary>
    public void Run()
    {
        app.WaitForShutdown();
    }

    public void Stop()
    {
        app.StopAsync().Wait();
    }

    /// <summary>The certificate for 127.0.0.1 in the user's store, else a new one kept there and added to the user's trusted roots.</summary>
    static X509Certificate2 Certificate()
    {
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser, OpenFlags.ReadWrite);
        var certificate = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, SUBJECT, true).FirstOrDefault();
        if (certificate == null)
        {
            var request = new CertificateRequest(SUBJECT, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            store.Add(certificate);
            using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser, OpenFlags.ReadWrite);
            roots.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
        }
        return certificate;
    }

    async Task Answer(HttpContext context)
    {
        var request = context.Request;
        string answer;
        if (request.Method != "POST" || !request.Path.Value.EndsWith("/submit.php"))
        {
            context.Response.StatusCode = 404;
            answer = "Not found";
        }
        else if (!request.Headers.Any(header => header.Value == authKey))
        {
            answer = "Invalid key";
        }
        else
        {
            // A new GUID and a 24-digit hex owner token: 61 characters in six dash-separated parts.
            answer = Guid.NewGuid() + "-" + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(12));
            string fields = await new StreamReader(request.Body).ReadToEndAsync();
            File.AppendAllText("entries.txt", answer + " " + fields + "\n");
        }
        await context.Response.WriteAsync(answer);
    }
}
