using System.Text.RegularExpressions;
using Xunit;

namespace CybeVel.Tests
{
    // Web part connections: a field provider's value, a row provider's row.
    public class ConnectionTests
    {
        [Fact]
        public void FieldValueFillsTheListNameAndTheMovie()
        {
            using (WebPartPage page = new WebPartPage()) {
                Assert.Contains(">Product Clip</span>", page.Render("ListName=[filter]", "MovieName=clip.mp4", "--field", "Videos"));
                Assert.Contains("<PARAM name=\"URL\" value=\"/sites/media/Videos/intro.wmv\">", page.Render("ListName=Videos", "MovieName={filter}", "--field", "intro.wmv"));
            }
        }

        [Fact]
        public void RowPlaysItsDocumentWithItsCaption()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Nothing", "--row", "DocUrl=/sites/media/Videos/intro.wmv", "--row", "Title=Intro", "--row", "Description=From the row");
                Assert.Matches(new Regex("<input name=\"[^\"]*\" type=\"hidden\" value=\"/sites/media/Videos/intro.wmv\" /><div class=AEMPcaption[^>]*><span class=AEMPtitle style='font-size:15px'>Intro</span><br>From the row</div>"), html);
                Assert.DoesNotContain("List not found", html);
                string url = page.Render("--row", "URL=https://vimeo.com/1234, Tour", "--row", "Title=T");
                Assert.Matches(new Regex("<iframe id='AEVimeoPlayer\\d+' src='http://player.vimeo.com/video/1234'"), url);
            }
        }

        [Fact]
        public void RowNamingAListMakesThePartReadIt()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("--row", "ListName=Videos", "--row", "MovieName=guide.pdf");
                Assert.Contains("<span class=AEMPtitle style='font-size:15px'>User Guide</span><br>The printed guide.", html);
                Assert.DoesNotContain("type=\"hidden\" value=", html);
            }
        }
    }
}
