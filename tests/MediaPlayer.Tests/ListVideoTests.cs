using System.Text.RegularExpressions;
using Xunit;

namespace CybeVel.Tests
{
    public class ListVideoTests
    {
        [Fact]
        public void PlaysAVideoFromTheListWithItsCaption()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Videos", "MovieName=clip.mp4");
                Assert.Contains("<span class=AEMPtitle style='font-size:15px'>Product Clip</span><br>A short look at the new product line", html);
                Assert.Matches(new Regex("<OBJECT ID=\"AEQuickPlayer\\d+\"[^>]*><PARAM name=\"src\" value=\"/sites/media/Videos/clip.mp4\">"), html);
            }
        }
    }
}
