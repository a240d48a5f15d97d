/*
 * Renders a fixed, read-only information panel in the web part editor, with a title, a credit
 * link, a version line, a details link and an optional licence line. It edits no properties, so
 * syncing and applying changes do nothing.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace CybeVel
{
    public class MyEditor : EditorPart
    {
        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("&nbsp;Media Player Web Part");
            writer.Write("<br>&nbsp;&copy; 2023 <a" +
                " href='http://www.contoso-labs.example/sharepoint'" +
                " title='Contoso Labs Sharepoint Homepage'>" +
                "CONTOSO LABS</a>");
            writer.Write("<br><span style='color:gray'>&nbsp;Version 2.0.61</span>");
            writer.Write("&nbsp;<a href='http://www.contoso-labs.example/apps/page.asp?Q=5747' target=_blank>(Details..)</a>");
            // The green licence line is written only when DalneNix.licenseInfo is non-empty.
            if (DalneNix.licenseInfo != "")
                writer.Write("<br/>&nbsp;<font color=green>" + DalneNix.licenseInfo + "</font>");
        }

        public override void SyncChanges() {}
        /// <summary>
        /// Returning true reports success, since this editor has no values to apply.
        /// </summary>
        public override bool ApplyChanges() { return true;}
    }

}
