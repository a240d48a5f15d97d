using System.Text.RegularExpressions;
using Xunit;

namespace CybeVel.Tests
{
    // Edit mode: the tool pane, the splash image upload and the title upgrade.
    public class EditModeTests
    {
        [Fact]
        public void ToolPaneShowsTheEditorPartAndTheLocalizedProperties()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Videos", "MovieName=clip.mp4", "--edit");
                Assert.Matches(new Regex("<div id=\"g_[0-9a-f_]+_editorPart\">\\s*&nbsp;Media Player Web Part<br>.*<span style='color:gray'>&nbsp;Version 2.0.61</span>.*<br/>&nbsp;<font color=green>30 day Evaluation period: 30 days left</font>"), html);
                Assert.Contains("<tr><td title=\"Name of the list or library with the videos; List/Folder for a folder\">List Name</td><td><input name=\"ListName\" value=\"Videos\" /></td></tr>", html);
                Assert.Contains("<tr><td title=\"optionally display the Likes for each video\">Show Likes</td>", html);
                Assert.DoesNotContain("$Resources:", html);
                Assert.DoesNotContain("ms-ToolPaneOuter", page.Render());
            }
        }

        [Fact]
        public void SplashImageUploadSetsThePosterThatStays()
        {
            using (WebPartPage page = new WebPartPage()) {
                string edit = page.Render("ListName=Videos", "MovieName=clip.mp4", "UseHtml5Player=true", "--edit");
                Assert.Contains("<a onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'http://sp.contoso.test/sites/media/_layouts/RteUploadDialog.aspx?LCID=1033&Dialog=UploadImage&UseDivDialog=true&Source=", edit);
                Assert.Contains("dialogReturnValueCallback:AEMPUploadCallback})}tdql1();\" href='#'><img src='/_layouts/images/upfolder.gif' border=0 title='edit..'> Upload Splash Image</a>", edit);
                Assert.DoesNotContain("Upload Splash Image", page.Render());
                string posted = page.Render("--edit", "--form", "__EVENTTARGET=__Page", "--form", "__EVENTARGUMENT=AEMPSplash_<img src=\"/sites/media/SiteAssets/splash.jpg\" alt=\"\">");
                Assert.Contains(" poster='/sites/media/SiteAssets/splash.jpg'", posted);
                Assert.Contains(" poster='/sites/media/SiteAssets/splash.jpg'", page.Render());
                Assert.Contains("Upload Splash Image", page.Render("ListName=", "MovieName=https://vimeo.com/76979871", "--edit"));
            }
        }

        [Fact]
        public void OldTitleIsUpgraded()
        {
            using (WebPartPage page = new WebPartPage()) {
                page.Render("ListName=Videos", "MovieName=clip.mp4", "Title=AE Media Player");
                Assert.Contains("<h2 class=\"ms-webpart-titleText\">Media Player</h2>", page.Render());
                Assert.Contains("<h2 class=\"ms-webpart-titleText\">Media Player</h2>", page.Render());
            }
        }
    }
}
