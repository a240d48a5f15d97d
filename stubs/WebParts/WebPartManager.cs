// Stand-in for the web part manager of ASP.NET, which Mono's System.Web lacks. It is compiled into the
// web part's assembly only where the framework lacks it, and is internal so that nothing outside sees
// a clash. As on every SharePoint page there is a manager; it is in edit mode while the page is.
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace System.Web.UI.WebControls.WebParts
{
    internal class WebPartDisplayMode
    {
        readonly string name;
        internal WebPartDisplayMode(string name) { this.name = name; }
        public override string ToString() { return name; }
    }

    internal class WebPartManager
    {
        public static readonly WebPartDisplayMode BrowseDisplayMode = new WebPartDisplayMode("Browse");
        public static readonly WebPartDisplayMode EditDisplayMode = new WebPartDisplayMode("Edit");

        public static WebPartManager GetCurrentWebPartManager(Page page)
        {
            return new WebPartManager();
        }

        public WebPartDisplayMode DisplayMode {
            get { return SPContext.Current.FormContext.FormMode == SPControlMode.Edit ? EditDisplayMode : BrowseDisplayMode; }
        }
    }
}
