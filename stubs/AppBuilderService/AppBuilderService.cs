// Stand-in for the app builder web service at _const.link_prefix (https://platform.example/APP, reached on 127.0.0.2:443).
// Contract, all under /APP:
//   POST /APP/wizard   form fields name, description, icon (base64), xml (the form); username and password
//                      only with an account; other fields are ignored. Answers "OK" (the app is held, public, version 1), "user-" (no such user), "pass-" (wrong password).
//   GET  /APP/apps?private=IDH1,IDH2   JSON array of the public apps and of the private apps named by their IDH (the key).
//   GET  /APP/private?key=KEY          JSON array with the private app whose key is KEY; [] when there is none.
//   An app in JSON: {"IDH","Projekt","description","version","Icon","i_private" ("0" public, "1" private),"xml"}.
// Command line: [--account USER:PASS]... [--private KEY:NAME[:FORMFILE]]...; it prints one line per request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public sealed class AppBuilderService : IDisposable
{
    public record App(string IDH, string Projekt, string description, string version, string Icon, string i_private, string xml);

    readonly Dictionary<string, string> accounts = new Dictionary<string, string>();
    readonly List<App> apps = new List<App>();
    readonly JsonSerializerOptions json = new JsonSerializerOptions();
    WebApplication web;

    public static void Main(string[] args)
    {
        using var service = Start(args);
        Console.WriteLine("app builder service on https://platform.example/APP (127.0.0.2:443); Ctrl+C stops it");
        service.web.WaitForShutdown();
    }

    public static AppBuilderService Start(params string[] args)
    {
        var service = new AppBuilderService();
        var cert = typeof(AppBuilderService).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "Certificate").Value;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            var v = args[i + 1].Split(':', args[i] == "--account" ? 2 : 3);
            switch (args[i])
            {
                case "--account":
                    service.accounts[v[0]] = v[1];
                    break;
                case "--private":
                    service.apps.Add(new App(v[0], v[1], "", "1", "", "1", v.Length > 2 ? File.ReadAllText(v[2]) : "<form></form>"));
                    break;
                default:
                    throw new ArgumentException("unknown option " + args[i]);
            }
        }

        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Parse("127.0.0.2"), 443, l => l.UseHttps(cert, "")));
        service.web = builder.Build();
        service.web.MapPost("/APP/wizard", (Func<HttpRequest, Task<string>>)service.Wizard);
        service.web.MapGet("/APP/apps", (HttpRequest r) => service.Send(a => a.i_private == "0" || ((string)r.Query["private"] ?? "").Split(',').Contains(a.IDH)));
        service.web.MapGet("/APP/private", (HttpRequest r) => service.Send(a => a.i_private == "1" && a.IDH == (string)r.Query["key"]));
        try
        {
            service.web.StartAsync().Wait();
        }
        catch
        {
            ((IDisposable)service.web).Dispose();
            throw;
        }
        return service;
    }

    async Task<string> Wizard(HttpRequest request)
    {
        var f = await request.ReadFormAsync();
        string user = f["username"], answer = "OK";
        if (!string.IsNullOrEmpty(user) && !accounts.ContainsKey(user)) answer = "user-";
        else if (!string.IsNullOrEmpty(user) && accounts[user] != f["password"]) answer = "pass-";
        else lock (apps) apps.Add(new App(Guid.NewGuid().ToString("N").Substring(0, 8), f["name"].ToString(), f["description"].ToString(), "1", f["icon"].ToString(), "0", f["xml"].ToString()));
        Console.WriteLine($"wizard: {f["name"]} ({user}) -> {answer}");
        return answer;
    }

    IResult Send(Func<App, bool> which)
    {
        List<App> found;
        lock (apps) found = apps.Where(which).ToList();
        Console.WriteLine($"apps: {string.Join(", ", found.Select(a => a.Projekt))}");
        return Results.Text(JsonSerializer.Serialize(found, json), "application/json");
    }

    public void Dispose()
    {
        web.StopAsync().Wait();
        ((IDisposable)web).Dispose();
    }
}
