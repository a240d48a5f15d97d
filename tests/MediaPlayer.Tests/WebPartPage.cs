using System;
using System.IO;
using CybeVel.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CybeVel.Tests
{
    // Renders the page through the example's host, each test from a fresh application folder.
    public class WebPartPage : IDisposable
    {
        public readonly string AppDir = Path.Combine(Path.GetTempPath(), "aemp-" + Guid.NewGuid().ToString("N"));

        public string Render(params string[] args)
        {
            // Every call gets "--app" and this page's folder in front, so properties set in one
            // call still hold in the next.
            string[] all = new string[args.Length + 2];
            all[0] = "--app";
            all[1] = AppDir;
            args.CopyTo(all, 2);
            return Program.Render(all);
        }

        // what the part writes before its first script
        public static string Part(string html)
        {
            // "AEWebpart\">" is 11 characters, so start points just past it; the part's text runs
            // up to the first "<script" after that.
            int start = html.IndexOf("AEWebpart\">") + 11;
            return html.Substring(start, html.IndexOf("<script", start) - start);
        }

        public void Dispose()
        {
            if (Directory.Exists(AppDir)) Directory.Delete(AppDir, true);
        }
    }
}
