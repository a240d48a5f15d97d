using System.Text.RegularExpressions;
using Xunit;

namespace CybeVel.Tests
{
    // Sites, views, folders and list kinds.
    public class SiteTests
    {
        [Fact]
        public void SubsiteWithLocalizedTitleAndDescriptionColumns()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("SiteName=training", "ListName=Courses", "ShowPlaylist=true");
                // The same item shows "Course One" in the playlist and "Kurs Eins" over the
                // player. A site can also be named by its server-relative path.
                Assert.Contains("('/sites/media/training/Courses/kurs1.mp4',0);\">Course One</a><br />The first course.</td>", html);
                string byPath = page.Render("SiteName=/sites/media/training", "ShowPlaylist=false", "MovieName=kurs1.mp4");
                Assert.Contains("<span class=AEMPtitle style='font-size:15px'>Kurs Eins</span><br>Der erste Kurs.", byPath);
            }
        }

        [Fact]
        public void AnotherSiteCollectionByItsAddress()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("SiteName=http://events.contoso.test", "ListName=Recordings", "ShowPlaylist=true");
                // Files on another site collection get absolute addresses with its host.
                Assert.Contains("('http://events.contoso.test/Recordings/opening.mp4',0);\">Opening</a>", html);
                Assert.Contains("<PARAM name=\"src\" value=\"http://events.contoso.test/Recordings/opening.mp4\">", page.Render("ShowPlaylist=false", "MovieName=top"));
            }
        }

        [Fact]
        public void ViewNameTakesItsParameterFromTheQuery()
        {
            using (WebPartPage page = new WebPartPage()) {
                // "[cat]" takes the view name from the query's cat value; without cat all six
                // files are listed.
                string html = page.Render("ListName=Videos", "ViewName=[cat]", "ShowPlaylist=true", "--query", "cat=Product");
                Assert.Equal(new[] { "clip.mp4", "promo.flv", "teaser.webm" }, Files(html));
                Assert.Equal(6, Files(page.Render("--query", "nocat=1")).Length);
            }
        }

        static string[] Files(string html)
        {
            // [^<] skips the button link, which is followed by an img, so each file is counted
            // once.
            MatchCollection m = Regex.Matches(html, "\\('/sites/media/Videos/([^']*)',\\d+\\);\">[^<]");
            string[] r = new string[m.Count];
            for (int i = 0; i < m.Count; i++) r[i] = m[i].Groups[1].Value;
            return r;
        }

        [Fact]
        public void FolderOfAList()
        {
            using (WebPartPage page = new WebPartPage()) {
                // A folder after the list name limits the list to that folder.
                Assert.Equal(new[] { "Training/lesson1.mp4" }, Files(page.Render("ListName=Videos/Training", "ShowPlaylist=true")));
                Assert.Contains("<span class=AEMPtitle style='font-size:15px'>Lesson One</span>", page.Render("ShowPlaylist=false", "MovieName=lesson1.mp4"));
            }
        }

        [Fact]
        public void LinksListPlaysTheAddressInItsUrlField()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Links", "MovieName=2");
                // A Vimeo address plays in an iframe from player.vimeo.com.
                Assert.Matches(new Regex("<iframe id='AEVimeoPlayer\\d+' src='http://player.vimeo.com/video/76979871'"), html);
                Assert.Contains("<span class=AEMPtitle style='font-size:15px'>Factory Tour</span>", html);
            }
        }

        [Fact]
        public void VideoLibraryPlaysVideoSetsAndSkipsTheirImages()
        {
            using (WebPartPage page = new WebPartPage()) {
                // Video sets play their file and a YouTube item plays in the YouTube player.
                // cover.jpg and Archive are left out.
                string html = page.Render("ListName=Media Library", "ViewName=All Videos", "ShowPlaylist=true");
                Assert.Contains("('/sites/media/MediaLibrary/Launch/launch.mp4',0);\">Launch Event</a><br />The launch of the year.", html);
                Assert.Contains("JavaScript:setYTplayer1('https://www.youtube.com/embed/M7lc1UVf-VE?version=3',1);\">Live Stream</a>", html);
                Assert.DoesNotContain("cover.jpg", html);
                Assert.DoesNotContain("Archive", html);
                Assert.Contains("<PARAM name=\"src\" value=\"/sites/media/MediaLibrary/Launch/launch.mp4\">", page.Render("ShowPlaylist=false", "MovieName=top"));
            }
        }

        [Fact]
        public void IPhoneGetsTheHlsStream()
        {
            using (WebPartPage page = new WebPartPage()) {
                // On an iPhone the player gets the HLS stream, while the playlist links still
                // point to the list's files.
                string html = page.Render("ListName=Videos", "ShowPlaylist=true", "MovieName=clip.mp4", "--query", "useragent=iphone");
                Assert.Contains("<source src='https://stream.contoso.test/clip/master.m3u8'>", html);
                Assert.Contains("JavaScript:setQTplayer1('/sites/media/Videos/intro.wmv',1);", html);
            }
        }
    }
}
