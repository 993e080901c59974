// Stand-in for the app's web server: serves the files of its content root (the folder it is started in), stores shared photos (/share) and the photos to e-mail (/mail).
using System;
using System.IO;
using System.Net.Mail;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;

/// <summary>
/// Run with --urls http://127.0.0.1:PORT [--contentRoot FOLDER].
/// </summary>
public static class Server
{
    public static void Main(string[] args)
    {
        WebApplication app = WebApplication.Create(args);
        string folder = app.Environment.ContentRootPath;
        app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(folder), ServeUnknownFileTypes = true });
        // Answers "OK <link>", the link serving the stored image.
        app.MapPost("/share", async (HttpRequest request) =>
        {
            IFormFile image = (await request.ReadFormAsync()).Files["Image"];
            string name = Guid.NewGuid().ToString("N") + Path.GetExtension(image.FileName);
            using (FileStream file = File.Create(Path.Combine(folder, name)))
            {
                await image.CopyToAsync(file);
            }
            return "OK " + request.Scheme + "://" + request.Host + "/" + name;
        });
        // Stores the attachment in mail/<recipient>/ and answers "ok", or the reason it can't be sent.
        app.MapPost("/mail", async (HttpRequest request) =>
        {
            IFormCollection form = await request.ReadFormAsync();
            string recipient = form["recipientAddress"];
            if (!MailAddress.TryCreate(recipient, out _))
            {
                return "not an e-mail address: " + recipient;
            }
            IFormFile attachment = form.Files["attachment"];
            string mailbox = Directory.CreateDirectory(Path.Combine(folder, "mail", recipient)).FullName;
            using (FileStream file = File.Create(Path.Combine(mailbox, Path.GetFileName(attachment.FileName))))
            {
                await attachment.CopyToAsync(file);
            }
            return "ok";
        });
        app.Run();
    }
}
