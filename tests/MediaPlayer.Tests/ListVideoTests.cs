using System.Text.RegularExpressions;
using Xunit;

namespace CybeVel.Tests
{
    // One video from a list: caption, its options and the player that the file and settings choose.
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

        [Fact]
        public void TakesTheItemIdFromTheQueryAndEmbedsAPdf()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Videos", "MovieName={ID}", "--query", "ID=3");
                Assert.Contains("<span class=AEMPtitle style='font-size:15px'>User Guide</span>", html);
                Assert.Contains("<embed src=\"/sites/media/Videos/guide.pdf#navpanes=0\"", html);
            }
        }

        [Fact]
        public void TextPositionMovesTheCaption()
        {
            using (WebPartPage page = new WebPartPage()) {
                string bottom = page.Render("ListName=Videos", "MovieName=clip.mp4", "Options=textposition=bottom");
                Assert.True(bottom.IndexOf("</OBJECT>") < bottom.IndexOf("class=AEMPtitle"));
                string left = page.Render("Options=textposition=left");
                Assert.Matches(new Regex("<table><tr><td class=AEMPtextcell[^>]*><div class=AEMPcaption.*Product Clip.*</td><td valign=top><div><OBJECT"), left);
                string right = page.Render("Options=textposition=right");
                Assert.Matches(new Regex("<table><tr><td valign=top><div><OBJECT.*</td><td class=AEMPtextcell[^>]*><div class=AEMPcaption"), right);
            }
        }

        [Fact]
        public void MaxWordsCutsTheDescriptionAndLinksTheDisplayForm()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Videos", "MovieName=clip.mp4", "Options=maxwords=4|target=newwindow");
                Assert.Contains("<br>A short look at... <a href='http://sp.contoso.test/sites/media/Videos/Forms/DispForm.aspx?ID=1' target='_blank'>(read more)</a>", html);
            }
        }

        [Fact]
        public void TemplateReplacesTheCaption()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Videos", "MovieName=clip.mp4", "Options=template=<h4>{Title}</h4>{Body}");
                Assert.Contains("<h4>Product Clip</h4>A short look", html);
                Assert.DoesNotContain("AEMPtitle", html);
                string picked = page.Render("MovieName=top", "Options=template={Title} by {Editors} on {Modified}");
                Assert.Contains("Product Clip by Ann Lee, Bo Chen on 5/4/2026", picked);
            }
        }

        [Fact]
        public void Html5PlayerTakesThePosterAndPlaybackOptions()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Videos", "MovieName=clip.mp4", "UseHtml5Player=true", "DefaultImage=/img/poster.jpg",
                    "AutoPlay=true", "LoopVideo=true", "Options=muted=1|volume=0.4|cc=English");
                Assert.Matches(new Regex("<video id='AEHtml5Video\\d+' onloadstart='this.volume=0.4;' class=AEMPvideo [^>]* controls poster='/img/poster.jpg' autoplay loop muted ><source src='/sites/media/Videos/clip.mp4'>"), html);
                Assert.Matches(new Regex("<track id='AEHtml5Track\\d+' label='English' kind='subtitles' srclang='en' src='/sites/media/Videos/clip.vtt' default>"), html);
                Assert.Contains(" poster='/img/Bob%27s.jpg' autoplay", page.Render("DefaultImage=/img/{who}.jpg", "--query", "who=Bob's"));
            }
        }

        [Fact]
        public void WindowsMediaPlayerShowsTheFirstFrameHidesControlsAndLoops()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Videos", "MovieName=intro.wmv", "ShowFirstFrame=true", "LoopVideo=true", "Options=hidecontrols=1");
                Assert.Matches(new Regex("<OBJECT ID=\"DalneNix\\d+\"[^>]*classid=\"CLSID:6BF52A52-394A-11d3-B153-00C04F79FAA6\"[^>]*><PARAM name=\"URL\" value=\"/sites/media/Videos/intro.wmv\"><PARAM name=\"AutoStart\" value=\"true\">"), html);
                Assert.Contains("<PARAM NAME=\"uimode\" value=\"none\"><PARAM NAME=\"PlayCount\" value=\"9999\">", html);
                Assert.Matches(new Regex("function showFirstFrame\\d+\\(\\) \\{"), html);
            }
        }

        [Fact]
        public void FlashVideoPlaysInTheEmbeddedPlayer()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Videos", "MovieName=promo.flv", "AutoPlay=true");
                Assert.Matches(new Regex("<PARAM name=\"flashvars\" ID=\"flashvars\" value=\"file=/sites/media/Videos/promo.flv&autostart=true\" /><PARAM name=\"movie\" value=\"/WebResource.axd\\?d=[^\"]+\" />"), html);
            }
        }

        [Fact]
        public void SharePoint2010UsesWebResourcesLayoutsImagesAndABoldCaption()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Videos", "MovieName=clip.mp4", "ShowPlaylist=true", "PlaylistTemplate={Rating (0-5)}",
                    "Options=newflag=100000", "--build", "14.0.7015.1000");
                Assert.Matches(new Regex("<img style='margin-top:3px;margin-right:3px' src='/WebResource.axd\\?d=[^']+' border=0 title='Play video..'>"), html);
                Assert.Matches(new Regex("&nbsp;<img src='/WebResource.axd\\?d=[^']+' border=0>"), html);
                Assert.Contains("<img src='/_layouts/images/RatingsNew.png' /><img src='/_layouts/images/RatingsNew.png' /><img src='/_layouts/images/RatingsNew.png' /><img src='/_layouts/images/RatingsNew.png' /><img src='/_layouts/images/RatingsEmpty.png' />", html);
                Assert.DoesNotContain("/_layouts/15/", html);
                string single = page.Render("ShowPlaylist=false", "PlaylistTemplate=", "--build", "14.0.7015.1000");
                Assert.Contains("<span class=AEMPtitle style='font-weight:bold'>Product Clip</span>", single);
            }
        }
    }
}
