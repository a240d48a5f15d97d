using System;
using System.IO;
using CybeVel.Example;
using Xunit;

namespace CybeVel.Tests
{
    // The texts of AEMP.resx for what can't be found, the empty list, and the start's word on a wrong property.
    public class MessageTests
    {
        [Fact]
        public void SaysWhatIsMissing()
        {
            using (WebPartPage page = new WebPartPage()) {
                // With nothing set, the part asks for a list name or a video address in place of a
                // player.
                Assert.Equal("Please open the tool pane and enter a list name or the address of a video.", WebPartPage.Part(page.Render()));
                Assert.Equal("Nope: List not found.", WebPartPage.Part(page.Render("ListName=Nope")));
                Assert.Equal("View not found: Nope", WebPartPage.Part(page.Render("ListName=Videos", "ViewName=Nope")));
                // "ViewName=" clears the view set by the previous call, because properties carry
                // over between renders of one page.
                Assert.Equal("<br>Site not found: nosuch", WebPartPage.Part(page.Render("SiteName=nosuch", "ViewName=")));
                Assert.Equal("Media file not found.", WebPartPage.Part(page.Render("SiteName=", "MovieName=nope.mp4")));
                Assert.StartsWith("Default video not found in the playlist: nope.mp4", WebPartPage.Part(page.Render("ShowPlaylist=true")));
                // Query values arrive URL-encoded (%26 is "&") and are HTML-encoded in the
                // message, so "&" shows as "&amp;" and an apostrophe as "&#39;".
                Assert.StartsWith("Default video not found in the playlist: Tom &amp; Jerry.mp4", WebPartPage.Part(page.Render("--query", "video=Tom %26 Jerry.mp4")));
                Assert.Equal("R&amp;D: List not found.", WebPartPage.Part(page.Render("--query", "list=R%26D")));
                Assert.Equal("View not found: Bob&#39;s", WebPartPage.Part(page.Render("--query", "view=Bob's")));
                Assert.Equal("<br>Site not found: r&amp;d", WebPartPage.Part(page.Render("--query", "site=r%26d")));
            }
        }

        [Fact]
        public void StartRefusesAPropertyThatTheToolPaneHasNot()
        {
            using (WebPartPage page = new WebPartPage()) {
                TextWriter error = Console.Error;
                StringWriter said = new StringWriter();
                Console.SetError(said);
                // The finally puts the real standard error back even if Main throws, so later
                // tests don't write into this StringWriter.
                try {
                    Assert.Equal(2, Program.Main(new[] { "--app", page.AppDir, "Foo=1" }));
                } finally {
                    Console.SetError(error);
                }
                // The refused property and then the usage text go to standard error, and Main
                // returns 2.
                Assert.StartsWith("not a property of the tool pane: Foo=1" + Environment.NewLine + "usage: mono Example.exe", said.ToString());
            }
        }

        [Fact]
        public void EmptyListSaysSoOrHidesThePart()
        {
            using (WebPartPage page = new WebPartPage()) {
                Assert.Equal("The list is empty.", WebPartPage.Part(page.Render("ListName=Empty")));
                // A noposts text replaces the empty-list message; the value "hide" hides the whole
                // part instead.
                Assert.Equal("Nothing yet", WebPartPage.Part(page.Render("Options=noposts=Nothing yet")));
                string hidden = page.Render("Options=noposts=hide");
                // The hiding script finds the zone cell by the part's own id, the same one the
                // part's div carries.
                Assert.Contains("function AEHideMediaPlayerWebpart() {\n  document.getElementById('MSOZoneCell_WebPartg_6e1a9c2f_4b3d_4e8a_a5c7_2f9d1b0e8c34').style.display='none';", hidden);
                Assert.Contains("AEHideMediaPlayerWebpart();", hidden);
                // In edit mode the hiding script is left out.
                Assert.DoesNotContain("AEHideMediaPlayerWebpart", page.Render("--edit"));
            }
        }
    }
}
