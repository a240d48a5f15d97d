using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CybeVel.Tests
{
    // The playlist of a list's items, its templates, and the picks of one item.
    public class PlaylistTests
    {
        [Fact]
        public void ShowsThePlayerAndATableOfTheItemsThatPlayInIt()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Videos", "ShowPlaylist=true", "MovieName=clip.mp4");
                // \1 ties the function's number to the player's id, so each player on a page has
                // its own setter.
                Assert.Matches(new Regex("function setQTplayer(\\d+)\\(file,id\\) \\{\ndocument.getElementById\\('AEQuickPlayer\\1'\\).SetURL\\(file\\);"), html);
                Assert.Contains("<div class=AEMPplaylistcaption style='font-size:14px;border-bottom:1px solid #aaa;padding-bottom:2px;margin-top:9px;margin-bottom:3px'>Playlist</div><table class=AEMPtable", html);
                // Each link passes the file and the item's index; intro.wmv is 1.
                Assert.Matches(new Regex("<a style='font-size:14px' href=\"JavaScript:setQTplayer\\d+\\('/sites/media/Videos/intro.wmv',1\\);\"><img style='margin-top:3px;margin-right:3px' src='/_layouts/15/images/CybeVel/play.gif' border=0 title='Play video..'></a></td><td class=AEMPitem style='' valign=top><a style='font-size:14px' href=\"JavaScript:setQTplayer\\d+\\('/sites/media/Videos/intro.wmv',1\\);\">Introduction</a><br />Welcome to the media site.</td>"), html);
                // One row per item of the list, six in all.
                Assert.Equal(6, Regex.Matches(html, "<tr><td class=AEMPitem").Count);
                // A file in a folder keeps the folder in its path.
                Assert.Contains("('/sites/media/Videos/Training/lesson1.mp4',4);\">Lesson One</a>", html);
                Assert.Contains("<PARAM name=\"src\" value=\"/sites/media/Videos/clip.mp4\">", html);
            }
        }

        [Fact]
        public void PlaylistCaptionComesFromTheOptionTheSettingOrTheResource()
        {
            using (WebPartPage page = new WebPartPage()) {
                // The caption comes from the playlisttitle option first, then the AEMP_Playlist
                // setting, then the resource "Playlist". "none" leaves the caption out.
                Assert.Contains("'>Clips</div><table class=AEMPtable", page.Render("ListName=Videos", "--query", "playlist=1", "--setting", "AEMP_Playlist=Clips"));
                Assert.Contains("'>Our films</div><table class=AEMPtable", page.Render("Options=playlisttitle=Our films", "--query", "playlist=1", "--setting", "AEMP_Playlist=Clips"));
                Assert.DoesNotContain("AEMPplaylistcaption", page.Render("Options=playlisttitle=none", "--query", "playlist=1"));
            }
        }

        [Fact]
        public void Html5PlaylistLeavesOutWhatTheBrowserCannotPlay()
        {
            using (WebPartPage page = new WebPartPage()) {
                // The HTML5 playlist drops the .wmv and .pdf items. Indices count only the rows
                // shown, so teaser.webm is 2 here.
                string html = page.Render("ListName=Videos", "ShowPlaylist=true", "UseHtml5Player=true");
                Assert.Contains("JavaScript:setQTplayer1('/sites/media/Videos/teaser.webm',2);", html);
                Assert.DoesNotContain("intro.wmv", html);
                Assert.DoesNotContain("guide.pdf", html);
                Assert.Contains("video.setAttribute('src', file);", html);
            }
        }

        [Fact]
        public void TemplatesPlaceTheListBesideTheCaptionedPlayer()
        {
            using (WebPartPage page = new WebPartPage()) {
                // ">>" puts the list to the right of the player, with a 320px caption div under
                // the player. Cap1 holds each item's full description.
                string below = page.Render("ListName=Videos", "ShowPlaylist=true", "MovieName=clip.mp4", "PlaylistTemplate=>>");
                Assert.Matches(new Regex("</OBJECT></div><div id='AEMPCaption\\d+' class=AEMPcaption style='padding-top:5px;width:320px'></div></td><td valign=top style='padding:3px'><div class=AEMPplaylistcaption[^>]*>Playlist</div><table"), below);
                Assert.Contains("Cap1[0] = 'A short look at the new product line, filmed at the spring fair in Basel.'", below);
                string left = page.Render("PlaylistTemplate=<<");
                // "<<" puts the list first, so the part's text ends with the opening cell for the
                // player.
                Assert.Matches(new Regex("^<table><tr><td valign=top style='padding:3px'><div class=AEMPplaylistcaption.*</table></td><td valign=top>$"), WebPartPage.Part(left));
                string scroll = page.Render("PlaylistTemplate=|", "PlayerHeight=200");
                // "|" makes the list scroll within the player's height, 200px here.
                Assert.Contains("<div style='height:200px;overflow-y:scroll'><table class=AEMPtable", scroll);
                // "/nobutton" drops the play buttons and "/notitle" drops the caption.
                string bare = page.Render("PlaylistTemplate=/nobutton/notitle");
                Assert.DoesNotContain("play.gif", bare);
                Assert.DoesNotContain("AEMPplaylistcaption", bare);
            }
        }

        [Fact]
        public void TilesAndCardsOpenTheItemsInTheDialog()
        {
            using (WebPartPage page = new WebPartPage()) {
                // "~" shows tiles of 96 by 57 pixels. A {Category} after it adds that field under
                // the title.
                string tiles = page.Render("ListName=Videos", "ShowPlaylist=true", "ThumbnailImageColumn=Thumbnail", "PlaylistTemplate=~{Category}");
                Assert.Contains("<div title='play video..' style='width:96px;height:57px;background-color:silver;background-image:url(/sites/media/SiteAssets/clip.jpg);background-size:cover'></div><p class=AEMPbody style='margin-top:0;padding:5px;line-height:15px'><span class=AEMPitemtitle style='display:inline-block;margin-bottom:6px;font-size:14px'>Product Clip</span><br/>Product</span></div>", tiles);
                Assert.Contains("<style>.AEMPitem {border:1px solid silver;font-size:12px} </style>", tiles);
                string cards = page.Render("PlaylistTemplate=Cards");
                // Cards open each item in a 320 by 280 dialog. The description is shortened with
                // "..." and the date is shown as days ago.
                Assert.Contains("<div onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'http://sp.contoso.test/sites/media/_layouts/CybeVel/AEVideo.aspx?movie=/sites/media/Videos/clip.mp4', title:'Product Clip', width:'320', height:'280'})}tdql1();\" class=AEMPitem", cards);
                Assert.Contains("<br/>A short look at the new product line, filmed at the spring...</p><span class=AEMPdate style='position:absolute;bottom:5px;left:5px;display:inline-block'>", cards);
                Assert.Matches(new Regex("<span class=AEMPdate [^>]*>\\d+ days ago</span>"), cards);
                // VideosOnly with fullscreen=1 opens the file in the top window and shows no
                // titles.
                string videos = page.Render("PlaylistTemplate=VideosOnly", "--query", "fullscreen=1");
                Assert.Contains("<div onclick=\"window.top.location.href='/sites/media/Videos/intro.wmv'\" class=AEMPitem", videos);
                Assert.DoesNotContain("AEMPitemtitle", videos);
            }
        }

        [Fact]
        public void TemplateFieldsGroupsAndDates()
        {
            using (WebPartPage page = new WebPartPage()) {
                // [short] gives the date alone. A field holding an image address becomes a link,
                // and /groupby writes a heading each time the category changes. That gives
                // Product, General, Product, not one heading per category.
                string html = page.Render("ListName=Videos", "ShowPlaylist=true", "MovieName=clip.mp4", "PlaylistTemplate={Category}: {Modified}[short] {Thumbnail}/groupby=Category");
                Assert.Contains(">Product Clip</a><br/>Product: 5/4/2026 <a class=AEMPlink href='/sites/media/SiteAssets/clip.jpg' target=_blank> Product Clip</a></td>", html);
                Assert.Equal(new[] { "Product", "General", "Product" }, Regex.Matches(html, "<strong>([^<]*)</strong>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
                string verbose = page.Render("PlaylistTemplate={Modified}[verbose]");
                // [verbose] gives days ago; with no format the field shows date and time.
                Assert.Matches(new Regex(">Introduction</a><br/>\\d+ days ago</td>"), verbose);
                string full = page.Render("PlaylistTemplate={Modified}");
                Assert.Contains(">Introduction</a><br/>4/2/2026 8:00 AM</td>", full);
            }
        }

        [Fact]
        public void ThumbnailsFromTheColumnOrFromYouTube()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Videos", "ShowPlaylist=true", "MovieName=clip.mp4", "ThumbnailImageColumn=Thumbnail", "ThumbnailWidth=120");
                Assert.Contains("<div class=AEMPthumbnail style='padding:2px'><a style='font-size:14px' href=\"JavaScript:setQTplayer1('/sites/media/Videos/clip.mp4',0);\"><img src='/sites/media/SiteAssets/clip.jpg' width=120 border=0 title='Play video..' /></a></div>", html);
                string links = page.Render("ListName=Links", "MovieName=", "ThumbnailImageColumn=2");
                // On a Links list the YouTube picture comes from img.youtube.com, with the
                // ThumbnailImageColumn value 2 as the image name.
                Assert.Contains("<img src='https://img.youtube.com/vi/dQw4w9WgXcQ/2.jpg' width=120", links);
                Assert.Contains("href=\"JavaScript:setYTplayer1('https://www.youtube.com/embed/dQw4w9WgXcQ?version=3',0);\"", links);
                // A Vimeo item passes only the video number to its setter.
                Assert.Contains("href=\"JavaScript:setVimeoplayer1('76979871',1);\"", links);
            }
        }

        [Fact]
        public void NewIconMarksRecentlyModifiedItems()
        {
            using (WebPartPage page = new WebPartPage()) {
                const string icon = "&nbsp;<span class='ms-newdocument-iconouter'><img class='ms-newdocument-icon' src='/_layouts/15/images/spcommon.png?rev=40' alt='new' title='new'></span>";
                // Without AE_NewFlag no item is marked. With the flag, newflagcolumn=Created makes
                // Created decide, so Promotion is not marked.
                Assert.DoesNotContain(icon, page.Render("ListName=Videos", "ShowPlaylist=true"));
                Assert.Contains("Product Clip" + icon, page.Render("--setting", "AE_NewFlag=100000"));
                string byCreated = page.Render("Options=newflag=100000|newflagcolumn=Created");
                Assert.Contains("Introduction" + icon, byCreated);
                Assert.DoesNotContain("Promotion" + icon, byCreated);
            }
        }

        [Fact]
        public void RatingsAndLikesPerItem()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Videos", "ShowPlaylist=true", "ShowLikes=true", "Options=rating=1");
                Assert.Contains("<script language='javascript' src='/_layouts/15/images/CybeVel/AELikes.js'></script>", html);
                // The rating frame gets the list and the item's id, and a site from the query with
                // %27 for the apostrophe.
                Assert.Contains("<iframe style='position:absolute' width='175' height='30' src='../_layouts/CybeVel/AERatingControl.aspx?IsDlg=1&list=Videos&item=2'", html);
                Assert.Matches(new Regex("onclick='AELikePage\\(102,\"http://sp.contoso.test/sites/media\",\"[0-9a-f-]{36}\",2\\)' ID='LikeButton102'"), html);
                Assert.Contains("SP.SOD.registerSod('reputation.js', '/_layouts/15/reputation.js');", html);
                // With build 14 the likes script is left out.
                Assert.DoesNotContain("AELikes.js", page.Render("--build", "14.0.7015.1000"));
                Assert.Contains("src='../_layouts/CybeVel/AERatingControl.aspx?IsDlg=1&list=Videos&site=http://sp.contoso.test/sites/media/it%27s&item=2'", page.Render("--query", "site=http://sp.contoso.test/sites/media/it's"));
            }
        }

        [Fact]
        public void PlayAllQueuesTheVideos()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html5 = page.Render("ListName=Videos", "MovieName=top", "UseHtml5Player=true", "LoopVideo=true", "Options=playall=1");
                // playall queues only the three files the HTML5 player can play. The ended handler
                // moves on and wraps to 0 when ii reaches videoCount. LoopVideo is not put on the
                // video tag, because the script does the looping.
                Assert.Contains("var videoCount = 3;", html5);
                Assert.Contains("videos[0]='/sites/media/Videos/clip.mp4';videos[1]='/sites/media/Videos/Training/lesson1.mp4';videos[2]='/sites/media/Videos/teaser.webm';", html5);
                Assert.Matches(new Regex("document.getElementById\\('AEHtml5Video\\d+'\\).addEventListener\\('ended',AEmyHandler,false\\);"), html5);
                Assert.Contains("  if (ii == videoCount) ii = 0;", html5);
                Assert.DoesNotContain(" loop", Regex.Match(html5, "<video[^>]*>").Value);
                string youtube = page.Render("ListName=Links", "UseHtml5Player=false", "LoopVideo=false", "AutoPlay=true");
                // For YouTube the first video is embedded and the rest go in its playlist
                // parameter.
                Assert.Contains("src='https://www.youtube.com/embed/dQw4w9WgXcQ?playlist=M7lc1UVf-VE&autoplay=1'", youtube);
            }
        }

        [Fact]
        public void PicksTheTopARandomOrTheWeeklyItem()
        {
            using (WebPartPage page = new WebPartPage()) {
                string[] titles = { "Product Clip", "Introduction", "User Guide", "Promotion", "Lesson One", "Teaser" };
                // "top" takes the first item, "random" any item, and "weekly" the same item on
                // every call within a week.
                Assert.Contains(">Product Clip</span>", page.Render("ListName=Videos", "MovieName=top"));
                Assert.Contains(Regex.Match(page.Render("MovieName=random"), "class=AEMPtitle[^>]*>([^<]*)").Groups[1].Value, titles);
                string week = Regex.Match(page.Render("MovieName=weekly"), "class=AEMPtitle[^>]*>([^<]*)").Groups[1].Value;
                Assert.Contains(week, titles);
                Assert.Equal(week, Regex.Match(page.Render("MovieName=weekly"), "class=AEMPtitle[^>]*>([^<]*)").Groups[1].Value);
                // weekoffset=7 moves one item on and wraps around. If the week's item is Teaser,
                // index 5, the next is (5+1)%6 = 0, Product Clip.
                string next = Regex.Match(page.Render("Options=weekoffset=7"), "class=AEMPtitle[^>]*>([^<]*)").Groups[1].Value;
                Assert.Equal(titles[(System.Array.IndexOf(titles, week) + 1) % titles.Length], next);
                // A random pick for the HTML5 player comes only from the files it can play.
                string random = page.Render("Options=", "ShowPlaylist=true", "MovieName=random", "UseHtml5Player=true");
                Assert.Matches(new Regex("<video [^>]*><source src='/sites/media/Videos/(clip.mp4|Training/lesson1.mp4|teaser.webm)'>"), random);
            }
        }
    }
}
