using System.Web.UI;

// the images and the Flash player that the web part serves through WebResource.axd
[assembly: WebResource("CybeVel.play.gif", "image/gif")]
[assembly: WebResource("CybeVel.new.gif", "image/gif")]
[assembly: WebResource("CybeVel.MediaPlayer.swf", "application/x-shockwave-flash")]
