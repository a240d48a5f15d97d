using System.Text.RegularExpressions;
using Xunit;

namespace CybeVel.Tests
{
    // Page modes, query overrides, trace, header and footer, play once.
    public class PageModeTests
    {
        [Fact]
        public void GalleryTakesOptionsAndSizesFromTheQuery()
        {
            using (WebPartPage page = new WebPartPage()) {
                // wp=1 lets the query set options and sizes. The video still renders at width
                // 100%, while height=150 and scrollbars=300 show up as given.
                string html = page.Render("ListName=Videos", "ShowPlaylist=true", "MovieName=clip.mp4", "--query", "wp=1&options=textposition=bottom&width=200&height=150&scrollbars=300");
                Assert.Matches(new Regex("<video id='AEHtml5Video\\d+' class=AEMPvideo style='background-color:#505050' width='100%' height='150' controls ><source src='/sites/media/Videos/clip.mp4'>"), html);
                Assert.Contains("margin-bottom:3px;margin-left:4px'>Playlist</div><div style='height:300px;overflow-y:scroll'>", html);
                // A header from the query is HTML-encoded, unlike one from Options, and trace=1
                // from the query shows no trace outside edit mode.
                string text = page.Render("--query", "wp=1&options=header=<h3>Clips</h3>|trace=1");
                Assert.Equal("&lt;h3&gt;Clips&lt;/h3&gt;", WebPartPage.Part(text));
                Assert.DoesNotContain("<li><b>RENDER</b>", text);
            }
        }

        [Fact]
        public void SPFxFrameIsSizedToThePart()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Videos", "MovieName=clip.mp4", "--query", "ifr=AB12");
                // The frame "AEIF_" plus the ifr value is set to the part's scrollHeight plus 10
                // once the page loads.
                Assert.Matches(new Regex("window.onload=function\\(\\) \\{window.parent.document.getElementById\\('AEIF_AB12'\\).height=document.getElementById\\('(g_[0-9a-f_]+)'\\).scrollHeight \\+ 10\\};"), html);
                Assert.DoesNotContain("X-UA-Compatible", page.Render("MovieName=https://youtu.be/M7lc1UVf-VE", "--query", "ifr=AB12"));
                Assert.Contains("getElementById('AEIF_it\\u0027s')", page.Render("--query", "ifr=it's"));
            }
        }

        [Fact]
        public void DisabledPartRendersNothing()
        {
            using (WebPartPage page = new WebPartPage()) {
                // The AEdisabled query, "/disabled" at the end of the title, or the disabled
                // option each leave an empty div. Only the first two also drop the div's classes.
                Assert.Matches(new Regex("<div id=\"g_[0-9a-f_]+\" class=\"\"></div>"), page.Render("ListName=Videos", "MovieName=clip.mp4", "--query", "AEdisabled=1"));
                Assert.Matches(new Regex("<div id=\"g_[0-9a-f_]+\" class=\"\"></div>"), page.Render("Title=Clips/disabled"));
                Assert.Matches(new Regex("<div id=\"g_[0-9a-f_]+\" class=\"DalneNix AEWebpart\"></div>"), page.Render("Title=Clips", "Options=disabled=1"));
            }
        }

        [Fact]
        public void QueryOverridesTheProperties()
        {
            using (WebPartPage page = new WebPartPage()) {
                // site, list and video from the query replace the properties, and autoplay=1
                // becomes "true".
                string html = page.Render("ListName=Videos", "MovieName=clip.mp4", "--query", "site=training&list=Courses&video=kurs1.mp4&autoplay=1");
                Assert.Contains("<PARAM name=\"src\" value=\"/sites/media/training/Courses/kurs1.mp4\"><PARAM name=\"autoplay\" value=\"true\">", html);
                // view=Product leaves intro.wmv out of the playlist.
                string playlist = page.Render("--query", "AEMPListname=Videos&playlist=1&template=~&thumbnail=Thumbnail&view=Product");
                Assert.Contains("background-image:url(/sites/media/SiteAssets/clip.jpg)", playlist);
                Assert.DoesNotContain("intro.wmv", playlist);
                // The apostrophe in a query path is percent-encoded as %27 in the source.
                Assert.Contains("<source src='/clips/Bob%27s.mp4'>", page.Render("ListName=", "UseHtml5Player=true", "--query", "video=/clips/Bob's.mp4"));
            }
        }

        [Fact]
        public void TraceHeaderAndFooter()
        {
            using (WebPartPage page = new WebPartPage()) {
                // {now} becomes the time as h:mm:ss AM/PM. The trace lists OnLoad,
                // CREATECHILDCONTROLS, PRERENDER and RENDER in that order.
                string html = page.Render("ListName=Videos", "MovieName=clip.mp4", "Options=header=<h3>Clips</h3>|footer=<p>Shown at {now}</p>|trace=1");
                Assert.Contains("<div id=\"g_6e1a9c2f_4b3d_4e8a_a5c7_2f9d1b0e8c34\" class=\"DalneNix AEWebpart\"><h3>Clips</h3><div class=AEMPcaption", html);
                Assert.Matches(new Regex("<p>Shown at \\d+:\\d\\d:\\d\\d [AP]M</p>"), html);
                Assert.Matches(new Regex("<ul style='font:8pt Consolas;[^>]*'><li><b>OnLoad</b>.*<li><b>CREATECHILDCONTROLS</b>.*<li><b>PRERENDER</b>.*<li><b>RENDER</b>"), html);
                // aetrace from the query only shows in edit mode. "Options=" first clears the
                // trace option set above.
                Assert.Contains("<li><b>RENDER</b>", page.Render("Options=", "--query", "aetrace=1", "--edit"));
                Assert.DoesNotContain("<li><b>RENDER</b>", page.Render("--query", "aetrace=1"));
            }
        }

        [Fact]
        public void PlayOnceAutoplaysOnlyTheFirstView()
        {
            using (WebPartPage page = new WebPartPage()) {
                // The first view with AEMP_PlayOnce autoplays, the next one with it doesn't, and
                // without the setting autoplay comes back.
                string first = page.Render("ListName=Videos", "MovieName=clip.mp4", "AutoPlay=true", "--setting", "AEMP_PlayOnce=1");
                Assert.Contains("<PARAM name=\"autoplay\" value=\"true\">", first);
                Assert.Contains("<PARAM name=\"autoplay\" value=\"false\">", page.Render("--setting", "AEMP_PlayOnce=1"));
                Assert.Contains("<PARAM name=\"autoplay\" value=\"true\">", page.Render());
            }
        }
    }
}
