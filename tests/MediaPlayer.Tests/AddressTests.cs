using System.Text.RegularExpressions;
using Xunit;

namespace CybeVel.Tests
{
    // A video by its address, with no list.
    public class AddressTests
    {
        [Fact]
        public void YouTubeAddressesPlayInTheEmbedFrameInIE10Mode()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("MovieName=https://www.youtube.com/watch?v=dQw4w9WgXcQ", "AutoPlay=true", "LoopVideo=true");
                Assert.Contains("<head><meta http-equiv=\"X-UA-Compatible\" content=\"IE=10\"", html);
                Assert.Matches(new Regex("<iframe id='AEYtubePlayer\\d+' width='320' height='280' src='https://www.youtube.com/embed/dQw4w9WgXcQ\\?version=3&wmode=transparent&autoplay=1&loop=1&playlist=dQw4w9WgXcQ'"), html);
                string shortLink = page.Render("MovieName=https://youtu.be/M7lc1UVf-VE", "AutoPlay=false", "LoopVideo=false");
                Assert.Contains("src='https://www.youtube.com/embed/M7lc1UVf-VE?version=3&wmode=transparent'", shortLink);
            }
        }

        [Fact]
        public void VimeoWithASplashImagePlaysOnClick()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("MovieName=https://vimeo.com/76979871", "DefaultImage=/img/tour.jpg");
                Assert.Matches(new Regex("<img style='cursor:pointer' src='/img/tour.jpg' width='320' onclick='[^']*\\.src=\"http://player.vimeo.com/video/76979871\\?autoplay=1\";' /><iframe id='AEVimeoPlayer\\d+' style='display:none' src=''"), html);
                string plain = page.Render("DefaultImage=");
                Assert.Matches(new Regex("<iframe id='AEVimeoPlayer\\d+' src='http://player.vimeo.com/video/76979871'"), plain);
            }
        }

        [Fact]
        public void PreziYoukuAndIframeAddressesGetTheirEmbeds()
        {
            using (WebPartPage page = new WebPartPage()) {
                Assert.Contains("src='http://prezi.com/embed/abc123def/?bgcolor=ffffff", page.Render("MovieName=https://prezi.com/abc123def/strategy-2026/"));
                Assert.Contains("src='http://player.youku.com/player.php/sid/XMTIzNDU2Nzg/v.swf'", page.Render("MovieName=http://v.youku.com/v_show/id_XMTIzNDU2Nzg==.html"));
                Assert.Contains("Invalid Youku URL!", page.Render("MovieName=http://v.youku.com/v_show/id_XMTIzNDU2Nzg.html"));
                Assert.Matches(new Regex("<iframe id='AEIframPlayer\\d+' src='https://contoso.test/page.html'"), page.Render("MovieName=https://contoso.test/page.html", "Options=iframe=1"));
            }
        }
    }
}
