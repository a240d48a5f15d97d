using System.Text.RegularExpressions;
using Xunit;

namespace CybeVel.Tests
{
    // The popup link under the player.
    public class PopupTests
    {
        /// <summary>
        /// The video page the popup and dialog open, with the movie's path in the query.
        /// </summary>
        const string Page = "http://sp.contoso.test/sites/media/_layouts/CybeVel/AEVideo.aspx?movie=/sites/media/Videos/clip.mp4";

        [Fact]
        public void OpensTheVideoPageInAWindowOfTheGivenSize()
        {
            using (WebPartPage page = new WebPartPage()) {
                // The parts after the text are width, height, left and top, so 10 becomes left=10
                // and 20 becomes top=20.
                string html = page.Render("ListName=Videos", "MovieName=clip.mp4", "ShowPopup=Watch in a window;800;600;10;20");
                Assert.Contains("<div id=AEMPpopup><a href='javascript:' onClick=\"javascript:window.open('" + Page + "','video','toolbar=0,location=0,directories=0,status=0,menubar=0,scrollbars=0,resizable=0,width=800,height=600,top=20,left=10')\">Watch in a window</a></div>", html);
            }
        }

        [Fact]
        public void DialogPlainLinkImageAlignmentAndFooter()
        {
            using (WebPartPage page = new WebPartPage()) {
                // "/dialog" opens the SharePoint dialog, 640 by 480 and titled "Video" unless
                // given otherwise.
                Assert.Contains("<div id=AEMPpopup><a onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + Page + "', title:'Video', width:'640', height:'480'})}tdql1();\" href=\"#\">Watch</a></div>",
                    page.Render("ListName=Videos", "MovieName=clip.mp4", "ShowPopup=Watch/dialog"));
                // A leading ">" aligns right, and "!" makes a plain link to the file.
                Assert.Contains("<div id=AEMPpopup style='text-align:right'><a id=AEMPlink href='/sites/media/Videos/clip.mp4'>Download</a></div>", page.Render("ShowPopup=>!Download"));
                // A leading "=" centers and an image name shows the image. Without left and top
                // both are 30, and the text after "/" follows the popup div.
                string image = page.Render("ShowPopup==pop.png;500;400/Open the video in a window");
                Assert.Contains("<div id=AEMPpopup style='text-align:center'><a href='javascript:' onClick=\"javascript:window.open('" + Page + "','video','toolbar=0,location=0,directories=0,status=0,menubar=0,scrollbars=0,resizable=0,width=500,height=400,top=30,left=30')\"><img src='pop.png' border=0 title='Show video in popup window..'></a></div>", image);
                Assert.Contains("</div>Open the video in a window", image);
                // nofullscreen sets allowfullscreen to false.
                Assert.Contains("<PARAM name=\"allowfullscreen\" value=\"false\" />", page.Render("MovieName=promo.flv", "ShowPopup=Big/nofullscreen"));
            }
        }

        [Fact]
        public void PlaylistItemsOpenInTheDialogAndThePopupLinkFollowsThePlayer()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Videos", "ShowPlaylist=true", "ShowPopup=playlist");
                // "playlist" opens each playlist item in the dialog, sized 320 by 280 with the
                // item's title.
                Assert.Contains("<a class=AEMPlink onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'http://sp.contoso.test/sites/media/_layouts/CybeVel/AEVideo.aspx?movie=/sites/media/Videos/intro.wmv', title:'Introduction', width:'320', height:'280'})}tdql1();\" href='#'>", html);
                string follows = page.Render("MovieName=clip.mp4", "ShowPopup=Watch/dialog");
                // setPopupLink rewrites the url in the popup link when another file plays.
                Assert.Matches(new Regex("function setPopupLink\\d+\\(file\\) \\{\nvar inner = document.getElementById\\('AEMPpopup'\\).innerHTML;\nvar pp = inner.indexOf\\('\\{url:'\\);"), follows);
            }
        }
    }
}
