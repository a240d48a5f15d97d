using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace CybeVel.Tests
{
    // The 30-day evaluation and the keys that the code rejects. No key here passes the check.
    public class LicenceTests
    {
        const string Evaluation = "<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5747'><font color=#cc0000>Evaluation Version</font></a></b>";

        static void Installed(WebPartPage page, int daysAgo)
        {
            Directory.CreateDirectory(page.AppDir);
            File.WriteAllText(Path.Combine(page.AppDir, "personalization.txt"),
                "InstallDate=" + DateTime.Now.AddDays(-daysAgo).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\n");
        }

        [Fact]
        public void EvaluationRunsThirtyDaysFromTheFirstView()
        {
            using (WebPartPage page = new WebPartPage()) {
                Installed(page, 30);
                string last = page.Render("ListName=Videos", "MovieName=clip.mp4", "--edit");
                Assert.Contains("<font color=green>30 day Evaluation period: 0 days left</font>", last);
                Assert.Contains("<PARAM name=\"src\" value=\"/sites/media/Videos/clip.mp4\">", last);
                Installed(page, 31);
                string expired = page.Render("ListName=Videos", "MovieName=clip.mp4", "--edit");
                Assert.Contains("</script>\n<br>30 day Evaluation period has expired!" + Evaluation, expired);
                Assert.DoesNotContain("<OBJECT", expired);
                Assert.DoesNotContain("<font color=green>", expired);
            }
        }

        [Fact]
        public void RejectedKeysSayWhyAndPlayNothing()
        {
            using (WebPartPage page = new WebPartPage()) {
                Assert.Contains("</script>\n<br>Invalid License Key" + Evaluation, page.Render("ListName=Videos", "MovieName=clip.mp4", "LicenseKey=AEMP-2-5-30000-1-0"));
                Assert.Contains("</script>\n<br>License Key Error" + Evaluation, page.Render("LicenseKey=AEMP-2-x"));
                Assert.Contains("</script>\n<br>No valid SP 2019 License Key" + Evaluation, page.Render("LicenseKey=AEMP-2-1-100-1-0"));
                Assert.Contains("</script>\n<br>No valid SP 2016 License Key" + Evaluation, page.Render("LicenseKey=AEMP-2-1-100-1-0", "--build", "16.0.4351.1000"));
                Assert.Contains("</script>\n<br>License Key Error" + Evaluation, page.Render("LicenseKey=", "--setting", "AEWB=AEWB-1"));
                string setting = page.Render("--setting", "AEMP=AEMP-2-5-30000-1-0", "--edit");
                Assert.Contains("</script>\n<br>Invalid License Key" + Evaluation, setting);
                Assert.DoesNotContain("<font color=green>", setting);
            }
        }

        [Fact]
        public void GalleryWithoutAKeyPlaysAndShowsTheEvaluationBox()
        {
            using (WebPartPage page = new WebPartPage()) {
                string html = page.Render("ListName=Videos", "MovieName=clip.mp4", "--query", "wp=1");
                Assert.Contains("<source src='/sites/media/Videos/clip.mp4'>", html);
                Assert.Contains("<div style='clear:both;font-size:12px;line-height:17px;box-sizing:border-box;width:100%;margin-top:6px;background:#eee;padding:8px'><a href='http://www.vendor.example/apps/page.asp?Q=5747' target=_blank><font color=#c00>Evaluation Version</font></a>", html);
                string key = page.Render("--query", "wp=1&lk=AEMP-2-x");
                Assert.Contains("</script>\n<br>License Key Error<div style='clear:both;", key);
                Assert.Contains("<source src='/sites/media/Videos/clip.mp4'>", key);
            }
        }
    }
}
