using System;
using System.ComponentModel;
using System.Data;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint ;
using System.IO;
using System.Configuration;

namespace CybeVel {

    public class DalneNix : System.Web.UI.WebControls.WebParts.WebPart {
        protected string _SiteName = "";
        protected string _ListName = "";
        protected string _ViewName = "";
        protected string _MovieName = "";
        protected int _PlayerWidth = 320;
        protected int _PlayerHeight = 280;
        protected bool _SetTitle = true;
        protected bool _ShowLikes = false;
        protected bool _HideMovieOnStart = false;
        protected bool _ShowPlaylist = false;
        protected string _PlaylistTemplate = "";
        protected bool _UseHtml5Player = false;
        protected bool _UseQuickTimePlayer = false;
        protected bool _UseFlvPlayer = false;
        protected bool _UseWindowsMediaPlayer = false;
        protected bool _AutoPlay = false;
        protected bool _ShowFirstFrame = false;
        protected bool _LoopVideo = false;
        protected bool _CenterPlayer = false;
        protected string _DefaultImage = "";
        protected string _ShowPopup = "";
        protected string _ThumbnailImageColumn = "";
        protected int _ThumbnailWidth = 96 ;
        protected string _Options = "";
        protected string _LicenseKey = "";

        protected System.DateTime _InstallDate;

        protected string Output = "";
        private string lic = "";
        public static string licenseInfo = "";
        private bool trace = false ;
        private bool sandbox = false;
        private int SPVersion = 0;
        private string dmp = "";

        private bool disabled = false;

        private bool wpEditMode = false;

        private string splashImage = "";

        private bool pagingPostback = false;

        private bool isTile = false;
        private bool isSPFx = false;

        private IWebPartRow myProvider ;
        private DataRowView myDRV ;

        private HtmlInputHidden tbox;
        
        ////////CONNECTIONS////////
        //Recieve connection
        private string myConnField = null;
        private IWebPartField myFieldProvider;

        private static int playerInstanceCounter = 0;

        [LocalizedWebDescriptionAttribute("PropDescSiteName", "AEMP")]
        [Personalizable]
		[LocalizedWebDisplayNameAttribute("PropDispSiteName", "AEMP")]
        [WebBrowsable(true)]
		public string SiteName {
			get { return _SiteName; }
            set { _SiteName = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescListName", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispListName", "AEMP")]
		public string ListName {
			get { return _ListName; }
            set { _ListName = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescViewName", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispViewName", "AEMP")]
		public string ViewName {
			get { return _ViewName; }
            set { _ViewName = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescMovieName", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispMovieName", "AEMP")]
		public string MovieName {
			get { return _MovieName; }
            set { _MovieName = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescPlayerWidth", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispPlayerWidth", "AEMP")]
		public int PlayerWidth {
			get { return _PlayerWidth; }
			set { _PlayerWidth = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescPlayerHeight", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispPlayerHeight", "AEMP")]
		public int PlayerHeight {
			get { return _PlayerHeight; }
			set { _PlayerHeight = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescSetTitle", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispSetTitle", "AEMP")]
		public bool SetTitle {
			get { return _SetTitle; }
			set { _SetTitle = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[WebDisplayName("Show Likes")]
		[WebDescription("optionally display the Likes for each video")]
		public bool ShowLikes {
			get { return _ShowLikes; }
			set { _ShowLikes = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescHideMovieOnStart", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispHideMovieOnStart", "AEMP")]
		public bool HideMovieOnStart {
			get { return _HideMovieOnStart; }
			set { _HideMovieOnStart = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescShowPlaylist", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispShowPlaylist", "AEMP")]
		public bool ShowPlaylist {
			get { return _ShowPlaylist; }
			set { _ShowPlaylist = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescPlaylistTemplate", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispPlaylistTemplate", "AEMP")]
		public string PlaylistTemplate {
			get { return _PlaylistTemplate; }
			set { _PlaylistTemplate = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
        [WebDisplayName("Use HTML5 player")]
		[WebDescription("Use the HTML5 video player to play back the videos")]
		public bool UseHtml5Player {
			get { return _UseHtml5Player; }
			set { _UseHtml5Player = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescUseQuickTimePlayer", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispUseQuickTimePlayer", "AEMP")]
		public bool UseQuickTimePlayer {
			get { return _UseQuickTimePlayer; }
			set { _UseQuickTimePlayer = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescUseFlvPlayer", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispUseFlvPlayer", "AEMP")]
		public bool UseFlvPlayer {
			get { return _UseFlvPlayer; }
			set { _UseFlvPlayer = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescUseWindowsMediaPlayer", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispUseWindowsMediaPlayer", "AEMP")]
		public bool UseWindowsMediaPlayer {
			get { return _UseWindowsMediaPlayer; }
			set { _UseWindowsMediaPlayer = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescAutoPlay", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispAutoPlay", "AEMP")]
		public bool AutoPlay {
			get { return _AutoPlay; }
			set { _AutoPlay = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescShowFirstFrame", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispShowFirstFrame", "AEMP")]
		public bool ShowFirstFrame {
			get { return _ShowFirstFrame; }
			set { _ShowFirstFrame = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescLoopVideo", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispLoopVideo", "AEMP")]
		public bool LoopVideo {
			get { return _LoopVideo; }
			set { _LoopVideo = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescCenterPlayer", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispCenterPlayer", "AEMP")]
		public bool CenterPlayer {
			get { return _CenterPlayer; }
			set { _CenterPlayer = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescDefaultImage", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispDefaultImage", "AEMP")]
		public string DefaultImage {
			get { return _DefaultImage; }
			set { _DefaultImage = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescShowPopup", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispShowPopup", "AEMP")]
		public string ShowPopup {
			get { return _ShowPopup; }
			set { _ShowPopup = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescThumbnailImageColumn", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispThumbnailImageColumn", "AEMP")]
		public string ThumbnailImageColumn {
			get { return _ThumbnailImageColumn; }
			set { _ThumbnailImageColumn = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescThumbnailWidth", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispThumbnailWidth", "AEMP")]
		public int ThumbnailWidth {
			get { return _ThumbnailWidth; }
			set { _ThumbnailWidth = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescOptions", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispOptions", "AEMP")]
		public string Options {
			get { return _Options; }
			set { _Options = value; }
		}

        [Personalizable]
        [WebBrowsable(true)]
		[LocalizedWebDescriptionAttribute("PropDescLicenseKey", "AEMP")]
		[LocalizedWebDisplayNameAttribute("PropDispLicenseKey", "AEMP")]
		public string LicenseKey {
			get { return _LicenseKey; }
			set { _LicenseKey = value; }
		}

        /// <summary>
        /// Not shown in the tool pane. It is set on first render and starts the 30-day evaluation.
        /// </summary>
        [Personalizable]
        [WebBrowsable(false)]
        [WebDisplayName("Install Date")]
		public DateTime InstallDate
		{
			get { return _InstallDate; }
			set { _InstallDate = value; }
		}

        void ReceiveField(object objField) {
            if (trace) dmp += "<li>ReceiveField";
            // DBNull and null values are ignored, so the previous value is kept.
            if (objField != null  && !(objField is DBNull)){
                myConnField = objField.ToString();

                if (trace) dmp = dmp + "<li>Data received via field connection=" + myConnField;
            }
        }
        [ConnectionConsumer("Field", "MyFieldConsumer")]
        public void SetConnectionInterface(IWebPartField fieldProvider) {
            myFieldProvider = fieldProvider;
            // The provider is asked for its value as soon as the connection is set; ReceiveField
            // stores it.
            fieldProvider.GetFieldValue(new FieldCallback(ReceiveField));
            dmp += "<li>FieldConsumer is connected";
        }

        // Row Consumer
        private void GetRowData(object rowData) {
            // The cast throws if the provider supplies anything other than a DataRowView.
            myDRV = (DataRowView)rowData;
        }               

	    /////////// Editor Parts /////////////////
        public override EditorPartCollection CreateEditorParts()
        {
            ArrayList editors = new ArrayList();
            MyEditor editor = new MyEditor();
            // The editor ID is derived from the part's ID to stay unique per part on the page.
            editor.ID = this.ID + "_editorPart";
            editors.Add(editor);
            return new EditorPartCollection(editors);
        }


        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            // The same disable check runs in CreateChildControls, which also sets the flag
            // RenderContents reads.
            if (this.Page.Request.QueryString["AEdisabled"] == "1" || this.Title.EndsWith("/disabled")) return;

            dmp += "<li><b>OnLoad</b>";

            // OnLoad sets the version before CreateChildControls tests it for the likes script.
            SPVersion = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion.Major;
            string ua = (HttpContext.Current.Request.UserAgent ?? "").ToLower();
            dmp += "<br>UA=" + ua;

            isSPFx = (!string.IsNullOrEmpty(this.Page.Request.QueryString["ifr"]));
            // Inside the SPFx frame no compatibility meta tag is added.
            if (isSPFx) return;

            // Below major version 15 the HTML5 option forces IE10 mode unless the browser is
            // Chrome or "IE10=0" is in the options. YouTube movies always force it.
            if ((SPVersion <= 14 && _Options.Contains("html5=1") && !ua.Contains("chrome/") && !_Options.Contains("IE10=0")) || _MovieName.Contains("youtu")) {
                dmp += "<br>setting IE10 Mode..";
                HtmlMeta uam = new HtmlMeta();
                uam.HttpEquiv = "X-UA-Compatible";
                uam.Content = "IE=10";
                // X-UA-Compatible has to come first in the head to take effect, hence position 0.
                this.Page.Header.Controls.AddAt(0,uam); 
            }
        }

        protected override void CreateChildControls() {
            if (this.Page.Request.QueryString["AEdisabled"] == "1" || this.Title.EndsWith("/disabled")) {
                disabled = true;
                return;
            }
            // Query string tracing works only in edit form mode; the "trace=1" option can also
            // enable it at render time.
            trace = (HttpContext.Current.Request.QueryString["aetrace"] != null && Microsoft.SharePoint.SPContext.Current.FormContext.FormMode == Microsoft.SharePoint.WebControls.SPControlMode.Edit);

            dmp += "<li><b>CREATECHILDCONTROLS</b>";
    
            base.CreateChildControls();
            // The hidden field keeps the last connected URL in view state across postbacks.
            tbox = new HtmlInputHidden();
            tbox.EnableViewState = true;
            Controls.Add(tbox);

            CssClass = "DalneNix AEWebpart";

            if (SPVersion >= 15 && _ShowLikes) {
                string AEScriptPath = "/_layouts/15/images/CybeVel/AELikes.js";
			    // Registration is keyed by the script path, so several instances on a page add it
			    // once.
			    if (!this.Page.ClientScript.IsClientScriptBlockRegistered(AEScriptPath)) {
				    string str1 = string.Format("<script language='javascript' src='{0}'></script>", AEScriptPath);
                    this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), AEScriptPath, str1);
                }
            }

            if (this.Page.IsPostBack) {
                string evarg = HttpContext.Current.Request["__EVENTARGUMENT"];
                dmp += "<br>EventArg=" + evarg;
                dmp += "<br>EventTar=" + HttpContext.Current.Request["__EVENTTARGET"];
                if (evarg.StartsWith("AEMPSplash")) {
                    // The upload callback posts back an argument beginning with "AEMPSplash". A
                    // fixed 21 characters are skipped and the rest is cut at the first double
                    // quote. OnPreRender then stores the result as DefaultImage.
                    splashImage = evarg.Substring(21);
                    int ff0 = splashImage.IndexOf("\"");
                    if (ff0 > 0) splashImage = splashImage.Substring(0,ff0);
                    dmp += "<br>Splash Image=" + splashImage;
                }
                else if (evarg.StartsWith("Page")) {
                    // A paging postback keeps the query string's video and autoplay values from
                    // overriding the current selection.
                    pagingPostback = true;
                    dmp += "<br>Paging Postback..";
                }
            }
        }

        protected override void OnPreRender(EventArgs e) {
            // Gallery mode ("wp" in the query string) skips the connection fetch and all
            // personalization writes.
            isTile = (this.Page.Request.QueryString["wp"] != null);
            if (disabled || isTile) return;

            dmp += "<li><b>PRERENDER</b>";

            SPVersion =  Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion.Major;

            // The provider is asked here so myDRV is filled before RenderContents reads it.
            if (myProvider != null) myProvider.GetRowData(new RowCallback(GetRowData));

            bool isPersonalized = false;
            try {
                System.Web.UI.WebControls.WebParts.WebPartManager wpmr = System.Web.UI.WebControls.WebParts.WebPartManager.GetCurrentWebPartManager(this.Page);
                isPersonalized = (wpmr != null);
                if (isPersonalized) {
                    // Edit mode comes from either the web part display mode or the SharePoint form
                    // mode.
                    if (wpmr.DisplayMode == System.Web.UI.WebControls.WebParts.WebPartManager.EditDisplayMode || Microsoft.SharePoint.SPContext.Current.FormContext.FormMode == Microsoft.SharePoint.WebControls.SPControlMode.Edit) wpEditMode = true;
                    dmp += "<li>DisplayMode=" + wpmr.DisplayMode + "<li>FormMode=" + Microsoft.SharePoint.SPContext.Current.FormContext.FormMode + "|" + wpEditMode;
                }
            }
            catch (Exception ex) {
                Output += "Web Part Manager:" + ex.Message;
            }

            try {
                // The first render stamps the install date and persists it only when a
                // WebPartManager exists. A failure to save is caught and only traced.
                if (_InstallDate == DateTime.MinValue)
			    {
				    _InstallDate = DateTime.Now;
				    if (isPersonalized) SetPersonalizationDirty();
			    }

                // A splash image chosen through the upload dialog becomes the saved default image.
                if (!string.IsNullOrEmpty(splashImage))
                {
                    DefaultImage = splashImage;
                    if (isPersonalized) SetPersonalizationDirty();
                }

                // Upgrade name
                if (this.Title == "AE Media Player") {
                    this.Title = "Media Player";
                    if (isPersonalized) SetPersonalizationDirty();
                }
            }
            catch (Exception ex) {
                dmp += "Personalization:" + ex.Message;
            }
        }        

	    [ConnectionConsumer("RowProvider")]
	    public void SetConnectionInterface(IWebPartRow provider) { 
            myProvider = provider;
	    }


        // a URL that the request may set, its quotes and angle brackets percent-encoded for attributes and scripts
        private static string urlParm(string url) {
            return url.Replace("'","%27").Replace("\"","%22").Replace("<","%3C").Replace(">","%3E");
        }

        /// <summary>
        /// Returns the fallback when the setting is missing or empty.
        /// </summary>
        private string appSettingParms(string param, string varname) {
            string sp = ConfigurationSettings.AppSettings[param];
            if (string.IsNullOrEmpty(sp)) {
                return varname;
            } else {
                return sp;
            }
        }        

        protected override void RenderContents(System.Web.UI.HtmlTextWriter writer) {
            if (disabled) return;

			dmp += "<li><b>RENDER</b>";

            bool isGallery = (HttpContext.Current.Request.QueryString["wp"] != null);

            string ss = "";
            if (HttpContext.Current.Request.IsSecureConnection) ss = "s";
		    string aesl = ConfigurationSettings.AppSettings["AESSL"];
		    if (!string.IsNullOrEmpty(aesl)) ss = "s";

            bool sslok = ss != "" && ConfigurationSettings.AppSettings["AEMP_SSL"] != "0";

            bool play_all = false;
            string cellpos = "top";

            string playercss = "";
            string tdcss = "";
            string css = "";
            string fs = "";
            bool iframe = false;
            bool absflag = false;
            bool absurl = false;
            // Gallery mode always starts in HTML5 mode; the html5 option can still turn it off.
            bool useHtml5 = _UseHtml5Player || isGallery;
            string urlmap = "";
            bool rating = false;
            int fulltrace = 0;
            string header = "";
            string footer = "";
            string noposts = "";
            string more = "(read more)";
            int maxwords = 0;
            string target = "";
            string detailurl = "";
            string title = "Caption";
            string template = "";
            string body = "Description";
            int newflag = 3;
            string newmod = ConfigurationSettings.AppSettings["AE_NewFlag"];
            // The app setting sets the default "new" age in days, and the newflag option overrides
            // it.
            if (!string.IsNullOrEmpty(newmod)) newflag = int.Parse(newmod);
            string cs = "Modified";
            bool hidecontrols = ConfigurationSettings.AppSettings["AEMP_HideControls"] == "1";
            bool showcontrols = true;
            bool relatedvids = false;
            string playlisttitle = ConfigurationSettings.AppSettings["AEMP_Playlist"];
            string playlisttitlestyle = ConfigurationSettings.AppSettings["AEMP_PlaylistCaption"];
            string playliststyle = ConfigurationSettings.AppSettings["AEMP_PlaylistStyle"];
            string playlistitemstyle = ConfigurationSettings.AppSettings["AEMP_PlaylistItemStyle"];
            string flashvars = ConfigurationSettings.AppSettings["AEMP_FLVFlashVars"];
            string thumbnailstyle = "padding:2px";
            string cc = "";
            bool ccf = false;
            string ectitle = "";
            string ecvol = "";
            bool ecmute = false;
            string popupwidth = _PlayerWidth.ToString();
            string popupheight = _PlayerHeight.ToString();
            string cl = "";
            int weekOffset = 0;

            string eff = _Options;
            // In gallery mode the options come HTML-encoded from the query string instead of the
            // property.
            if (isGallery && HttpContext.Current.Request.QueryString["options"] != null) eff = HttpUtility.HtmlEncode(HttpContext.Current.Request.QueryString["options"]); 

            // Options are "key=value" pairs separated by "|". Keys ignore case and a later
            // duplicate wins. A token without "=", or with "=" first, is a key with an empty
            // value. Numeric options throw FormatException on non-numbers, and nothing here
            // catches it.
            foreach (var ff in eff.Split('|'))
            {
                string key = ff;
                string value = "";
                int ff1 = key.IndexOf("=");
                if (ff1 > 0)
                {
                    value = key.Substring(ff1 + 1);
                    key = key.Substring(0, ff1);
                }
                switch (key.ToLower())
                {
                    case "textposition":
                        cellpos = value;
                        break;
                    case "textcss":
                        css = value;
                        break;
                    case "thumbnailposition":
                        tdcss = value;
                        break;
                    case "playerdescription":
                        playercss = value;
                        break;
                    case "iframe":
                        iframe = (value == "1");
                        break;
                    case "useencodedabsurl":
                        absflag = (value == "1");
                        break;
                    case "absoluteurl":
                        absurl = (value == "1");
                        break;
                    case "urlmap":
                        urlmap = value;
                        break;
                    case "html5":
                        useHtml5 = (value == "1");
                        break;
                    case "rating":
                        rating = (value == "1");
                        break;
                    case "header":
                        header = value;
                        break;
                    case "footer":
                        footer = value;
                        break;
                    case "playall":
                        play_all = (value == "1");
                        break;
                    case "noposts":
                        noposts = value;
                        break;
                    case "more":
                        more = value;
                        break;
                    case "maxwords":
                        maxwords = Int32.Parse(value);
                        break;
                    case "target":
                        target = value;
                        break;
                    case "detailurl":
                        detailurl = value;
                        break;
                    case "videocaption":
                        title = value;
                        break;
                    case "template":
                        template = value;
                        break;
                    case "body":
                        body = value;
                        break;
                    case "newflag":
                        newflag = Int32.Parse(value);
                        break;
                    case "newflagcolumn":
                        cs = value;
                        break;
                    case "css":
                        fs = value;
                        break;
                    case "trace":
                        // Tracing through options works only when they come from the property, not
                        // from the query string.
                        trace = (value == "1" && eff == _Options);
                        break;
                    case "fulltrace":
                        fulltrace = Int32.Parse(value);
                        break;
                    case "disabled":
                        disabled = (value == "1");
                        // Disabling through options writes nothing at all, not even the header,
                        // footer or license notice.
                        if (disabled) return;
                        break;
                    case "hidecontrols":
                        hidecontrols = (value == "1");
                        break;
                    case "showcontrols":
                        showcontrols = (value == "1");
                        break;
                    case "relatedvideos":
                        // "relatedvideos=0" sets this flag, which appends rel=0 to YouTube URLs.
                        relatedvids = (value == "0");
                        break;
                    case "playlisttitle":
                        playlisttitle = value;
                        break;
                    case "playlisttitlestyle":
                        playlisttitlestyle = value;
                        break;
                    case "playliststyle":
                        playliststyle = value;
                        break;
                    case "playlistitemstyle":
                        playlistitemstyle = value;
                        break;
                    case "flashvars":
                        flashvars = value;
                        break;
                    case "thumbnailstyle":
                        thumbnailstyle = value;
                        break;
                    case "cc":
                        cc = value;
                        ccf = true;
                        break;
                    case "title":
                        ectitle = value;
                        break;
                    case "volume":
                        ecvol = value;
                        break;
                    case "popupwidth":
                        popupwidth = value;
                        break;
                    case "popupheight":
                        popupheight = value;
                        break;
                    case "muted":
                        ecmute = (value == "1");
                        break;
                    case "controlslist":
                        cl = value;
                        break;
                    case "https":
                        if (value == "1")
                        {
                            ss = "s";
                            // The https option recomputes sslok, so the AEMP_SSL app setting still
                            // applies.
                            sslok = ss != "" && ConfigurationSettings.AppSettings["AEMP_SSL"] != "0";
                        }
                        else if (value == "0")
                        {
                            ss = "";
                            sslok = false;
                        }
                        break;
                    case "weekoffset":
                        weekOffset = Int32.Parse(value);
                        break;
                }
                dmp += "<li>Option " + key + "=" + value;
            }

            string site = _SiteName;
            string list = _ListName;
            string view = _ViewName;
            string movie = _MovieName;
            bool autoPlay = _AutoPlay;
            if (string.IsNullOrEmpty(movie)) movie = appSettingParms("AEMP_MovieName",movie);

            // The short query names win over the AEMP-prefixed ones.
            if (HttpContext.Current.Request.QueryString["site"]  != null) site = HttpContext.Current.Request.QueryString["site"]; else if (HttpContext.Current.Request.QueryString["AEMPSitename"] != null) site = HttpContext.Current.Request.QueryString["AEMPSitename"]; 
            if (HttpContext.Current.Request.QueryString["list"]  != null) list = HttpContext.Current.Request.QueryString["list"]; else if (HttpContext.Current.Request.QueryString["AEMPListname"] != null) list = HttpContext.Current.Request.QueryString["AEMPListname"]; 
            if (HttpContext.Current.Request.QueryString["view"]  != null) view = HttpContext.Current.Request.QueryString["view"]; else if (HttpContext.Current.Request.QueryString["AEMPViewname"] != null) view = HttpContext.Current.Request.QueryString["AEMPViewname"]; 
            // Video and autoplay from the query string are ignored on paging postbacks.
            if (HttpContext.Current.Request.QueryString["video"] != null && !pagingPostback) movie = HttpContext.Current.Request.QueryString["video"]; else if (HttpContext.Current.Request.QueryString["AEMPFilename"] != null && !pagingPostback) movie = HttpContext.Current.Request.QueryString["AEMPFilename"];
            if (HttpContext.Current.Request.QueryString["autoplay"] != null && !pagingPostback) autoPlay = (HttpContext.Current.Request.QueryString["autoplay"] == "1");
            
            string thumbnailimage = _ThumbnailImageColumn;
            if (HttpContext.Current.Request.QueryString["thumbnail"] != null) thumbnailimage = HttpContext.Current.Request.QueryString["thumbnail"];

            bool streamItemId = false;
            // "{ID}" takes the movie from AEMPItemID, and ID overrides it when both are present.
            if (movie == "{ID}") {
                if (HttpContext.Current.Request.QueryString["AEMPItemID"] != null) movie = HttpContext.Current.Request.QueryString["AEMPItemID"]; 
                if (HttpContext.Current.Request.QueryString["ID"] != null) movie = HttpContext.Current.Request.QueryString["ID"]; 
                if (trace) dmp += "<li>Movie ID=" + movie;
                streamItemId = true;
            }
            if (trace) dmp += "<li>MovieName=" + movie;
            if (trace) dmp += "<li>SP Version=" + SPVersion;

            string cult = System.Globalization.CultureInfo.CurrentUICulture.Name;
            int lcid = System.Globalization.CultureInfo.CurrentUICulture.LCID;
            if (trace) dmp += "<li>Locale Culture=" + lcid + ";" + cult;

            // "top", "random" and "weekly" are modes rather than names, so movie is cleared for
            // them.
            bool top = (movie == "top");
            if (top) movie = "";
            bool random = (movie == "random");
            if (random) movie = "";
            bool weekly = (movie == "weekly");
            if (weekly) movie = "";
            string movieUrl = urlParm(movie);
            string captext = "";
            string captid = "";
            string arr = "";

            string ap = "false";
            if (autoPlay) ap = "true";
            string bgimage = _DefaultImage;
            // "{name}" tokens in the splash image take query string values, percent-encoded like
            // other URLs.
            if (bgimage.Contains("{")) {
                foreach (string ff in HttpContext.Current.Request.QueryString) {
                    bgimage = bgimage.Replace("{" + ff + "}",urlParm(HttpContext.Current.Request.QueryString[ff]));
                }
                if (trace) dmp += "<li>Splash Image=" + bgimage;
            }

            string ImagesFolder = "";
            if (SPVersion < 15) {
                ImagesFolder = "/_layouts/images/";
            } else if (SPVersion >= 15) {
                ImagesFolder = "/_layouts/15/images/";
            }
 
            playerInstanceCounter++;
            // The counter is static, so every instance and every request in the process share it.
            // The two-digit suffix keeps element ids and script function names apart only between
            // renders fewer than 100 increments apart. Example: the 237th render gets pc 37,
            // giving "AEYtubePlayer37", "AEHtml5Video37", "setQTplayer37" and so on.
            int pc = playerInstanceCounter % 100;
            string wmPlayerId = "DalneNix" + pc;
            string ytPlayerId = "AEYtubePlayer" + pc;
            string qtPlayerId = "AEQuickPlayer" + pc;
            string html5VideoId = "AEHtml5Video" + pc;
            string html5TrackId = "AEHtml5Track" + pc;
            string flashPlayerId = "AEFlashPlayer" + pc;
            string silverlightPlayerId = "AESilvrPlayer" + pc;
            string preziPlayerId = "AEPreziPlayer" + pc;
            string vimeoPlayerId = "AEVimeoPlayer" + pc;
            string iframePlayerId = "AEIframPlayer" + pc;
            string youkuPlayerId = "AEYoukuPlayer" + pc;

            string firstmovie = "";
            bool itubed = false;
            bool iyouku = false;
            bool cpdf = false;
            bool ivmeoed = false;
            bool ikalturaed = false;
            int connStatus = 0;
            ArrayList cup = new ArrayList();
            int cv = 0;
            string sslSite = "";
            string ip_site = "";
            string ytplaylist = "";
            string videoScript = "";
            string detailpage = "";
            string capdt = "";
            bool isprg = (_ShowPopup == "playlist");
            string appw = SPContext.Current.Web.Url + "/_layouts/CybeVel/AEVideo.aspx?movie=";
            string useqt = "";
            // Later flags override earlier ones, so HTML5 beats FLV, which beats QuickTime, which
            // beats Windows Media.
            if (_UseWindowsMediaPlayer) useqt = "&useMediaPayer=1";
            if (_UseQuickTimePlayer) useqt = "&useQuickTime=1";
            if (_UseFlvPlayer) useqt = "&useFlv=1";
            if (useHtml5) {
                useqt = "&useHtml5=1";
                if (!string.IsNullOrEmpty(cl)) {
                    useqt += "&controlsList=" + cl;
                    // The controls list is passed raw to the popup URL and then turned into a
                    // video attribute.
                    cl = " controlsList='" + cl +"'";
                }
            }
            // Like-counter ids start at pc * 100 and grow by one per playlist item. pc 37 yields
            // LikeCount3701, LikeCount3702 and so on. A playlist with more than 99 items runs into
            // the range of instance 38.
            int cdid = pc * 100;

            string rlid = "";
            string ua = (HttpContext.Current.Request.UserAgent ?? "").ToLower();
            string uai = HttpContext.Current.Request.QueryString["useragent"];
            // The "useragent" query parameter replaces the browser's string and is not lowercased.
            if (!string.IsNullOrEmpty(uai)) ua = uai;
            bool isMobile = (ua.Contains("iphone") || ua.Contains("ipod") || ua.Contains("ipad"));
            // iOS, Android, mobile IE, Edge and HTML5 mode all use the HTML5 video element.
            bool jsplay = (isMobile || useHtml5 || ua.Contains("android") || ua.Contains("iemobile") || ua.Contains("edg/"));
            if (trace) dmp += "<li>ua=" + ua +"|" + useHtml5 + "|" + isMobile;

            // Auto-Play option
            if (!string.IsNullOrEmpty(movie) && autoPlay) {
			    if (ConfigurationSettings.AppSettings["AEMP_PlayOnce"] == "1") {
				    string moviename="AEMP_PlayOnce";
                    string pluginid = "";
                    if (!string.IsNullOrEmpty(this.ID)) {
                        pluginid = this.ID;
                        if (trace) dmp += "<li>WebPartID=" + pluginid;
                        int hk = 16;
                        // The cookie name is "AEMP_PlayOnce" plus up to 16 characters of the web
                        // part ID, taken from index 2. A 40-character ID contributes characters 2
                        // to 17 and a 10-character ID its last 8. An ID of two characters or fewer
                        // adds nothing, so such parts share one cookie.
                        if (pluginid.Length < 18) hk = pluginid.Length-2;
                        if (hk > 0)  moviename += pluginid.Substring(2,hk);
                    }
                    if (trace) dmp += "<li>Cookie Name=" + moviename;
				    try {
					    HttpCookie moviecookie = HttpContext.Current.Request.Cookies[moviename];
					    if (moviecookie != null) {
						    DateTime mcv = DateTime.Parse(moviecookie.Values["Created"]);
						    if (trace) dmp += "<li>Cookie Created on=" + mcv;
						    if (trace) dmp += "<li>Cookie Value=" + moviecookie.Values["Autoplay"];
						    // Only the Autoplay flag suppresses playback; Created is parsed and
						    // traced only. A malformed Created value throws into the catch before
						    // the flag is read.
						    if (moviecookie.Values["Autoplay"] == "1") ap = "false";
					    }
				    }
				    catch (Exception ex) {
					    if (trace) dmp += "<li>Cookie Read Error:" + ex.Message;
				    }
				    // opens window for this duration to play the video
				    HttpCookie moviecookie1 = new HttpCookie(moviename);
				    moviecookie1.Values["Autoplay"] = "1";
				    // Every autoplay render rewrites the cookie with a fresh one-day expiry.
				    // Autoplay therefore stays suppressed until a day passes without such a visit.
				    moviecookie1.Values["Created"] = DateTime.Now.AddSeconds(5).ToString();
				    moviecookie1.Expires = DateTime.Now.AddDays(1);
				    HttpContext.Current.Response.Cookies.Add(moviecookie1);
				
				    try {
					    // The session flag blocks a second autoplay within the session even when
					    // the browser refuses the cookie. Reading Session throws when session
					    // state is unavailable, and the catch leaves the cookie check as the only
					    // guard.
					    if (HttpContext.Current.Session[moviename] != null) {
						    if ((int)HttpContext.Current.Session[moviename] == 1)
						    {
							    ap = "false";
							    if (trace) dmp += "<li>Session Cookie: already played..";
						    }
					    }
					    HttpContext.Current.Session[moviename] = 1;
				    }
				    catch (Exception ex) {
					    if (trace) dmp += "<li>Session Cookie error:" + ex.Message;
				    }
			    }
            }

            string template1 = _PlaylistTemplate;
            if (HttpContext.Current.Request.QueryString["template"] != null) template1 = HttpContext.Current.Request.QueryString["template"];

            int showtitle = 0;
            bool floaty = false;
            string floatgroup = "";
            bool nbutton = true;
            bool notitle = true;
            string background = "";
            bool tiles = false;
            bool cards = false;
            bool videosOnly = false;
            bool fscr = false;

            int ta = _ThumbnailWidth;
            if (HttpContext.Current.Request.QueryString["width"] != null) ta = Int32.Parse(HttpContext.Current.Request.QueryString["width"]);
            int tah = _PlayerHeight;
            if (HttpContext.Current.Request.QueryString["height"] != null) tah = Int32.Parse(HttpContext.Current.Request.QueryString["height"]);

            // Template prefixes set the layout code used at the end. 1 (">") and 2 (">>") put the
            // playlist right of the player, 4 ("<<") puts it left, 3 (tiles or any plain template)
            // and 0 put it below. 2 and 4 also add a heading above the list.
            if (template1.StartsWith(">")) {
                template1 = template1.Substring(1);
                showtitle = 1;
                if (template1.StartsWith(">")) {
                    template1 = template1.Substring(1);
                    showtitle = 2;
                }
            } else if (template1.StartsWith("<<")) {
                template1 = template1.Substring(2);
                showtitle = 4;
            } else if (template1.StartsWith("~")) {
                template1 = template1.Substring(1);
                tiles = true;
                showtitle=3;
            } else if (template1 == "Cards") {
                cards = true;
                tiles = true;
                showtitle=3;
                template1 = "{Description}</p><span class=AEMPdate style='position:absolute;bottom:5px;left:5px;display:inline-block'>{Modified}[verbose]";
                if (lcid == 1031) template1 = "{Beschreibung}</p><span class=AEMPdate style='position:absolute;bottom:5px;left:5px;display:inline-block'>{Geändert}[verbose]";
                isprg = true;
                nbutton = false;
                if (maxwords == 0) maxwords = 12;
                if (isGallery) ta = 175;
            } else if (template1.ToLower() == "videosonly") {
                cards = true;
                videosOnly = true;
                tiles = true;
                showtitle=3;
                template1 = "";
                isprg = true;
                fscr = (HttpContext.Current.Request.QueryString["fullscreen"] == "1");
                nbutton = false;
            } else if (!string.IsNullOrEmpty(template1)) {
                showtitle = 3;
            }
            int cellheight = tah;
            if (isGallery && HttpContext.Current.Request.QueryString["scrollbars"] != null){
                cellheight = Int32.Parse(HttpContext.Current.Request.QueryString["scrollbars"]);
                floaty = true;
            } else if (template1.StartsWith("|")) {
                template1 = template1.Substring(1);
                floaty = true;
            }
            // Everything after "/groupby=" up to the end becomes the column name and is cut off.
            // So "/nobutton" and "/notitle" must come before it:
            // "{Title}/nobutton/groupby=Category" groups by "Category". The offset 9 is the length
            // of "/groupby=".
            if (template1.Contains("/groupby=")) {// {Link?title={Title}|height=50|width=50/groupby=custom-column} 
                int tms = template1.IndexOf("/groupby");
                floatgroup= template1.Substring(tms + 9);
                if (trace) dmp += "<li>Playlist GroupBy=" + floatgroup;
                template1 = template1.Remove(tms);
            }
            if (template1.Contains("/nobutton")) {
                nbutton = false;
                template1 = template1.Replace("/nobutton","");
            }
            if (template1.Contains("/notitle") || tiles) {
                notitle = false;
                template1 = template1.Replace("/notitle","");
            }

            int cb = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion.Build;
            if (trace) dmp += "<li>Build=" + cb;
            int status = 0;

            // Lookup order is the LicenseKey property, then the AEMP and AEWB app settings, then
            // the license file.
            string lk = _LicenseKey;
            if (string.IsNullOrEmpty(lk)) lk = ConfigurationSettings.AppSettings["AEMP"];
            if (string.IsNullOrEmpty(lk)) lk = ConfigurationSettings.AppSettings["AEWB"];
            if (string.IsNullOrEmpty(lk)) {
                try{
                    // The license file sits in the Features folder next to the layouts folder of
                    // the hive that matches the major version.
                    string ld = HttpContext.Current.Server.MapPath("~\\_layouts");
                    if (SPVersion == 15) ld = ld.Replace("\\14","\\15"); else if (SPVersion == 16) ld = ld.Replace("\\14","\\16");
                    if (trace) dmp += "<li>Feature Folder=" + ld;
                    int fff = ld.LastIndexOf("\\");
                    string lf = ld.Substring(0,fff) + "\\Features\\CybeVel\\License.txt";
                    if (trace) dmp += "<br>LicFile=" + lf;
                    StreamReader lr = new StreamReader(lf);
                    lk = lr.ReadToEnd();
                    if (trace) dmp += "<br>LicKey=[" + lk + "]";
                    lr.Close();
                }
                catch (Exception ex) {
                    if (trace) dmp += "<li>License File Read Error:" + ex.Message;
                }
            }
            // show license info on first screen
            if (string.IsNullOrEmpty(lk) && isGallery) lk = HttpContext.Current.Request.QueryString["lk"];

            if (string.IsNullOrEmpty(lk)) {
                if (!isGallery) {
                    //30 day evaluation
                    TimeSpan idays = DateTime.Now - _InstallDate;
                    // On day 30 the evaluation is still valid, with 0 days left.
                    if (idays.Days > 30) {
                        lic = "30 day Evaluation period has expired!";
                    } else {
                        status=4;
                        licenseInfo = "30 day Evaluation period: " + (30-idays.Days) + " days left";
                    }
                }
            } else { 
                try {
                    licenseInfo = "";
                    lic = "Invalid License Key";
                    string[] kk = lk.Split('-');
                    // && binds tighter than ||, so AEWB keys skip the second-field check. A key
                    // with fewer than six fields throws into the catch below.
                    if (kk[0] == "AEMP" && kk[1] == "2" || kk[0] == "AEWB") {
                        int oo_n = Int32.Parse(kk[2]);
                        int oo_v = Int32.Parse(kk[3]);
                        int oo_l = Int32.Parse(kk[4]);
                        // Keys below the version-specific thresholds of the fourth field are
                        // refused on major version 16 unless their fifth field is 11.
                        if (SPVersion == 16 && cb > 10000 && oo_v < 28130 && oo_l != 11) {
                            lic = "No valid SP 2019 License Key";
                        } else if (SPVersion == 16 && oo_v < 27254 && oo_l != 11) {
                            lic = "No valid SP 2016 License Key";
                        } else {
                            // The sixth field must equal (third + fourth) mod 99. The fourth field
                            // is the last valid day counted from the key epoch.
                            int kc = (oo_n + oo_v)%99;
                            if (kc==Int32.Parse(kk[5]) ) {
                                // License Key -> check for expiration
                                DateTime keyEpoch = new DateTime(1951,10,17);
                                TimeSpan delta = DateTime.Now - keyEpoch;
                                int days = delta.Days;
                                if (days <= oo_v) {
                                    lic = "";
                                    status=4;
                                    // A fifth field of 11 marks an evaluation key and shows its
                                    // remaining days.
                                    if (oo_l == 11) lic = "Evaluation copy:" + (oo_v-days) + " days left";
                                } else {
                                    lic = "Trial License has expired!";
                                }
                            }
                        }
                    }
                } catch {
                    lic = "License Key Error";
                }
            }
                
            // Without a valid license outside gallery mode, no list is read and no player is
            // rendered; only the notice is appended.
            if (status==0 && !isGallery) {
                lic += "<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5747'><font color=#cc0000>Evaluation Version</font></a></b> (&copy; 2023 <a href='http://www.vendor.example'>VENDOR AG</a>)";
            } else {
                // BEGIN CONNECT
                if (myProvider != null) {
                    connStatus = 1;
                    if (trace) dmp += "<li>Webpart is connected..";
                    PropertyDescriptorCollection props=myProvider.Schema;
                    if (props != null && props.Count>0) {
                        if (myDRV != null) {
                            if (trace) {
                                dmp += "<li>Row selected..";
                                dmp += "<li>ViewState=" + tbox.Value + "|postback=" + this.Page.IsPostBack;
                            }

                            connStatus=2;

                            // Schema descriptors are matched to row cells by position. This relies
                            // on the provider's schema order matching its row's column order.
                            int j = 0;
                            string sv = "";
                            bool isFolder = false;
                            foreach (PropertyDescriptor pd in props) {
                                if (myDRV.Row[j] != null && !(myDRV.Row[j] is DBNull)) {
                                    if (trace) dmp += "<br>- " + j + ":<b>" + pd.DisplayName +"</b>|" + pd.Name + "=<font color=green>" + myDRV.Row[j].ToString() + "</font>";
                                    if (pd.Name == "DocUrl") {
                                        movieUrl = myDRV.Row[j].ToString();
                                    } else if (pd.Name == "Title") {
                                        captext = myDRV.Row[j].ToString();
                                    } else if (pd.Name == "ContentType") {
                                        isFolder = true;
                                    } else if (pd.DisplayName=="URL"){
                                        movieUrl = myDRV.Row[j].ToString();
                                        int ikkb = movieUrl.IndexOf(",");
                                        if (ikkb>= 0) movieUrl = movieUrl.Substring(0,ikkb);
                                        sv = movieUrl;
                                    } else if (pd.DisplayName=="Description") {
                                        captid = myDRV.Row[j].ToString();
                                    } else if (pd.DisplayName=="ListName") {
                                        list = myDRV.Row[j].ToString();
                                        // A ListName, ViewName or MovieName column turns the row
                                        // into parameters. connStatus drops back to 0, so the list
                                        // query below runs with these values instead of playing a
                                        // URL from the row.
                                        connStatus=0;
                                    } else if (pd.DisplayName=="ViewName") {
                                        view = myDRV.Row[j].ToString();
                                        connStatus=0;
                                    } else if (pd.DisplayName=="MovieName") {
                                        movie = myDRV.Row[j].ToString();
                                        connStatus=0;
                                    }
                                }
                                j++;
                            }
        
                            // When the row has a ContentType column, the URL column value wins
                            // over DocUrl whatever their order.
                            if (isFolder && !string.IsNullOrEmpty(sv)) movieUrl = sv;

                            if (!string.IsNullOrEmpty(movieUrl)) {
                                // The hidden field carries the last connected URL across
                                // postbacks. Posting back the same row therefore does not autoplay
                                // it again.
                                if (this.Page.IsPostBack && tbox.Value == movieUrl) ap = "false";

                                if (trace) dmp += "<li>setting ViewState=" + movieUrl + "|" + ap;
                                tbox.Value = movieUrl;
                            }

                            // Child controls, including the hidden field, are written only while a
                            // row supplies a URL directly.
                            if (connStatus>0) {
                                // Child controls are created if needed before they are written.
                                this.EnsureChildControls();
                                this.RenderChildren(writer);                            
                            }
                        }
                    }
                }

                // The "playlist=1" query parameter forces playlist mode.
                bool useHtml5_playlist = _ShowPlaylist;
                if (HttpContext.Current.Request.QueryString["playlist"] == "1") useHtml5_playlist = true;

                if (connStatus == 0) {

                    // shortened records whether ss1 was created here from an absolute URL, which
                    // decides whether it is disposed.
                    SPSite ss1=null;
                    SPWeb web1=null ;
                    bool shortened = false;
                    try {
                        // Use a different site
                        if (!string.IsNullOrEmpty(site)) {
                            if (trace) dmp += "<li>SiteName=" + site;

                            // shortened URL , e.g. http://shorturl/Likes
                            if (site.StartsWith("http")) {
                                shortened = true;
                                ss1 = new SPSite(site);
                                web1 = ss1.OpenWeb();
                            } else {
                                ss1 = SPContext.Current.Site;
                                web1 = ss1.OpenWeb(site);
                            }
                        } else {
                            ss1 = SPContext.Current.Site;
                            web1 = SPContext.Current.Web;
                        }

                        ip_site = ss1.Url;
                        sslSite = ss1.ServerRelativeUrl;
                        if (trace) dmp += "<li>SiteUrl=" + ip_site;
                        if (!string.IsNullOrEmpty(list)){
                            SPList l1 = null;
                            SPListItemCollection col1 = null;
                            try {
                                if (trace) dmp += "<li>ConnectionValue=" + myConnField;
                                // "[filter]" in the list name takes the value received through the
                                // field connection. Without a received value the token is removed.
                                if (list.Contains("[filter]")) list = list.Replace("[filter]",myConnField);
                                string[] ll = list.Split('/');
                                if (trace) dmp += "<li>ListName=" + ll[0] + "<li>WebUrl=" + web1.Url;

                                l1 = web1.Lists[ll[0]];

				    			SPListTemplateType ltype = l1.BaseTemplate;
                                if (trace) dmp += "<li>ListType=" + (int) ltype;

                                string intLList = l1.RootFolder.Name;
                                if (trace) dmp += "<li>InternalListName=" + intLList;

                                bool vLibView = (ltype == SPListTemplateType.Links);
                                bool LibView = (ltype == SPListTemplateType.DocumentLibrary);
                                // Asset libraries and Site Assets count as video libraries only
                                // from major version 15.
                                bool vidLib = (SPVersion > 14 && (ltype == SPListTemplateType.AssetLibrary || intLList == "SiteAssets"));
                                if (vidLib && isGallery) thumbnailimage = "Preview Image URL";

                                // The display form URL is the base of detail links; "?ID=" is
                                // appended per item unless a detail URL column supplies one.
                                detailpage = web1.Url + "/" + l1.Forms[PAGETYPE.PAGE_DISPLAYFORM].Url;
                                rlid = l1.ID.ToString();
                                // "[name]" tokens in the view name take query string values. If
                                // any token stays unresolved, the view is dropped and the whole
                                // list is read.
                                if (view.Contains("[")) {
                                    foreach (string ff in HttpContext.Current.Request.QueryString) {
                                        view = view.Replace("[" + ff + "]",HttpContext.Current.Request.QueryString[ff]);
                                    }
                                    if (view.Contains("[")) {
                                        view = "";
                                    }
                                }
                                if (!string.IsNullOrEmpty(view) && !list.Contains("/")) {
                                    if (trace) dmp += "<li>View=" + view;
                                    try{
                                        SPView v = l1.Views[view];
                                        if (vidLib) {
                                            // Extra fields are added to the view query because the
                                            // view may not include them and they are read later by
                                            // name.
                                            SPQuery spq = new SPQuery(v);
                                            spq.ViewFields = spq.ViewFields + "<FieldRef Name='VideoSetExternalLink' />";
                                            spq.ViewFields = spq.ViewFields + "<FieldRef Name='VideoSetDefaultEncoding' />";
                                            spq.ViewFields = spq.ViewFields + "<FieldRef Name='EncodedAbsThumbnailUrl' />";
                                            col1 = l1.GetItems(spq);
                                        } else if (LibView) {
                                          SPQuery spq = new SPQuery(v);
                                          spq.ViewFields = spq.ViewFields + "<FieldRef Name='EncodedAbsUrl' />";
                                          col1 = l1.GetItems(spq);
                                        } else {
                                            col1 = l1.GetItems(v);
                                        }
                                    }
                                    catch {
                                        string emsg = Microsoft.SharePoint.Utilities.SPUtility.GetLocalizedString("$Resources:SharepointViewNotFound","AEMP",(uint)System.Globalization.CultureInfo.CurrentUICulture.LCID);
                                        Output += emsg + HttpUtility.HtmlEncode(view);
                                        // The same ownership rule as for the normal exit applies
                                        // before returning early.
                                        if (!string.IsNullOrEmpty(site)) { if (shortened) ss1.Dispose(); web1.Dispose(); }
                                        WriteOutput(writer, header, footer, tiles, fs, isGallery, status);
                                        return;
                                    }
                                } else if (list.Contains("/")) {
                                    try{
                                        if (trace) dmp += "<li>Folder=" + list ;
                                        SPFolder f1 = null;
                                        // With site "/", the folder is found by case-insensitive
                                        // name among the list's folders and fetched by its
                                        // position. Otherwise the whole "List/Folder" string is
                                        // resolved relative to web1.
                                        if (site=="/") {
                                            int fc=0;
                                            bool ffound = false;
                                            foreach (SPListItem i in l1.Folders) {
                                                if (i.Name.ToLower() == ll[1].ToLower()) {
                                                    ffound = true;
                                                    break;
                                                }
                                                fc++;
                                            } 
                                            if (ffound) f1 = l1.Folders[fc].Folder;
                                        } else {
                                            f1 = web1.GetFolder(list);
                                        }
                                        SPQuery q1 = null;
                                        if (!string.IsNullOrEmpty(view)) {
                                            SPView v = l1.Views[view];
                                            q1 = new SPQuery(v);
                                        }
                                        else {
                                            q1 = new SPQuery();
                                        }
                                        q1.Folder = f1;
                                        if (trace) dmp += "<li>List=" + ll[0] ;
                                        col1 = l1.GetItems(q1);
                                    }
                                    catch (Exception ex2) {
                                        Output += "<br>Folder " + HttpUtility.HtmlEncode(list) + ":" +ex2.Message;
                                    }
                                } else {
                                    col1 = l1.Items;
                                }
                                // The title's internal name is the default caption column; the
                                // "title" option overrides it.
                                string capinn = l1.Fields[SPBuiltInFieldId.Title].InternalName;
                                if (trace) dmp += "<li>Title Internal Name=" + capinn;
                                if (!string.IsNullOrEmpty(ectitle)) capinn = ectitle;

                                bool afilter = false;
                                if (!string.IsNullOrEmpty(detailurl)) afilter = l1.Fields.ContainsField(detailurl);
                                bool tfilter = false;
                                if (!string.IsNullOrEmpty(title)) tfilter = l1.Fields.ContainsField(title);
                                bool dfilter = l1.Fields.ContainsField(body);
                                if (trace) dmp += "<li>Description column:" + body + "=" + dfilter;

                                // Localized columns are looked up as "Title_" plus the UI culture
                                // name, for example "Title_de-DE", and likewise for the
                                // description column.
                                string lto = "Title_" + cult;
                                string ltf = body + "_" + cult;
                                bool ltt = false;
                                bool ltd = false;
                                try{
                                    ltt = l1.Fields.ContainsField(lto);
                                    ltd = l1.Fields.ContainsField(ltf);
                                } catch (Exception ex) {
                                    if (trace) dmp += "<li>Local Title/Description Error: " + ex.Message;
                                }

                                // "{filter}" as the movie name takes the connected field value.
                                // With none received, movie is null and the single-file search is
                                // skipped.
                                if (movie == "{filter}") movie = myConnField;
                                if (!string.IsNullOrEmpty(movie) && !useHtml5_playlist) {
                                    string filter = "";
                                    movieUrl = "";
                                    string isdl = "";
                                    bool idl = false;
                                    // "Lookup=Column" compares this list's lookup column ID with
                                    // the ID query parameter. "Lookup=List:Column" instead reads
                                    // the item with that ID from another list of the current web
                                    // and compares its lookup ID with each item's ID. Lookup
                                    // values have the form "id;#text", and only the part before
                                    // ";#" is compared.
                                    if (movie.StartsWith("Lookup=")) {
                                        isdl = movie.Replace("Lookup=","");
                                        if (trace) dmp += "<li>Lookup=" + isdl;
                                    }
                                    foreach (SPListItem i in col1) {
                                        int movieId;
                                        bool isId = int.TryParse(movie, out movieId);
                                        if (isId) {
                                            // A numeric movie name is matched against item IDs.
                                            // Any other name is matched against the file name part
                                            // of FileRef, ignoring case. The first match ends the
                                            // search.
                                            filter = i["ID"].ToString();
                                            if (trace) dmp += "<li>Item ID=" + filter;
                                        } else if (!string.IsNullOrEmpty(isdl)) {
                                            string queryId = HttpContext.Current.Request.QueryString["ID"];  
                                            int qk; int.TryParse(queryId, out qk); 
                                            if (isdl.Contains(":")) {
                                                int iq = isdl.IndexOf(":");
                                                string iql = isdl.Substring(0,iq);
                                                string iqc = isdl.Substring(iq+1);
                                                if (trace) dmp += "<li>List/Column=" + iql + "|" + iqc;
                                                try {
                                                    SPListItem iqq = SPContext.Current.Web.Lists[iql].GetItemById(qk);
                                                    if (iqq[iqc] != null) {
                                                        filter = iqq[iqc].ToString();
                                                        iq = filter.IndexOf(";#");
                                                        if (iq>0) {
                                                            string iqv = filter.Substring(0,iq);
                                                            if (trace) dmp += "<li>ID=" + iqv;
                                                            if (iqv == i.ID.ToString()) idl = true;
                                                        }
                                                    }
                                                } catch (Exception iqex) {
                                                    Output += "<br>Lookup Error:" + iqex.Message;
                                                }
                                            } else {
                                                filter = i[isdl].ToString();
                                                if (trace) dmp += "<li>Lookup Filename=" + filter;
                                                int bfb1 = filter.IndexOf(";#");
                                                if (bfb1>0) {
                                                    string bfb2 = filter.Substring(0,bfb1);
                                                    if (trace) dmp += "<li>ID=" + bfb2 + "|" + queryId;
                                                    if (bfb2 == queryId) idl = true;
                                                }
                                            }
                                        } else {
                                            filter = i["FileRef"].ToString();
                                            int ijs = filter.LastIndexOf("/");
                                            if (ijs>0) filter = filter.Substring(ijs+1);
                                        }
                                        if (filter.ToLower()== movie.ToLower() || idl) {
                                            if (trace) dmp += "<li>Movie found..";
                                            if (isId) {
                                                if (l1.Fields.ContainsField("URL")) {
                                                    try {
                                                        movieUrl = i["URL"].ToString();
                                                        if (trace) dmp += movieUrl;
                                                        int ikkb = movieUrl.IndexOf(",");
                                                        if (ikkb>= 0) movieUrl = movieUrl.Substring(0,ikkb);
                                                    } catch (Exception fdx) {
                                                        if (trace) dmp += "<li>URL error:" + fdx.Message;
                                                    }
                                                } else {
                                                    movieUrl = i["FileRef"].ToString();
                                                }
                                                if (trace) dmp += "<li>Movie URL (from ID)=" + movieUrl;
                                            } else {
                                                movieUrl = i["FileRef"].ToString();
                                                if (absflag) movieUrl = i["EncodedAbsUrl"].ToString();
                                            }
                                            if (afilter && i[detailurl] != null) {
                                                detailpage = i[detailurl].ToString();
                                                int appwi = detailpage.IndexOf(",");
                                                if (appwi >= 0) detailpage = detailpage.Substring(0,appwi);
                                            } else detailpage = detailpage + "?ID=" + i.ID;
                                            
                                            if (tfilter && i[title] != null) capdt = i[title].ToString();
                                            if (SetTitle) {
                                                try {
                                                    if (l1.Fields.ContainsField(capinn)) {
                                                        if (i[capinn] != null) captext =  i[capinn].ToString();
                                                    } else {
                                                        captext =  i["FileRef"].ToString();
                                                        int aqa1 = captext.LastIndexOf("/");
                                                        if (aqa1>0) captext = captext.Substring(aqa1+1);
                                                    }
                                                    if (dfilter) {
                                                        if (i[body] != null) captid =  i[body].ToString();
                                                    }
                                                }catch (Exception dcaperr) {
                                                    Output += "<br>Title or Description Field Error:" + dcaperr.Message;
                                                }
                                            }
                                            break;
                                        }
                                    }

                                    // When the movie is streamed by item ID, no not-found message
                                    // is shown. For lookups it appears only while tracing.
                                    if (movieUrl == "" && !streamItemId) {
                                        if (string.IsNullOrEmpty(isdl) || trace) {
                                            string lit1 = Microsoft.SharePoint.Utilities.SPUtility.GetLocalizedString("$Resources:MediaFileNotFound","AEMP",(uint)System.Globalization.CultureInfo.CurrentUICulture.LCID);
                                            Output += lit1;
                                        }
                                    } else if (wpEditMode && SPVersion >= 14) {
                                        // Edit default splash image 
                                        string returnUrl=System.Web.HttpContext.Current.Request.Url.AbsoluteUri ; 
                                        string url= Microsoft.SharePoint.SPContext.Current.Web.Url+"/_layouts/RteUploadDialog.aspx?LCID=1033&Dialog=UploadImage&UseDivDialog=true&Source="+returnUrl;
                                        string pd0 = "onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'"+ url+"', title:'Upload Image', dialogReturnValueCallback:AEMPUploadCallback})}tdql1();\" href='#'"; 
                                        Output += "<a " + pd0 + "><img src='/_layouts/images/upfolder.gif' border=0 title='edit..'> Upload Splash Image</a>";
                                    }

                                } else {
                                    // What's new list
                                    int jj = col1.Count;
                                    if (trace) dmp += "<li>ItemCount=" + jj;
                                    if (jj>0) {
                                        if (useHtml5_playlist || play_all) {
                                            if (trace) dmp += "<li><b>PLAYLIST</b>-----";
                                            // eh marks that the default movie must be found among
                                            // the playlist items, so movieUrl is cleared until one
                                            // matches.
                                            bool eh = (!string.IsNullOrEmpty(movie) || top);
                                            if (eh) movieUrl = "";
                                            int fl1 = (int)(ta*0.6);
                                            // The heading is written here only for layouts 0 and
                                            // 3; layouts 2 and 4 add it at the end. "none"
                                            // suppresses it.
                                            if (playlisttitle != "none" && (showtitle == 0 || showtitle == 3 )) {
                                                if (string.IsNullOrEmpty(playlisttitle)) {
                                                    playlisttitle = Microsoft.SharePoint.Utilities.SPUtility.GetLocalizedString("$Resources:Playlist","AEMP",(uint)System.Globalization.CultureInfo.CurrentUICulture.LCID);
                                                    if (playlisttitle.StartsWith("$")) playlisttitle = "Playlist";
                                                }
                                                if (string.IsNullOrEmpty(playlisttitlestyle)) playlisttitlestyle = "font-size:14px;border-bottom:1px solid #aaa;padding-bottom:2px;margin-top:9px;margin-bottom:3px";
                                                if (isGallery) playlisttitlestyle += ";margin-left:4px";
                                                // notitle is true by default; "/notitle" or tiles
                                                // set it false, and only then is the heading left
                                                // out.
                                                if (notitle) {
                                                    arr = "<div class=AEMPplaylistcaption style='" + playlisttitlestyle + "'>" + playlisttitle + "</div>";
                                                } else if (!isGallery) arr = "<p style='height:1px'></p>";
                                            }
                                            if (floaty) arr = arr + "<div style='height:" + cellheight + "px;overflow-y:scroll'>";

                                            if (!tiles) arr = arr + "<table class=AEMPtable style='" + playliststyle + "' cellpadding=2>";
                                            string sectx = "";
                                            string captiant = "";
                                            // In a playlist without a named default movie or
                                            // "top", autoplay is turned off.
                                            if (!eh && !top) ap = "false";
                                            string wurl = "../_layouts/CybeVel/AERatingControl.aspx?IsDlg=1&list=" + list.Replace("'","%27");
                                            if (!string.IsNullOrEmpty(site)) wurl += "&site=" + site.Replace("'","%27"); 
                                            string buts = "";
                                            if(nbutton) {
                                                buts = ConfigurationSettings.AppSettings["AEMP_PlaylistButton"];
                                                if (string.IsNullOrEmpty(buts)) {
                                                    if (SPVersion < 15) {
                                                        buts = this.Page.ClientScript.GetWebResourceUrl(this.GetType(), "CybeVel.play.gif");
                                                    } else if (SPVersion >= 15) {
                                                        buts = "/_layouts/15/images/CybeVel/play.gif";
                                                    }
                                                }
                                                buts = "<img style='margin-top:3px;margin-right:3px' src='" + buts + "' border=0 title='Play video..'>";
                                            }
                                            string newImage = "";

                                            if (SPVersion >=15) {
                                                newImage = "<span class='ms-newdocument-iconouter'><img class='ms-newdocument-icon' src='/_layouts/15/images/spcommon.png?rev=40' alt='new' title='new'></span>";
                                            } else {
                                                newImage = this.Page.ClientScript.GetWebResourceUrl(this.GetType(), "CybeVel.new.gif");
                                                newImage = "<img src='" + newImage + "' border=0>";
                                            }
                                            string jsplrenderer = "";
                                            string lastfg = "";
                                            string ssp = "";
                                            int itn = 0;
                                            bool ohg = false;
                                            bool firstItem = true;
                                            int ic = 0;
                                            ArrayList al = new ArrayList();
                                            try {
                                            foreach (SPListItem i in col1) {
                                                if (fulltrace > 0 && i.ID == fulltrace) {
                                                    foreach(SPField rr in l1.Fields) {
                                                        dmp += "<li><font color=darkgreen>" + rr.InternalName + "|" + rr.Title +"|" + rr.FieldValueType + "</font>";
                                                        try {
                                                            if (i[rr.Title] != null) dmp += "=" + i[rr.Title].ToString();
                                                        }
                                                        catch {
                                                        }
                                                    }
                                                }

                                                captiant = "";
                                                bool vset = false;
                                                string ctype = "";
                                                if (i.Folder != null && !play_all) {
                                                    ssp = "";
                                                    if (trace) dmp += "<br><b>" + i.ID +"</b> Folder=" + i.Folder;
                                                    if (!string.IsNullOrEmpty(view) && !list.Contains("/")) {
                                                        try {                                                            
                                                            if (i["ContentType"] != null) {
                                                                ctype = i["ContentType"].ToString();                                                        
                                                                // get rid of accent in Spanish
                                                                ctype = ctype.Replace("í","i");
                                                                if (trace) dmp += "|Content Type=" + ctype;
                                                            }
                                                        } catch (Exception ex) {
                                                            dmp += "<br>Content Type error:" + ex.Message + "<li>" + ex.StackTrace;
                                                        }
                                                    } else if (i.ContentType != null) {
                                                        ctype = i.ContentType.Name;
                                                        if (trace) dmp += "|Content Type=" + ctype;
                                                    }
                                                    try {
                                                        if (ltype == SPListTemplateType.AssetLibrary && i[body] != null) {
                                                            ssp = i[body].ToString();
                                                            if (trace) dmp += "|" + ssp;
                                                        }
                                                    } catch (Exception ex) {
                                                        dmp += "<br>Folder Description column error:" + ex.Message;
                                                    }
                                                    // Folders are skipped unless they are video sets on
                                                    // major version 15 or later. In play-all mode
                                                    // folders are not filtered at all.
                                                    vset = (SPVersion > 14 && (ctype == "Video" || ctype == "Vídeo"));
                                                    if (!vset) continue;
                                                }
                                                sectx = i["FileRef"].ToString();
                                                if (trace) dmp += "<hr><b>" + i.ID +"</b> " + sectx;

                                                if (ltype == SPListTemplateType.AssetLibrary && (sectx.EndsWith(".jpg") || sectx.EndsWith(".png"))) { // skip thumbnail images of video sets
                                                    continue;
                                                } else {

                                                    int ad = sectx.LastIndexOf("/");
                                                    if (ad>0) sectx = sectx.Substring(ad+1);

                                                    string rscp = sectx;

                                                    try {
                                                        bool iffd = false;
                                                        if (ltt) {
                                                            if (i[lto] != null) {
                                                                sectx = i[lto].ToString();
                                                                iffd = true;
                                                            }
                                                            if (trace) dmp += "<li>Local DisplayName=" + sectx;
                                                        }
                                                        if (l1.Fields.ContainsField(capinn) && !iffd) {
                                                            if (trace) dmp += "<li>DisplayName [" + capinn + "]=";
                                                            if (i[capinn] != null) {
                                                                sectx = i[capinn].ToString();
                                                                if (capinn == "FileDirRef") {
                                                                    int aqa2 = sectx.LastIndexOf("/");
                                                                    if (aqa2>0) sectx = sectx.Substring(aqa2+1);
                                                                }
                                                            } else {
                                                                // A name without a caption value loses its extension
                                                                // only when its first dot is within the last four
                                                                // characters. "clip.mp4" becomes "clip", but
                                                                // "my.clip.mp4" keeps its name (dot at 2, length 11,
                                                                // 2 < 7).
                                                                int aqa = sectx.IndexOf(".");
                                                                if (aqa>0 && aqa >= sectx.Length-4) sectx = sectx.Substring(0,aqa);
                                                                sectx = sectx.Replace("_", " ");
                                                            }
                                                            if (trace) dmp = dmp + sectx + "|" + i.Title;
                                                        }
                                                        // Links-list entries whose caption contains "_.000"
                                                        // take their caption from the description part of
                                                        // the URL value ("url, description").
                                                        if (vLibView && sectx.Contains("_.000") && l1.Fields.ContainsField("URL")) {
                                                            string fa2 = i["URL"].ToString();
                                                            if (!string.IsNullOrEmpty(fa2)) {
                                                                int aqa = fa2.IndexOf(",");
                                                                if (aqa>= 0) sectx = fa2.Substring(aqa+1);
                                                            }
                                                        }
                                                    } catch (Exception ex) {
                                                        Output += "<br>Playlist Error " + capinn + " column:" + ex.Message;
                                                        if (trace) dmp += "<li>" + ex.StackTrace;
                                                    }
                                                    if (dfilter) {
                                                        bool iffd = false;
                                                        try {
                                                            if (ltd) {
                                                                if (trace) dmp += "<li>Local Description=" + ltf;
                                                                if (i[ltf] != null) {
                                                                    captiant =  i[ltf].ToString();
                                                                    if (trace) dmp += "/" + captiant;
                                                                    iffd = true;
                                                                }
                                                            }
                                                            if (!iffd && i[body] != null) {
                                                                captiant =  i[body].ToString();
                                                                if (trace) dmp += "<li>Description=" + captiant;
                                                            }
                                                        }catch (Exception dcerr) {
                                                            Output += "<br>Playlist Error Description column:" + dcerr.Message;
                                                        }
                                                    } else if (vLibView) {
                                                        try {
                                                            if (i["Comments"] != null) captiant = i["Comments"].ToString();
                                                        } catch (Exception dcerr) {
                                                            Output += "<br>Playlist Error Comments column:" + dcerr.Message;
                                                        }
                                                    }

                                                    // handle description of subfolders
                                                    if (string.IsNullOrEmpty(captiant) && ltype == SPListTemplateType.AssetLibrary) captiant = ssp;

                                                    string bs1 = captiant.Replace("\r\n","<br>");
                                                    bs1 = bs1.Replace("\r","<br>");
                                                    bs1 = bs1.Replace("\n","<br>");
                                                    bs1 = bs1.Replace("'","&rsquo;");
                                                    // Line breaks become <br> and apostrophes become
                                                    // &rsquo; because each entry is later written into a
                                                    // single-quoted JavaScript string in the Cap array.
                                                    cup.Add(bs1);
                                                    string fg = sectx;
                                                    if (l1.Fields.ContainsField(cs) && !videosOnly) {
                                                        try {
                                                            if (i[cs] != null) {
                                                                DateTime dt = (DateTime) i[cs];
                                                                TimeSpan delta = DateTime.Now.Subtract(dt);
                                                                if (delta.Days < newflag) {
                                                                    if (tiles) {
                                                                        sectx = sectx + newImage;
                                                                    } else sectx = sectx + "&nbsp;" + newImage;
                                                                }
                                                            }
                                                        }
                                                        catch (Exception cex) {
                                                            Output += "<br>Playlist Error '" + cs + "':" + cex.Message;
                                                        }
                                                    }
                                                    string uu1 = i["FileRef"].ToString();
                                                    // For an absolute site URL the server-relative
                                                    // FileRef is prefixed with it.
                                                    if (site.StartsWith("http")) uu1 = site + uu1;
                                                    try {
                                                        if (vset && i["VideoSetExternalLink"] != null) {
                                                            uu1 = i["VideoSetExternalLink"].ToString();
                                                            if (trace) dmp += "<li>External Link=" + uu1;
                                                            int jij = uu1.IndexOf(",");
                                                            if (jij>= 0) uu1 = uu1.Substring(0,jij);
                                                        } else if (vset && vidLib && i["VideoSetDefaultEncoding"] != null) {
                                                            uu1 = i["VideoSetDefaultEncoding"].ToString();
                                                            if (trace) dmp += "<li>Default Encoding=" + uu1;
                                                            uu1 = uu1.Replace(",,","%2C");
                                                            int jij = uu1.IndexOf(",");
                                                            if (jij>= 0) uu1 = uu1.Substring(0,jij);
                                                        }
                                                    } catch (Exception ex) {
                                                        Output += "<br>Video Asset Error:" + ex.Message;
                                                        if (trace) dmp += "<li>" + ex.StackTrace;
                                                    }
                                                    if (trace) dmp += "<li>FileRef=" + uu1;
                                                    // On iOS devices an HLS column value replaces the
                                                    // file URL, keeping only the part before the first
                                                    // comma.
                                                    if (isMobile && l1.Fields.ContainsField("HLS") && i["HLS"] != null) {
                                                        uu1 = i["HLS"].ToString();
                                                        int jij = uu1.IndexOf(",");
                                                        if (jij>= 0) uu1 = uu1.Substring(0,jij);
                                                        if (eh && !string.IsNullOrEmpty(movie) && !ohg) movieUrl = urlParm(movie);
                                                    } else if ((string.IsNullOrEmpty(uu1) || uu1.EndsWith(".000")) && l1.Fields.ContainsField("URL")) {
                                                        //Adaptive Bitrate roll up web part
                                                        uu1 = i["URL"].ToString();
                                                        int jij = uu1.IndexOf(",");
                                                        if (jij>= 0) uu1 = uu1.Substring(0,jij);
                                                        if (eh && !string.IsNullOrEmpty(movie) && !ohg) movieUrl = urlParm(movie);
                                                    } else if (absflag) {
                                                        uu1 = i["EncodedAbsUrl"].ToString();
                                                    }
                                                    if (sslok) uu1 = uu1.Replace("http://","https://");

                                                    // The default movie is the item whose file name
                                                    // matches the movie name, or for "top" the first
                                                    // item before any row has been rendered.
                                                    if (eh && (rscp.ToLower() == movie.ToLower() || (cv == 0 && top))) {
                                                        movieUrl = uu1;
                                                        if (trace) dmp += "<li>Setting default movie=" + movieUrl;
                                                        // The renderer for the default movie comes from its
                                                        // last four characters. jsplay forces the
                                                        // HTML5/QuickTime path, then mov/mp4/m4v use
                                                        // QuickTime, then PDF, then Flash.
                                                        string lxt = movieUrl.ToLower().Substring(movieUrl.Length-4,4);
                                                        if (jsplay) {
                                                            jsplrenderer = "quicktime";
                                                        } else if (!_UseFlvPlayer && !_UseWindowsMediaPlayer && (lxt == ".mov" || lxt == ".mp4" || lxt == ".m4v" || _UseQuickTimePlayer)) {
                                                            jsplrenderer = "quicktime";
                                                        } else if (lxt == ".pdf" || cpdf) {
                                                            jsplrenderer = "pdf";
                                                        } else if (lxt == ".flv" || lxt == ".f4v" || lxt == ".swf" || _UseFlvPlayer) {
                                                            jsplrenderer = "flv";
                                                        }
                                                    }

                                                    // A numeric movie name selects the item with that
                                                    // ID. ohg stops later items from replacing it.
                                                    if (!string.IsNullOrEmpty(movie) && !ohg) {
                                                        int r;
                                                        if (int.TryParse(movie, out r) && i.ID == r) {
                                                            movieUrl = uu1;
                                                            ohg = true;
                                                            if (trace) dmp += "<li>Selected movie=" + movieUrl;
                                                        }
                                                    }

                                                    if (!string.IsNullOrEmpty(floatgroup)) {
                                                        string fgg = "";
                                                        int ftt = 2;
                                                        if (!string.IsNullOrEmpty(thumbnailimage)) ftt = 3;
                                                        if (i[floatgroup] != null) {
                                                            fgg = i[floatgroup].ToString();
                                                            if (fgg != lastfg) {
                                                                // Each row's style carries a "[pad]" placeholder. A
                                                                // row in the same group clears every placeholder
                                                                // emitted so far, and a new group header turns the
                                                                // remaining ones into bottom padding. So only the
                                                                // last row before a new group gets the extra space;
                                                                // leftovers are cleared after the loop. Groups are
                                                                // contiguous only if the view already sorts by the
                                                                // group column.
                                                                arr = arr.Replace("[pad]","padding-bottom:12px;");
                                                                lastfg = fgg;
                                                                arr += "<tr" ;
                                                                if (cv > 0) arr += " style='border-top:1px solid gray'";
                                                                arr += "><td colspan=" + ftt + " class=AEMPitem style='padding-bottom:5px;" + playlistitemstyle + "' valign=top><strong>" + fgg + "</strong></td></tr>";
                                                            } else {
                                                                arr = arr.Replace("[pad]","");
                                                            }
                                                        }
                                                    }
                                                    try {
                                                        // Items of a content type whose name starts with
                                                        // "Link" play the URL column value instead of the
                                                        // file.
                                                        ctype = i["ContentType"].ToString();
                                                        if (trace) dmp += "<li>Content Type=" + ctype;
                                                        if (ctype.StartsWith("Link")) {
                                                            uu1 = i["URL"].ToString();
                                                            int iqdf = uu1.IndexOf(",");
                                                            if (iqdf>= 0) uu1 = uu1.Substring(0,iqdf);
                                                            if (trace) dmp += "<li>Link URL=" + uu1;
                                                        }
                                                    } catch (Exception ex) {
                                                        if (trace) dmp += "<li>Content Type Access Error:" + ex.Message;
                                                    }

                                                    string fte = "";
                                                    int jit = uu1.LastIndexOf(".");
                                                    if (jit>0) fte = uu1.Substring(jit+1).ToLower();
                                                    bool skip = (fte == "aspx");
                                                    if (trace) dmp += "<li>skip=" + fte;
                                                    if (SPVersion > 14 && ctype == "Video Rendition" && ltype == SPListTemplateType.AssetLibrary && i["VideoSetDefaultEncoding"] == null) skip=true; 
                                                    if (trace) dmp += "/" + skip;
                                                    // In HTML5 mode only mp4, webm, youtu.be and Vimeo
                                                    // links survive. The Microsoft Stream check right
                                                    // after overrides any earlier skip.
                                                    if (!skip && (useHtml5 && fte!="mp4" && fte!="webm" && !fte.StartsWith("be/")) && !uu1.Contains("vimeo.com")) skip = true;
                                                    if (uu1.Contains("microsoftstream.")) skip = false;

                                                    if (trace) dmp += "/" + skip;
                                                    if (!skip) {
                                                        ic++;
                                                        if (trace) dmp += "<li>Video URL=" + uu1;
                                                        // Apostrophes are backslash-escaped because the URL
                                                        // goes inside single-quoted JavaScript call
                                                        // arguments. The escaped form is also what al stores
                                                        // for the random pick.
                                                        uu1 = uu1.Replace("'","\\'");
                                                        al.Add(uu1);
                                                        string embloc = "";
                                                        string apd = "";
                                                        if (isprg) {
                                                            // In popup mode only the ID is kept from a youtu.be
                                                            // link, for thumbnail lookup.
                                                            if (uu1.IndexOf("//youtu.be/") > 0) {
                                                                int hh2 = uu1.LastIndexOf("/");
                                                                apd = uu1.Substring(hh2 + 1);
                                                                if (trace) dmp += "<li>Youtube ID=" + apd;
                                                            }
                                                            if (uu1.Contains("microsoftstream.")) {
                                                                embloc = "onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" +  uu1.Replace(".com/video/",".com/embed/video/") + "', title:'" + fg.Replace("'","") + "', width:'" + popupwidth + "', height:'" + popupheight + "'})}tdql1();\"";
                                                            } else if (fscr) {
                                                                embloc = "onclick=\"window.top.location.href='" + uu1 + "'\"" ;
                                                            } else {
                                                                embloc = "onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + appw + uu1 + useqt + "', title:'" + fg.Replace("'","") + "', width:'" + popupwidth + "', height:'" + popupheight + "'})}tdql1();\"";
                                                            }

                                                            uu1 = "<a class=AEMPlink " + embloc +" href='#'";
                                                        } else if(uu1.IndexOf("www.youtube.com") > 0 || uu1.IndexOf("//youtu.be/") > 0) {
                                                            uu1 = uu1.Replace("//youtu.be/","//www.youtube.com/embed/");
                                                            uu1 = uu1.Replace("/watch?v=","/v/");
                                                            int jkll = uu1.IndexOf("/v/");
                                                            if (jkll > 0) {
                                                                apd = uu1.Substring(jkll + 3);
                                                                jkll = apd.IndexOf("?");
                                                                if (jkll > 0) apd = apd.Substring(0,jkll);
                                                            } else {
                                                                jkll = uu1.IndexOf("/embed/");
                                                                if (jkll > 0) {
                                                                    apd = uu1.Substring(jkll + 7);
                                                                    jkll = apd.IndexOf("/");
                                                                    if (jkll > 0) apd = apd.Substring(0,jkll);
                                                                }
                                                            }
                                                            uu1 = uu1.Replace("/v/","/embed/");
                                                            if (!uu1.Contains("?version=3") && !uu1.Contains("&version=3")) {
                                                                int iug = uu1.IndexOf("&");
                                                                // version=3 goes before the first "&" or is appended
                                                                // as the query. ".../embed/abc" ends as
                                                                // ".../embed/abc?version=3".
                                                                if (iug > 0) uu1 = uu1.Insert(iug,"&version=3"); else  uu1 = uu1 + "?version=3";
                                                            }
                                                            if (relatedvids) uu1 = uu1 + "&rel=0";
                                                           
                                                            uu1 = "<a style='font-size:14px' href=\"JavaScript:setYTplayer" + pc + "('" + uu1 + "'," + cv + ");\"";
                                                            
                                                            itubed = true;
                                                            if (trace) dmp += "<li>YoutubeID=" + apd;
                                                            
                                                            // In play-all mode YouTube items are not rendered as
                                                            // rows and do not advance cv. Only their IDs are
                                                            // collected into one embed playlist: IDs a, b, c
                                                            // give "a?playlist=b,c".
                                                            if (play_all)
                                                            {
                                                                if (itn == 0) {
                                                                    ytplaylist = apd;
                                                                } else if (itn == 1) {
                                                                    ytplaylist += "?playlist=" + apd;
                                                                } else {
                                                                    ytplaylist += "," + apd;
                                                                }
                                                                itn ++;
                                                                continue;
                                                            }
                                                        } else if (uu1.IndexOf("prezi.com/") > 0) {
                                                            int uii = uu1.IndexOf(".com/");
                                                            string pid = uu1.Substring(uii+5);
                                                            uii = pid.IndexOf("/");
                                                            pid = pid.Substring(0,uii);
                                                            uu1 = "<a href=\"JavaScript:setPreziplayer" + pc + "('" + pid + "'," + cv + ");\"";
                                                        } else if (uu1.IndexOf("vimeo.com/") > 0) {
                                                            int uii = uu1.LastIndexOf("/");
                                                            string vid = uu1.Substring(uii+1);
                                                            uu1 = "<a href=\"JavaScript:setVimeoplayer" + pc + "('" + vid + "'," + cv + ");\"";
                                                            ivmeoed = true;
                                                            // Quicktime and Chrome have video issues with Vimeo
                                                            jsplay = false;
                                                            // Turning off jsplay and useHtml5 lasts for the rest
                                                            // of the render. Later items and the main player
                                                            // also avoid the HTML5 video path.
                                                            useHtml5 = false;
                                                        } else if (uu1.IndexOf("youku.com/") > 0) {
                                                            // The Youku ID is the text between "/id_" and "==".
                                                            // If either marker is missing, the link stays the
                                                            // raw URL.
                                                            int uii = uu1.IndexOf("/id_");
                                                            if (uii > 0) {
                                                                string vid = uu1.Substring(uii+4);
                                                                uii = vid.IndexOf("==");
                                                                if (uii > 0) {
                                                                    vid = "http://player.youku.com/player.php/sid/" + vid.Substring(0,uii) + "/v.swf";
                                                                    uu1 = "<a href=\"JavaScript:setYoukuplayer" + pc + "('" + vid + "'," + cv + ");\"";
                                                                }
                                                            }
                                                            iyouku = true;
                                                        } else if (uu1.ToLower().IndexOf("kaltura.com/") > 0) {
                                                            if (autoPlay) uu1 = uu1 + "?flashvars[autoPlay]=true";
                                                            uu1 = "<a href=\"JavaScript:setKalturaPlayer" + pc + "('" + uu1 + "'," + cv + ");\"";
                                                            ikalturaed = true;
                                                        } else if (iframe) {
                                                            uu1 = "<a href=\"JavaScript:setIframeplayer" + pc + "('" + uu1 + "'," + cv + ");\"";
                                                        } else if (_UseQuickTimePlayer || jsplrenderer == "quicktime" || jsplay) {
                                                            if (firstmovie == "") firstmovie = uu1;
                                                            if (play_all) {
                                                                videoScript += "videos[" + cv + "]='" + uu1 + "';";
                                                            }
                                                            uu1 = "<a style='font-size:14px' href=\"JavaScript:setQTplayer" + pc + "('" + uu1 + "'," + cv + ");\"";
                                                            if (trace) dmp += "<li>using QT player";
                                                        } else if (_UseFlvPlayer || jsplrenderer == "flv") {
                                                            string abc = uu1;
                                                            if (uu1.StartsWith("rtmp:")) {
                                                                int whh = uu1.IndexOf("&file=");
                                                                if (whh>0) {
                                                                    abc = uu1.Substring(whh+6);
                                                                    uu1 = uu1.Substring(0,whh);
                                                                }
                                                            }
                                                            uu1 = "<a href=\"JavaScript:setJWplayer" + pc + "('" + abc + "','" + uu1 + "'," + cv + ");\"";
                                                        } else if (uu1.EndsWith(".pdf") || jsplrenderer == "pdf") {
                                                            uu1 = "<a href=\"JavaScript:setPDFplayer" + pc + "('" + uu1 + "'," + cv + ");\"";
                                                            cpdf = true;
                                                        } else {
                                                            uu1 = "<a href=\"JavaScript:setWMplayer" + pc + "('" + uu1 + "'," + cv + ");\"";
                                                        }

                                                        if (tiles) {
                                                            // fl1 is 60% of the thumbnail width, and a tile is
                                                            // twice that (once for videos-only). Width 175 gives
                                                            // fl1 105 and a 210-pixel tile.
                                                            int r3 = fl1*2;
                                                            if (videosOnly) r3 = fl1;
                                                            arr += "<div " + embloc + " class=AEMPitem title='play video..' style='position:relative;cursor:pointer;width:" + ta + "px;float:left;margin-right:10px;margin-bottom:10px;height:" + r3 + "px;" + playlistitemstyle + "'>";
                                                        } else arr = arr + "<tr><td class=AEMPitem style='" + playlistitemstyle + "' valign=top>";
                                                        string szl = "";
                                                        if (!string.IsNullOrEmpty(thumbnailimage)) {
                                                            string oix = thumbnailimage;
                                                            try {
                                                                if (trace) dmp += "<li>Thumbnail|" + oix + "=";
                                                                string hoi = "";
                                                                string boi = "cover";
                                                                // A thumbnail column value of "0" to "3" selects
                                                                // that YouTube still image by number. A YouTube ID
                                                                // with no column value falls back to image 1. itubed
                                                                // stays set for the rest of the loop once any
                                                                // YouTube item has been seen.
                                                                if (itubed || (i[oix] != null || !string.IsNullOrEmpty(apd))) {
                                                                    if (itubed && (oix == "0" || oix == "1" || oix == "2" || oix == "3" )) {
                                                                        hoi = "https://img.youtube.com/vi/" + apd + "/" + oix + ".jpg";
                                                                    } else if (itubed && i[oix] == null ) hoi = "https://img.youtube.com/vi/" + apd + "/1.jpg"; else if (!string.IsNullOrEmpty(apd)  && i[oix] == null ) {
                                                                        hoi = "https://img.youtube.com/vi/" + apd + "/1.jpg";
                                                                        boi = "cover;background-position:center";
                                                                    } else if (i[oix] != null) {
                                                                        hoi = i[oix].ToString();
                                                                        if (trace) dmp += hoi;
                                                                        if (hoi.Contains(";#")) {
                                                                            // A lookup-valued thumbnail ("id;#text") is resolved
                                                                            // to the FileRef of the item it points to in the
                                                                            // lookup list.
                                                                            SPFieldLookup lookupField = (SPFieldLookup)l1.Fields.GetField(oix);
                                                                            Guid lookupListId = new Guid(lookupField.LookupList);
                                                                            SPList lookupList = web1.Lists[lookupListId];
                                                                            if (trace) dmp += "|" + lookupList.Title;
                                                                            int iw = hoi.IndexOf(";#");
                                                                            SPListItem lookupItem = lookupList.GetItemById(Int32.Parse(hoi.Substring(0,iw)));
                                                                            hoi = lookupItem["FileRef"].ToString();
                                                                            if (trace) dmp += "|" + hoi;
                                                                        } else {
                                                                            // A URL field value "url, description" keeps the URL
                                                                            // only. Rich text with an image tag keeps its src:
                                                                            // in `<img alt="x" src="/a.png">` the offset 6 skips
                                                                            // ` src="` and the value ends at the next double
                                                                            // quote.
                                                                            int jxd = hoi.IndexOf(", http");
                                                                            if (jxd>=0) hoi = hoi.Substring(0,jxd); else {
                                                                                jxd = hoi.IndexOf(", ");
                                                                                if (jxd>=0) hoi = hoi.Substring(0,jxd);
                                                                            }
                                                                            jxd = hoi.IndexOf(" src=");
                                                                            if (jxd>0) {
                                                                                int jxk=hoi.IndexOf("\"",jxd+6);
                                                                                hoi = hoi.Substring (jxd+6,jxk-jxd-6);
                                                                            }
                                                                        }
                                                                        if (SPVersion > 14 && ctype == "Audio"  && hoi.EndsWith("icgen.gif")) hoi = "/_layouts/15/images/audiopreview.png";
                                                                    }

                                                                    if (!string.IsNullOrEmpty(hoi) && !tiles) {
                                                                        szl = "<div class=AEMPthumbnail style='" + thumbnailstyle + "'>" + uu1 + ">";
                                                                        szl += "<img src='" + hoi + "' width=" + ta + " border=0 title='Play video..' /></a></div>";
                                                                    }
                                                                    if (firstItem && top) background = hoi;
                                                                }
                                                                if (tiles) {
                                                                    // Spaces are encoded because the URL sits unquoted
                                                                    // inside CSS url().
                                                                    szl = "<div title='play video..' style='width:" + ta + "px;height:" + fl1 + "px;background-color:silver;background-image:url(" + hoi.Replace(" ", "%20") + ");background-size:" + boi + "'></div>";
                                                                }
                                                            } catch (Exception ex) {
                                                                arr = arr + "<br>Thumbnail Image Error:" + ex.Message;
                                                            }
                                                            if (tiles) {
                                                                arr += szl;
                                                                szl = "";
                                                            } else if (string.IsNullOrEmpty(tdcss)) {
                                                                arr = arr + szl + "</td><td class=AEMPitem style='" + playlistitemstyle  + "' valign=top>";
                                                                szl = "";
                                                            } else if (!string.IsNullOrEmpty(szl)) {
                                                                szl = "<td class=AEMPitem style='" + playlistitemstyle  + "' valign=top>" + szl + "</td>";
                                                            }
                                                        }

                                                        string aeratp = "";
                                                        if (rating) {
                                                            int iif = 70;
                                                            // The rating iframe is shorter on major version 15
                                                            // and later.
                                                            if (SPVersion > 14) iif = 30;
                                                            aeratp = "<div id=AEratingcontainer style='width:175px;height:20px;padding-top:3px;padding-left:2px'><iframe style='position:absolute' width='175' height='" + iif + "' src='" + wurl + "&item=" + i.ID +"' frameborder='0' scrolling='no' allowtransparency='true'></iframe></div>";
                                                        }

                                                        if (_ShowLikes) {
                                                            cdid++;
                                                            aeratp += "&nbsp;&nbsp;&nbsp;<span ID='LikeCount" + cdid + "' class='likecount'></span><span onclick='event.stopPropagation();'><a title='like/unlike' href='#' onclick='AELikePage(" + cdid + ",\"" + web1.Url + "\"," + "\"" + rlid + "\"," + i.ID + ")' ID='LikeButton" + cdid + "' class='LikeButton'></a></span>";
                                                        }
                                                        
                                                        if (!videosOnly) {
                                                            if (tiles) {
                                                                arr = arr + "<p class=AEMPbody style='margin-top:0;padding:5px;line-height:15px'>";
                                                            } else arr = arr + uu1 + ">" + buts + "</a></td><td class=AEMPitem style='[pad]" + playlistitemstyle + "' valign=top>" + uu1;

                                                            if (!string.IsNullOrEmpty(template1) || tiles) {
                                                                if (tiles) {
                                                                    arr = arr + "<span class=AEMPitemtitle style='display:inline-block;margin-bottom:6px;font-size:14px'>" + sectx + "</span><br/>";
                                                                } else {
                                                                    arr = arr + ">" + sectx + "</a><br/>";
                                                                }
                                                                string tp = template1;
                                                                // When both markers are present, [verbose] wins
                                                                // because it is checked last.
                                                                int tpl = 1;           // full labels
                                                                if (tp.Contains("[short]")) {
                                                                    tpl = 2;
                                                                    tp = tp.Replace("[short]", "");
                                                                }
                                                                if (tp.Contains("[verbose]")) {
                                                                    tpl = 3;
                                                                    tp = tp.Replace("[verbose]", "");
                                                                }
                                                                foreach (SPField lf in l1.Fields) {
                                                                    try {
                                                                    string tpl1= lf.Title;
                                                                    if (tp.Contains("{" + tpl1 + "}")) {
                                                                        string tpl2 = "";
                                                                        if(tpl1 == "Description") {
                                                                            try {
                                                                                bool iffd = false;
                                                                                if (ltd) {
                                                                                    if (i[ltf] != null) {
                                                                                        tpl2 = i[ltf].ToString();
                                                                                        iffd = true;
                                                                                    }
                                                                                }
                                                                                if (!iffd && i[body] != null) tpl2 = i[body].ToString();
                                                                                if (string.IsNullOrEmpty(tpl2) && ltype == SPListTemplateType.AssetLibrary) tpl2 = ssp;
                                                                                // playlist truncated descriptions
                                                                                if (maxwords > 0) {
                                                                                    // Tags are stripped while line breaks are kept:
                                                                                    // break and paragraph tags are first marked with
                                                                                    // "¬", which becomes <br> again after stripping. Any
                                                                                    // literal "¬" in the text also becomes <br>. With
                                                                                    // maxwords 3, "a b c d" becomes "a b c...".
                                                                                    tpl2 = tpl2.Replace("<br", "¬<br");
                                                                                    tpl2 = tpl2.Replace("<p>", "¬<p>");
                                                                                    tpl2 = tpl2.Replace("<p ", "¬<p");
                                                                                    tpl2 = System.Text.RegularExpressions.Regex.Replace(tpl2, "<[^>]*>", string.Empty);
                                                                                    tpl2 = tpl2.Replace("¬","<br>");
                                                                                    tpl2 = tpl2.Replace(Environment.NewLine, "<br>");
                                                                                    if (tpl2.StartsWith("<br>")) tpl2 = tpl2.Substring(4);
                                                                                    string[] ju = tpl2.Split(' ');
                                                                                    if (ju.Length>maxwords) {
                                                                                        tpl2 = "";
                                                                                        for (int kl = 0; kl < maxwords; kl++) {
                                                                                            tpl2 += ju[kl];
                                                                                            if (kl < maxwords-1) tpl2 += " ";
                                                                                        }
                                                                                        tpl2 += "...";
                                                                                    }
                                                                                }
                                                                            } catch (Exception ex) {
                                                                                Output += "<br>Playlist Template Error Description column:" + ex.Message;
                                                                            }
                                                                        } else if (lf.Title == "Rating (0-5)") {
                                                                            int iar = 0;
                                                                            if (i[tpl1] != null) {
                                                                                tpl2 = i[tpl1].ToString();
                                                                                // A rating value that is not an integer throws, and
                                                                                // the per-field catch reports it.
                                                                                iar = Int32.Parse(tpl2);
                                                                            }
                                                                            tpl2 = "";
                                                                            for (int ji = 0; ji < iar; ji++) {
                                                                                tpl2 +="<img src='" + ImagesFolder + "RatingsNew.png' />";
                                                                            }
                                                                            for (int ji = iar; ji < 5; ji++) {
                                                                                tpl2 +="<img src='" + ImagesFolder + "RatingsEmpty.png' />";
                                                                            }
                                                                        } else if (lf.Type == SPFieldType.URL) {
                                                                            if (i[tpl1] != null) {
                                                                                tpl2 = i[tpl1].ToString();
                                                                                string fc = tpl2;
                                                                                int fd = tpl2.IndexOf(",");
                                                                                if (fd>= 0) {
                                                                                    fc = tpl2.Substring(fd+1);
                                                                                    tpl2 = tpl2.Substring(0,fd);
                                                                                }
                                                                                tpl2 = "<a class=AEMPlink href='" + tpl2 + "' target=_blank>" + fc + "</a>";
                                                                            }
                                                                        } else if (i[tpl1] != null) {
                                                                            tpl2 = i[tpl1].ToString();
                                                                            DateTime temp1;
                                                                            // Any value that parses as a date is reformatted,
                                                                            // not only Created and Modified.
                                                                            bool isDate = DateTime.TryParse(tpl2, out temp1);
                                                                            if (tpl1 == "Created" || tpl1 == "Modified" || isDate) {
                                                                                if (tpl == 3 ) {
                                                                                    tpl2 = Microsoft.SharePoint.Utilities.SPUtility.TimeDeltaAsString(temp1, DateTime.Now);
                                                                                } else if (tpl == 2 ) {
                                                                                    tpl2 = temp1.ToShortDateString();
                                                                                } else {
                                                                                    tpl2 = temp1.ToShortDateString() + " " + temp1.ToShortTimeString();
                                                                                }
                                                                            }
                                                                        }
                                                                        // Lookup values keep the text after ";#", and
                                                                        // anything after the first "|" is dropped.
                                                                        int fyv = tpl2.IndexOf(";#");
                                                                        if (fyv>0) tpl2 = tpl2.Substring(fyv+2);

                                                                        fyv = tpl2.IndexOf("|");
                                                                        if (fyv>0) tpl2 = tpl2.Substring(0,fyv);

                                                                        tp = tp.Replace("{" + tpl1 + "}", tpl2);
                                                                    }
                                                                    } catch (Exception ex) {
                                                                            Output += "<br>Template Field error '" + lf.Title + "': " + ex.Message;
                                                                    }
                                                                }
                                                                if (tiles) {
                                                                    arr = arr + tp + aeratp +"</span>";
                                                                } else arr = arr + tp + aeratp +"</td>";
                                                            } else if (SetTitle) {
                                                                arr = arr + ">";
                                                                arr = arr + sectx + "</a><br />" + captiant + aeratp + "</td>";
                                                            } else arr = arr + " title=\"" + captiant + "\">" + sectx + "</a>" + aeratp + "</td>";
                                                        } 
                                                        firstItem = false;

                                                        arr = arr + szl;
                                                        if (tiles) {
                                                            arr = arr + "</div>";
                                                        } else arr = arr + "</tr>";
                                                        cv++;
                                                    } else {
                                                        if (trace) dmp = dmp + "<font color=red> ..skipping</font>";
                                                    }
                                                }
                                            }

                                            // ic counts every non-skipped item and al holds the
                                            // same items in order, so the index is always valid
                                            // for al when items exist. With no playable item,
                                            // Next(0) returns 0 and al[0] throws; the surrounding
                                            // catch reports that as a playlist access error.
                                            if (random) {
                                                Random rr = new Random(DateTime.Now.Millisecond);
                                                int ranValue = rr.Next(ic);
                                                if (trace) dmp += "<li>Random Video=" + ranValue;
                                                movieUrl = (string) al[ranValue];
                                                if (trace) dmp += "<li>Setting default movie=" + movieUrl;
                                            }

                                            arr = arr.Replace("[pad]","");
                                            if (trace) dmp = dmp + "<li>MovieURL=" + movieUrl;
                                            if (play_all && trace) dmp = dmp + "<li>Youtube Playlist=" + ytplaylist;
                                            if (!tiles) arr = arr + "</table>";
                                            if (floaty) arr = arr + "</div>";
                                            } catch (Exception ex){
                                              Output = Output + "<br>Playlist Access Error:" + ex.Message;
                                              dmp = dmp + "<li>" + ex.StackTrace;
                                              arr += "</table>";
                                            }

                                            if (eh && movieUrl == "") {
                                                string emsg2 = Microsoft.SharePoint.Utilities.SPUtility.GetLocalizedString("$Resources:DefaultMovieNotFound","AEMP",(uint)System.Globalization.CultureInfo.CurrentUICulture.LCID);
                                                Output += emsg2 + HttpUtility.HtmlEncode(movie);
                                            }
                                        } else { //Items
                                            int hh=0;
                                            if (weekly) {
                                                DateTime wd = new DateTime(1800,1,5);
                                                DateTime today = DateTime.Today.AddDays(weekOffset);
                                                TimeSpan span = today.Subtract(wd);
                                                // Whole weeks since a fixed reference day, modulo
                                                // the item count, pick the item, so the choice
                                                // advances by one item per week. Example: 10000
                                                // weeks and 7 items give item 4. weekoffset shifts
                                                // "today" by that many days.
                                                int nw = (int)span.TotalDays/7;
                                                hh = nw % jj;
                                                if (trace) dmp += "<li>Weeks elapsed=" + nw + "|" + hh;
                                            } else if (!top) {
                                                Random rr = new Random(DateTime.Now.Millisecond);
                                                hh = rr.Next(jj);
                                            }
                                            // For "top" hh stays 0, so the first item of the
                                            // collection is used.
                                            SPListItem i = col1[hh];
                                            movieUrl = i["FileRef"].ToString();
                                            if (trace) dmp += "<li>Item ID=" + i.ID + "|" + movieUrl;
                                            // When a site is named, the encoded absolute URL is
                                            // used so the file resolves from this page.
                                            if (!string.IsNullOrEmpty(site)) movieUrl = i["EncodedAbsUrl"].ToString();
                                            if (trace) dmp = dmp + "<li>Abs URL=" + movieUrl;
                                            try {
                                                string ssp = "";
                                                if (!string.IsNullOrEmpty(view) && !list.Contains("/")) {
                                                    try {                                                            
                                                        if (i["ContentType"] != null) {
                                                            ssp = i["ContentType"].ToString();                                                        
                                                            // get rid of accent in Spanish
                                                            ssp = ssp.Replace("í","i");
                                                            if (trace) dmp += "|Content Type=" + ssp;
                                                        }
                                                    } catch (Exception ex) {
                                                        dmp += "<br>Content Type error:" + ex.Message + "<li>" + ex.StackTrace;
                                                    }
                                                } else if (i.ContentType != null) {
                                                    ssp = i.ContentType.Name;
                                                    if (trace) dmp += "|Content Type=" + ssp;
                                                }
                                                bool vset = (SPVersion > 14  && ssp == "Video");
                                                if (vset && i["VideoSetExternalLink"] != null) {
                                                    movieUrl = i["VideoSetExternalLink"].ToString();
                                                    if (trace) dmp += "<li>External Link=" + movieUrl;
                                                    int jij = movieUrl.IndexOf(",");
                                                    if (jij>= 0) movieUrl = movieUrl.Substring(0,jij);
                                                } else if (vset && vidLib && i["VideoSetDefaultEncoding"] != null) {
                                                    movieUrl = i["VideoSetDefaultEncoding"].ToString();
                                                    if (trace) dmp += "<li>Default Encoding=" + movieUrl;
                                                    movieUrl = movieUrl.Replace(",,","%2C");
                                                    int jij = movieUrl.IndexOf(",");
                                                    if (jij>= 0) movieUrl = movieUrl.Substring(0,jij);
                                                }
                                            } catch (Exception ex) {
                                                Output += "<br>Video Asset Error:" + ex.Message;
                                                if (trace) dmp += "<li>" + ex.StackTrace;
                                            }
                                            if (trace) dmp += "<li>FileRef=" + movieUrl;
                                            if (afilter  && i[detailurl] != null) {
                                                detailpage = i[detailurl].ToString();
                                                int appwi = detailpage.IndexOf(",");
                                                if (appwi >= 0) detailpage = detailpage.Substring(0,appwi);
                                            } else {
                                                detailpage = detailpage + "?ID=" + i.ID;
                                            }
                                            try {
                                                if (tfilter && i[title] != null) capdt = i[title].ToString();
                                            }
                                            catch {
                                                Output += "<br><b>" + title + "</b> column not found.";
                                            }
                                            
                                            // A missing file or a ".000" placeholder falls back to
                                            // the URL column's address part.
                                            if ((string.IsNullOrEmpty(movieUrl) || movieUrl.EndsWith(".000")) && l1.Fields.ContainsField("URL")) {
                                                movieUrl = i["URL"].ToString();
                                                int jij = movieUrl.IndexOf(",");
                                                if (jij>= 0) movieUrl = movieUrl.Substring(0,jij);
                                            }

                                            if (SetTitle) {
                                                try {
                                                    if (i[capinn] != null) {
                                                        captext =  i[capinn].ToString();
                                                    } else {
                                                        if (i["FileRef"] != null) {
                                                            string fileref = i["FileRef"].ToString();
                                                            int ifi = fileref.LastIndexOf("/");
                                                            if (ifi>0) fileref = fileref.Substring(ifi+1);
                                                            // Unlike the playlist, this cuts at the first dot
                                                            // anywhere, so "my.clip.mp4" becomes "my".
                                                            ifi = fileref.IndexOf(".");
                                                            if (ifi >= 0) fileref = fileref.Substring(0,ifi);
                                                            captext = fileref;
                                                        }
                                                    }
                                                    if (i[body] != null) captid =  i[body].ToString();
                                                }catch {
                                                }
                                               
                                                if (!string.IsNullOrEmpty(template)) {
                                                    foreach (SPField lf in l1.Fields) {
                                                        if (!lf.Hidden) {
                                                            try {
                                                                string tpl1 = lf.Title;

                                                                // Only visible fields are substituted. Each
                                                                // substitution changes template itself, so later
                                                                // fields see text already replaced.
                                                                if (template.Contains("{" + tpl1 + "}")) {
                                                                        string sdf = "";
                                                                        if (i[tpl1] != null) {
                                                                            sdf = i[tpl1].ToString();
                                                                            if (lf.Type == SPFieldType.DateTime) {
                                                                                DateTime temp1;
                                                                                bool isDate = DateTime.TryParse(sdf, out temp1);
                                                                                sdf = temp1.ToShortDateString();
                                                                            } else if (lf.Type == SPFieldType.URL) {
                                                                                string fc = sdf;
                                                                                string fd = sdf;
                                                                                int fdg = sdf.IndexOf(",");
                                                                                if (fdg >0) {
                                                                                    fc = sdf.Substring(fdg+1);
                                                                                    fd = sdf.Substring(0,fdg);
                                                                                }
                                                                                sdf = "<a href='" + fd + "'>" + fc + "</a>";
                                                                            } else if (lf.Type == SPFieldType.User) {
                                                                                if (trace) dmp += " ..user";
                                                                                // User columns become a comma-separated list of
                                                                                // display names.
                                                                                SPFieldUserValueCollection userF = new SPFieldUserValueCollection(i.Web, sdf);
                                                                                int zz = 0;
                                                                                sdf="";
                                                                                foreach (SPFieldUserValue hhh in userF) {
                                                                                    if (trace) dmp += "<li>LV=" + hhh.LookupValue;
                                                                                    if (zz>0) sdf = sdf + ", ";
                                                                                    sdf += hhh.LookupValue;
                                                                                    zz++;
                                                                                }
                                                                            }
                                                                        }
                                                                        int fyv = sdf.IndexOf(";#");
                                                                        if (fyv>0) {
                                                                            // "{Column_ID}" in the template receives the lookup
                                                                            // ID part of that column's value.
                                                                            template = template.Replace("{" + tpl1 + "_ID}",sdf.Substring(0,fyv));
                                                                            sdf = sdf.Substring(fyv+2);
                                                                        }

                                                                        fyv = sdf.IndexOf("|");
                                                                        if (fyv>0) sdf = sdf.Substring(0,fyv);

                                                                        template = template.Replace("{" + tpl1 + "}", sdf);
                                                                }
                                                            } catch (Exception ex) {
                                                                Output += "<br>Template Field error '" + lf.Title + "': " + ex.Message;
                                                                if (trace) dmp += "<li>" + ex.StackTrace;
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    } else {
                                        string emsg3 = Microsoft.SharePoint.Utilities.SPUtility.GetLocalizedString("$Resources:ListIsEmpty","AEMP",(uint)System.Globalization.CultureInfo.CurrentUICulture.LCID);
                                        if (!string.IsNullOrEmpty(noposts)){
                                            // "hide" empties the message and hides the whole web
                                            // part zone cell with a startup script, except in edit
                                            // mode so the part can still be configured.
                                            if (noposts == "hide") {
                                                if (!wpEditMode) {
                                                    noposts = "";
                                                    Output += "<script type=\"text/javascript\">\n";
                                                    Output += "function AEHideMediaPlayerWebpart() {\n";
                                                    Output += "  document.getElementById('MSOZoneCell_WebPart" + this.ClientID + "').style.display='none';\n";
                                                    Output += "}\n";
                                                    Output += "</script>\n";
                                                    if (!this.Page.ClientScript.IsStartupScriptRegistered("AEMPHide"))
                                                        this.Page.ClientScript.RegisterStartupScript(typeof(String), "AEMPHide", "AEHideMediaPlayerWebpart();", true);
                                                }
                                            }
                                            emsg3 = noposts;
                                        }
                                        Output += emsg3;
                                    }
                                }
                            }
                            catch (Exception ex) {
                                string emsg4 = Microsoft.SharePoint.Utilities.SPUtility.GetLocalizedString("$Resources:ListNotFound","AEMP",(uint)System.Globalization.CultureInfo.CurrentUICulture.LCID);
                                Output += HttpUtility.HtmlEncode(list) + ": " + emsg4;
                                if (trace) dmp += "<li>" + ex.StackTrace;
                            }
                        } else {
                            // no default list specified
                            if (string.IsNullOrEmpty(movieUrl)) {
                                string emsg = Microsoft.SharePoint.Utilities.SPUtility.GetLocalizedString("$Resources:NoListDefined","AEMP",(uint)System.Globalization.CultureInfo.CurrentUICulture.LCID);
                                Output += emsg;
                            } else if (wpEditMode && SPVersion >= 14) {
                                // Edit default splash image 
                                string returnUrl=System.Web.HttpContext.Current.Request.Url.AbsoluteUri; 
                                string url=Microsoft.SharePoint.SPContext.Current.Web.Url+
                                    "/_layouts/RteUploadDialog.aspx?LCID=1033&Dialog=UploadImage&UseDivDialog=true&Source="+returnUrl;
                                string pd = "onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'"+ url+"', title:'Upload Image', dialogReturnValueCallback:AEMPUploadCallback})}tdql1();\" href='#'"; 
                                Output += "<a " + pd + "><img src='/_layouts/images/upfolder.gif' border=0 title='edit..'> Upload Splash Image</a>";
                            }
                        }
                        // Only objects opened here are disposed. The SPSite is owned only when the
                        // site was given as an absolute URL, and web1 only when a site name was
                        // given. SPContext.Current objects belong to SharePoint and are left open.
                        if (!string.IsNullOrEmpty(site)) {
                            if (shortened) ss1.Dispose();
                            web1.Dispose();
                        }
                    }
                    catch (Exception ex) {
                        string emsg = Microsoft.SharePoint.Utilities.SPUtility.GetLocalizedString("$Resources:SiteNotFound","AEMP",(uint)System.Globalization.CultureInfo.CurrentUICulture.LCID);
                        Output = Output + "<br>" + emsg + HttpUtility.HtmlEncode(site);
                        if (trace) dmp = dmp + "<li>Site not found:" + ex.Message + "<br>" + ex.StackTrace;
                    }
                }                  
                
                // PLAYER --------------------------------------------------------------
                bool tborder = ((this.ChromeType != PartChromeType.None) && (this.ChromeType != PartChromeType.BorderOnly));

                string capcss = ConfigurationSettings.AppSettings["AEMP_CaptionStyle"];
                string capcst = "";
                if (!string.IsNullOrEmpty(css)) {
                    capcss = css;
                    // Everything from "vertical-align" to the end of the caption CSS also goes
                    // onto the text cell. "color:red;vertical-align:middle" gives
                    // "vertical-align:middle".
                    if (css.Contains("vertical-align")) {
                        int i3 = css.IndexOf("vertical-align");
                        capcst = css.Substring(i3);
                    }
                }
                if (string.IsNullOrEmpty(capcss)) capcss = "margin-top:3px; margin-bottom:3px";

                // The caption block is built only with SetTitle on and a title or description
                // present.
                bool sl = (SetTitle && (captext != "" || captid != ""));
                
                string cap33 = "";
                if (sl) {
                    if (tborder) cap33 = cap33 + "<div class=AEMPcaption style='" + capcss + "'>";
                    if (captext != "") {
                        string ff11 = "font-size:15px";
                        if (SPVersion < 15) ff11 = "font-weight:bold";
                        cap33 = cap33 + "<span class=AEMPtitle style='" + ff11 + "'>" + captext + "</span>";
                    }
                    string capdesc = captid;
                    if (capdesc != "") {
                        string s2 = "";
                        if (target == "popup") s2 = "<a onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + detailpage + "', title:'Details'})}tdql1();\" href=\"#\">";
                        else if (target == "newwindow") s2 = "<a href='" + detailpage + "' target='_blank'>"; else  s2 = "<a href='" + detailpage + "'>"; 
                        // Truncation keeps the first maxwords words and appends the "more" text as
                        // a link to the detail page. The target option picks a dialog, a new
                        // window or the same window.
                        if (maxwords > 0) {
                            capdesc = capdesc.Replace("<br", "¬<br");
                            capdesc = capdesc.Replace("<p>", "¬<p>");
                            capdesc = capdesc.Replace("<p ", "¬<p");
                            capdesc = System.Text.RegularExpressions.Regex.Replace(capdesc, "<[^>]*>", string.Empty);
                            capdesc = capdesc.Replace("¬","<br>");
                            capdesc = capdesc.Replace(Environment.NewLine, "<br>");
                            if (capdesc.StartsWith("<br>")) capdesc = capdesc.Substring(4);
                            string [] j2u = capdesc.Split(' ');
                            if (j2u.Length>maxwords) {
                                capdesc = "";
                                for (int kl = 0; kl < maxwords; kl++) {
                                    capdesc += j2u[kl];
                                    if (kl < maxwords-1) capdesc += " ";
                                }
                                capdesc += "... " + s2 + more + "</a>" ;
                            }
                        }
                        
                        cap33 = cap33 + "<br>" + capdesc;
                    }
                    // A caption template replaces the whole block built so far, including the
                    // opening bordered div. {Body} receives the truncated description.
                    if (!string.IsNullOrEmpty(template)) {
                        cap33 = template;
                        cap33 = cap33.Replace("{Title}",captext);
                        cap33 = cap33.Replace("{Body}",capdesc);
                        cap33 = cap33.Replace("{body}",capdesc);
                    }
                    if (tborder) cap33 += "</div>";
                    if (cellpos=="top") Output += cap33;
                }

                // Popup / details window link
                string popup = _ShowPopup;
                bool nofullscreen = false;
                bool popupdialog = false;
                if (!string.IsNullOrEmpty(popup)) {
                    // Suffixes are stripped from the end in this order, so "/dialog" must come
                    // before "/nofullscreen". Any "/" left afterwards splits the value and the
                    // rest replaces the footer.
                    if (popup.EndsWith("/nofullscreen")) {
                        nofullscreen = true;
                        popup = popup.Replace("/nofullscreen","");
                    }
                    if (popup.EndsWith("/dialog")) {
                        popupdialog = true;
                        popup = popup.Replace("/dialog","");
                    }
                    if (popup.Contains("/")) {
                        int iz = popup.IndexOf("/");
                        footer = popup.Substring(iz+1);
                        popup = popup.Substring(0,iz);
                    }
                    // A "!" prefix clears appw, so popup links point straight at the file instead
                    // of the player page.
                    if (popup.StartsWith("!")) appw = "";
                }
                string pdfp = ConfigurationSettings.AppSettings["AEMP_PDFparameters"];
                if (string.IsNullOrEmpty(pdfp)) pdfp = "#navpanes=0";
                pdfp = pdfp.Replace("|","&");

                // Client-side switching functions are emitted only for an inline playlist; popup
                // playlists open dialogs instead.
                if (useHtml5_playlist && !isprg) {
                    // create caption and popup update after end of playlist
                    Output += "<script type=\"text/javascript\">\n";
                    // create caption array
                    if (showtitle > 0 && SetTitle) {
                        Output += "  var Cap" + pc + " = new Array();\n";
                        for (int im=0; im<cv; im++) {
                            Output += "  Cap" + pc + "[" + im + "] = '" + cup[im] + "'\n";
                        }
                    }
                    // caption functions
                    Output += "function setCaption" + pc + "(j) {\n";
                    if (showtitle > 0 && SetTitle && !cards) {
                        Output += "    document.getElementById('AEMPCaption" + pc + "').innerHTML = Cap" + pc + "[j];\n";
                    }
                    Output += "}\n";
                    Output += "function setPopupLink" + pc + "(file) {\n";
                    if (!string.IsNullOrEmpty(popup)) {
                        if (popup.StartsWith("!")) {
                        Output += "document.getElementById('AEMPlink').href = file;\n";
                        } else if (popupdialog && SPVersion >= 14) {
                            // insert file name
                            Output += "var inner = document.getElementById('AEMPpopup').innerHTML;\n";
                            Output += "var pp = inner.indexOf('{url:');\n";
                            Output += "var qq = inner.indexOf(\"', title:\");\n";
                            Output += "file += '" + useqt + "';\n";
                            // The dialog link's onclick holds "{url:'", then the file URL, then
                            // "', title:". pp + 6 skips the six characters of "{url:'" so the new
                            // URL is spliced between the two markers. Changing the shape of the
                            // dialog popup link rendered further down breaks this splice.
                            Output += "var ss = inner.substr(0,pp+6) + '" + appw + "' + file + inner.substr(qq);\n";
                            Output += "document.getElementById('AEMPpopup').innerHTML = ss;\n";
                        } else {
                            // insert file name
                            Output += "var inner = document.getElementById('AEMPpopup').innerHTML;\n";
                            Output += "var pp = inner.indexOf('window.open');\n";
                            Output += "var qq = inner.indexOf(\"','video\");\n";
                            Output += "file += '" + useqt + "';\n";
                            // pp + 13 skips the 13 characters of "window.open('" and the splice
                            // ends at "','video". The window.open popup link rendered further down
                            // must keep exactly that text.
                            Output += "var ss = inner.substr(0,pp+13) + '" + appw + "' + file + inner.substr(qq);\n";
                            Output += "document.getElementById('AEMPpopup').innerHTML = ss;\n";
                        }
                    }
                    Output += "}\n";  
                    // Windows Media
                    if (!jsplay) {
                        Output += "function setWMplayer" + pc + "(file,id) {\n";
                        // The splash value "MP6" selects the older player control, which is driven
                        // through filename instead of URL.
                        if (bgimage == "MP6") {
                            Output += "document.getElementById('" + wmPlayerId + "').filename = file;\n";
                        } else {
                            Output += "document.getElementById('" + wmPlayerId + "').URL = file;\n";
                            if (HideMovieOnStart && useHtml5_playlist) {
                                Output += "document.getElementById('" + wmPlayerId + "').uimode = \"full\";\n";
                            }
                            Output += "document.getElementById('" + wmPlayerId + "').controls.Play();\n";
                        }
                        Output += "setPopupLink" + pc + "(file);\n";
                        Output += "setCaption" + pc + "(id);\n";
                        Output += "}\n";
                        // Youtube
                        Output += "function setYTplayer" + pc + "(file,id) {\n";
                        Output += "document.getElementById('" + ytPlayerId + "').src = file + '&autoplay=1';\n";
                        Output += "setPopupLink" + pc + "(file);\n";
                        Output += "setCaption" + pc + "(id);\n";
                        Output += "}\n";  
                    }
                    // Quicktime
                    Output += "function setQTplayer" + pc + "(file,id) {\n";
                    if (jsplay) {
                        Output += "var video=document.getElementById('" + html5VideoId + "');\n";
                        if (ccf) {
                            Output += "var textTrack = video.textTracks[0];\n";
                            Output += "var cues = textTrack.cues;\n";
                            Output += "var nbrCues = cues.length;\n";
                            Output += "console.log(nbrCues);\n";
                            Output += "if (nbrCues > 0) {;\n";
                            Output += "  for (var i = nbrCues-1; i>=0; i--) {textTrack.removeCue(cues[i])};\n";
                            Output += "};\n";
                            Output += "document.getElementById('" + html5TrackId + "').src = file.replace('.mp4','.vtt');\n";
                        }
                        Output += "video.setAttribute('src', file);\n";
                        Output += "video.load();\n";
                        Output += "video.play();\n";
                    } else {
                        Output += "document.getElementById('" + qtPlayerId + "').SetURL(file);\n";
                        Output += "document.getElementById('" + qtPlayerId + "').Play();\n";
                    }
                    Output += "setPopupLink" + pc + "(file);\n";
                    Output += "setCaption" + pc + "(id);\n";
                    Output += "}\n";  
                    if (!useHtml5) {
                        // Youku
                        Output += "function setYoukuplayer" + pc + "(file,id) {\n";
                        Output += "  var oEmbed = document.getElementById('" + youkuPlayerId + "');\n";
                        Output += "  var clone = oEmbed.cloneNode(true);\n";
                        Output += "  clone.setAttribute('src', file);\n";
                        Output += "  oEmbed.parentNode.replaceChild(clone,oEmbed);\n";
                        Output += "}\n"; 
                    }
                    // Flash player
                    if (!jsplay) {
                        Output += "function setJWplayer" + pc + "(filo,strom,id) {\n";
                        Output += "setPopupLink" + pc + "(filo);\n";
                        Output += "setCaption" + pc + "(id);\n";
                        Output += "if (strom != null && strom != filo && strom != '') {\n";
                        Output += "  document.getElementById('" + flashPlayerId + "').sendEvent('LOAD', {streamer:strom, file:filo, provider:'rtmp'});\n";
                        Output += "}\n";
                        Output += "else {\n";
                        Output += "  document.getElementById('" + flashPlayerId + "').sendEvent('LOAD', filo);\n";
                        Output += "}\n";
                        Output += "document.getElementById('" + flashPlayerId + "').sendEvent('PLAY', 'true');\n";
                        Output += "}\n"; 
                        // pdf
                        Output += "function setPDFplayer" + pc + "(file,id) {\n";
                        Output += "document.getElementById('" + flashPlayerId + "').src = file + '" + pdfp + "';\n";
                        Output += "setCaption" + pc + "(id);\n";
                        Output += "}\n"; 
                        // Prezi
                        Output += "function setPreziplayer" + pc + "(file,id) {\n";
                        // When any playlist item is on YouTube, only the YouTube iframe is
                        // rendered below, so Prezi and Vimeo load into it.
                        if (itubed) Output += "document.getElementById('" + ytPlayerId + "').src = 'http://prezi.com/embed/' + file;\n"; else Output += "document.getElementById('" + preziPlayerId + "').src = 'http://prezi.com/embed/' + file;\n";
                        Output += "setCaption" + pc + "(id);\n";
                        Output += "}\n"; 
                        // Vimeo
                        Output += "function setVimeoplayer" + pc + "(file,id) {\n";
                        if (itubed) {
                            Output += "document.getElementById('" + ytPlayerId + "').src = 'http" + ss + "://player.vimeo.com/video/' + file;\n";
                        } else {
                            Output += "document.getElementById('" + vimeoPlayerId + "').src = 'http" + ss + "://player.vimeo.com/video/' + file;\n";
                        }
                        Output += "setCaption" + pc + "(id);\n";
                        Output += "}\n"; 
                        // iframe
                        Output += "function setIframeplayer" + pc + "(file,id) {\n";
                        Output += "document.getElementById('" + iframePlayerId + "').src = file;\n";
                        Output += "setCaption" + pc + "(id);\n";
                        Output += "}\n"; 
                        // flash player
                        Output += "function setFlashplayer" + pc + "(file,id) {\n";
                        Output += "document.getElementById('" + flashPlayerId + "').movie = file;\n";
                        Output += "setCaption" + pc + "(id);\n";
                        Output += "}\n"; 
                        // silverlight player
                        Output += "function setSilverlightplayer" + pc + "(file,id) {\n";
                        Output += "  var ph = document.getElementById('SilverlightMediaPlayerHost" + pc + "')\n";
                        Output += "  var obj = ph.getElementsByTagName('object');\n";
                        Output += "  var p = obj[0].Content.MediaPlayer;\n";
                        Output += "  p.AutoPlay = true;\n";
                        Output += "  p.MediaSource = file;\n";
                        Output += "  setPopupLink" + pc + "(file);\n";
                        Output += "  setCaption" + pc + "(id);\n";
                        Output += "}\n"; 
                        // kaltura player
                        Output += "function setKalturaPlayer" + pc + "(file,id) {\n";
                        Output += "document.getElementById('" + iframePlayerId + "').src = file;\n";
                        Output += "}\n"; 
                    }
                    Output += "</script>\n"; 
                }

                // w-mode option
                string wm = ConfigurationSettings.AppSettings["AEMP_Wmode"] ;
                string arf = "";
                string pws = Convert.ToString(_PlayerWidth);
                string pwt = _PlayerWidth + "px";
                // A width of 0, or gallery mode, makes the player fill its container.
                if (_PlayerWidth == 0 || isGallery) {
                    pws = "100%";
                    pwt = "100%";
                }

                // The YouTube iframe is used whenever any playlist item was on YouTube, even if
                // the default movie is not.
                if (movieUrl.IndexOf("www.youtube.com") > 0 || movieUrl.IndexOf("//youtu.be/") > 0 || (useHtml5_playlist && itubed) || (play_all && itubed)) {
                    // YOUTUBE
                    string sp = "";
                    if (play_all) {
                        sp = "https://www.youtube.com/embed/" + ytplaylist ;
                        if (ap == "true") sp = sp + "&autoplay=1";
                    } else {
                        // YouTube share option fix
                        sp = movieUrl.Replace("//youtu.be/","//www.youtube.com/embed/");
                        sp = sp.Replace("/watch?v=","/v/");
                        if (sslok) sp = sp.Replace("http://","https://");
                        string jz = "";
                        int jk = sp.IndexOf("/v/");
                        if (jk > 0) jz = sp.Substring(jk + 3);
                        if (!sp.Contains("?version=3") && !sp.Contains("&version=3")) {
                            int iug = sp.IndexOf("&");
                            // With an empty movie URL no query parameters are added and the iframe
                            // starts blank.
                            if (iug > 0) sp = sp.Insert(iug,"&version=3"); else if (movieUrl != "") sp = sp + "?version=3";
                        }
                        sp = sp.Replace("/v/","/embed/");
                        if (!string.IsNullOrEmpty(sp)) sp = sp + "&wmode=transparent";
                        if (!string.IsNullOrEmpty(sp) && ap == "true" && movieUrl != "") sp = sp + "&autoplay=1";
                        // "/rel=0" written into the URL path is moved into the query string.
                        if (sp.Contains("/rel=0")) {
                            sp = sp.Replace("/rel=0", "");
                            sp += "&rel=0";
                        }
                        // jz holds the video ID only for URLs that had the /watch?v= or /v/ form.
                        if (!string.IsNullOrEmpty(sp) && _LoopVideo && movieUrl != "") sp = sp + "&loop=1&playlist=" + jz;
                    }

                    if (tborder) Output += "<p style='margin-top:3px; line-height:3px; margin-bottom:0px'></p>";
                    Output += "<div style='width:" + pwt + "; height:" + tah + "px; background-color:black'>";
                    Output += "<iframe id='" + ytPlayerId + "' width='" + pws + "' height='" + tah + "' src='" + sp + "' frameborder='0' style='border:1px solid gray' allowtransparency='true' allowfullscreen></iframe>";
                    Output += "</div>";
                } else if (movieUrl.IndexOf("youku.com") > 0 || (useHtml5_playlist && iyouku)) {
                    // Youku
                    string sp = "";
                    int uii = movieUrl.IndexOf("/id_");
                    if (uii > 0) {
                        sp = movieUrl.Substring(uii+4);
                        uii = sp.IndexOf("==");
                        if (uii > 0) {
                            sp = sp.Substring(0,uii);
                        } else {
                            Output += "Invalid Youku URL!";
                        }
                    }
                    if (!string.IsNullOrEmpty(sp)) sp = "http://player.youku.com/player.php/sid/" + sp + "/v.swf";
                    Output += "<embed name='" + youkuPlayerId + "' id='" + youkuPlayerId + "' src='" + sp + "' quality='high' width=" + pws + " height=" + tah + "  allowScriptAccess='sameDomain' type='application/x-shockwave-flash'></embed>";
                } else if (movieUrl != "" || (useHtml5_playlist && !isprg)) {
                    if (trace) dmp += "<li>Movie URL=" + movieUrl;
                    string fte = "";
                    if (movieUrl != "") {
                        // A value of the form "desktop;mobile" holds two URLs, and iOS devices get
                        // the part after the first semicolon. "a.wmv;a.mp4" plays a.mp4 on an iPad
                        // and a.wmv elsewhere.
                        if (movieUrl.Contains(";")) {
                            int kkk = movieUrl.IndexOf(";");
                            string kkl = movieUrl.Substring(kkk+1);
                            movieUrl = movieUrl.Substring(0,kkk);
                            if (isMobile) movieUrl = kkl;
                        }
                        // The player is picked from the last four characters, lowercased, so only
                        // three-letter extensions such as ".mp4" or ".pdf" match. A URL shorter
                        // than four characters throws here, and nothing in this method catches it.
                        fte = movieUrl.ToLower().Substring(movieUrl.Length-4,4);
                        if (sslok) movieUrl = movieUrl.Replace("http://","https://");
                        if (absurl && movieUrl.StartsWith(sslSite)) {
                            movieUrl = ip_site + movieUrl.Substring(sslSite.Length);
                            if (trace) dmp += "<li>Absolute URL=" + movieUrl;
                        }
                    }
                    string fz ="";
                    if (!string.IsNullOrEmpty(cc)) {
                        // The subtitle file is the video URL with ".mp4" replaced by ".vtt":
                        // "clip.mp4" gives "clip.vtt".
                        fz="<track id='" + html5TrackId + "' label='" + cc + "' kind='subtitles' srclang='en' src='" + movieUrl.Replace(".mp4",".vtt") + "' default>";                            
                    }

                    Output += "<div>";
                    if (jsplay && !movieUrl.ToLower().Contains("vimeo.com/") && !movieUrl.ToLower().EndsWith(".pdf")) {
                        if (trace) dmp = dmp + "<li>using HTML5 VIDEO tag";
                        string pst = "";
                        if (!string.IsNullOrEmpty(bgimage)) pst = " poster='" + bgimage + "'";
                        string aps = "";
                        if (ap == "true") aps = " autoplay";
                        if (_LoopVideo && !play_all) aps = aps + " loop";
                        if (ecmute) aps = aps + " muted";
                        string muts = "";
                        // The volume option is applied only when autoplaying, written verbatim
                        // into the onloadstart handler.
                        if (!string.IsNullOrEmpty(ecvol) && autoPlay) muts = " onloadstart='this.volume=" + ecvol + ";'";
                        string pws1 = tah.ToString();
                        // A height of 0 makes the video fill its container's height.
                        if (tah == 0) pws1 = "100%";
                        Output += "<video id='" + html5VideoId + "'" + muts + " class=AEMPvideo style='background-color:#505050' width='" + pws + "' height='" + pws1 + "' controls" + cl + pst + aps + " ><source src='" + movieUrl + "'>" + fz + "Your browser does not support HTML5 video</video>";

                        if (play_all) {
                            Output += "<script type=\"text/javascript\">\n";
                            Output += "var videos = new Array();\n";
                            Output += "var videoCount = " + cv + ";\n";
                            Output += "var ii = 0;\n";
                            Output += videoScript;
                            Output += "document.getElementById('" + html5VideoId + "').addEventListener('ended',AEmyHandler,false);\n";
                            Output += "function AEmyHandler() {\n";
                            Output += "  ii++;";
                            // With looping on, the index wraps to 0 after the last video;
                            // otherwise playback stops after it.
                            if (_LoopVideo) Output += "  if (ii == videoCount) ii = 0;\n";
                            Output += "  if (ii < videoCount) {";
                            Output += "    document.getElementById('" + html5VideoId + "').setAttribute('src',videos[ii]);\n";
                            Output += "    document.getElementById('" + html5VideoId + "').load();\n";
                            Output += "    document.getElementById('" + html5VideoId + "').play();\n";
                            Output += "  };\n";
                            Output += "};\n";
                            Output += "</script>\n";
                        }
                    } else if (!_UseFlvPlayer && !_UseWindowsMediaPlayer && (fte == ".mov" || fte == ".mp4" || fte == ".m4v" || _UseQuickTimePlayer )) {
                        if (jsplay) {
                            if (trace) dmp = dmp + "<li>using HTML5 VIDEO tag";
                            Output += "<video id='" + html5VideoId + "' width='" + pws + "' height='" + tah + "' controls ><source src='" + movieUrl + "'>" + fz + "Your browser does not support HTML5 video</video>";
                        } else {
                            if (trace) dmp = dmp + "<li>using Quicktime Plugin";
                            
                            // The QuickTime plugin starts on the first playlist entry.
                            if (firstmovie != "") movieUrl = firstmovie;
                            Output += "<OBJECT ID=\"" + qtPlayerId + "\" width=" + pws + " height=" + tah + " classid=\"clsid:02BF25D5-8C17-4B23-BC80-D3488ABDDC6B\" codebase=\"http" + ss +"://www.apple.com/qtactivex/qtplugin.cab\" align=\"middle\">";
                            Output = Output + "<PARAM name=\"src\" value=\"" + movieUrl + "\">";
                            Output = Output + "<PARAM name=\"autoplay\" value=\"" + ap + "\">";
                            Output += "<PARAM NAME=\"controller\" value=\"true\">";
                            Output += "<PARAM NAME=\"type\" value=\"video/quicktime\">";
                            Output += "<PARAM NAME=\"scale\" value=\"aspect\">";
                            Output += "<PARAM NAME=\"enablejavascript\" value=\"true\">";
                            if (!string.IsNullOrEmpty(wm)) Output = Output + "<param name=wmode value='" + wm + "'>";
                            Output += "<EMBED name=\"" + qtPlayerId + "\" id=\"" + qtPlayerId + "\" type=\"video/quicktime\" enablejavascript=\"true\" scale=\"aspect\" pluginspage=\"http" + ss + "://www.apple.com/quicktime/download/\" src=\"" + movieUrl + "\" name=\"" + qtPlayerId + "\" width=" + pws + " height=" + tah + " autoplay=\"" + ap + "\" wmode=\"transparent\" controller=\"true\"></EMBED>";
                            Output = Output + playercss;
                            Output += "</OBJECT>";
                        }
                    } else if (fte == ".pdf" || cpdf ) {
                        if (useHtml5_playlist) {
                            Output += "<iframe ID=\"" + flashPlayerId + "\" src=\"" + movieUrl + pdfp + "\" width=" + pws + " height=" + tah + "></iframe>";
                        } else {
                            Output += "<embed src=\"" + movieUrl + pdfp + "\" width=" + pws + " height=" + tah + ">";
                        }
                    } else if (fte == ".flv" || fte == ".f4v" || fte == ".swf" || _UseFlvPlayer) {
                        string sfw = this.Page.ClientScript.GetWebResourceUrl(this.GetType(), "CybeVel.MediaPlayer.swf");
                        string ce = ConfigurationSettings.AppSettings["AEMP_FLVPlayer"];
                        if (!string.IsNullOrEmpty(ce)) sfw = ce;
                        string afs = "true";
                        if (nofullscreen) afs = "false";

                        // Without an inline playlist or URL mapping the player is embedded
                        // statically. Otherwise it is created by swfobject so its flashvars can be
                        // computed in script.
                        if (!useHtml5_playlist && string.IsNullOrEmpty(urlmap)) {
                            
                            // Autostart and image ride on the same flashvars string. "clip.flv"
                            // becomes "file=clip.flv&autostart=true&image=...".
                            if (ap == "true") movieUrl = movieUrl + "&autostart=true";

                            if (!string.IsNullOrEmpty(bgimage)) movieUrl = movieUrl + "&image=" + bgimage;

                            string u2ft = movieUrl;
                            if (u2ft.StartsWith("rtmp://")) u2ft = "streamer=" + u2ft + "&type=rtmp" ; else u2ft = "file=" + u2ft;

                            if (_LoopVideo) u2ft += "&repeat=always" ;

                            Output += "<OBJECT ID=\"" + flashPlayerId + "\" width=" + pws + " height=" + tah + " classid=\"clsid:D27CDB6E-AE6D-11cf-96B8-444553540000\" codebase=\"http" + ss + "://download.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=6,0,40,0\">";
                            
                            Output = Output + "<PARAM name=\"flashvars\" ID=\"flashvars\" value=\"" + u2ft + "\" />";
                            Output = Output + "<PARAM name=\"movie\" value=\"" + sfw + "\" />";
                            Output = Output + "<PARAM name=\"allowfullscreen\" value=\"" + afs + "\" />";
                            Output += "<PARAM NAME=\"wmode\" VALUE=\"transparent\">";
                            Output += "<EMBED name=\"" + flashPlayerId + "\" id=\"" + flashPlayerId + "\" src=\"" + sfw + "\" width=" + pws + " height=" + tah + " wmode=\"transparent\" allowfullscreen=\"" + afs + "\" type=\"application/x-shockwave-flash\" pluginspage=\"http" + ss + "://www.macromedia.com/go/getflashplayer\" flashvars=\"" + u2ft +"\" />";
                            Output = Output + playercss;
                            Output += "</OBJECT>";
                        } else {
                            if (sandbox) Output = Output + "<script type='text/javascript' src='http://www.vendor.example/Sandbox/swfobject.js'></script>";

                            string pwf0 = "";
                            if (!string.IsNullOrEmpty(background)) pwf0 = ",image:'" + background + "'"; else if (!string.IsNullOrEmpty(bgimage)) pwf0 = ",image:'" + bgimage + "'";
                            if (!string.IsNullOrEmpty(flashvars)) pwf0 += "," + flashvars;
                            string u2ft = movieUrl;
                            if (u2ft.StartsWith("rtmp:")) {
                                string rfile = "";
                                string rstreamer = "";
                                int whh = u2ft.IndexOf("&file=");
                                if (whh > 0) {
                                    rfile = u2ft.Substring(whh+6);
                                    rstreamer = u2ft.Substring(0,whh);
                                }
                                u2ft = "file:'" + rfile + "',streamer:'" + rstreamer + "',provider:'rtmp'";
                            } else {
                                u2ft = "file:'" + u2ft + "'";
                            }
                            if (_LoopVideo) u2ft += ",repeat:'always'";
                            string swfcontainer = "swfcontainer" + flashPlayerId;
                            Output += "<p id='" + swfcontainer + "'>Please install the Flash Plugin</p>";
                            if (trace && !string.IsNullOrEmpty(urlmap)) Output += "<ul id='jstrace' style='font:8pt Consolas;color:black;background-color:#ccffff;padding-left:1.5em'></ul>";
                            Output += "<script type=\"text/javascript\">\n";
                            if (!string.IsNullOrEmpty(urlmap)) {
                                if (trace) {
                                    Output += "var jt = document.getElementById('jstrace');\n";
                                    Output += "jt.innerHTML += '<li>Referrer=' + document.referrer;\n";
                                    Output += "jt.innerHTML += '<li>URL=' + document.URL;\n";
                                    Output += "jt.innerHTML += '<li>Domain=' + document.domain;\n";
                                }
                                Output += "var videoParam = '" + movieUrl + "';\n";
                                Output += "var urlMapping = '" + urlmap + "';\n";
                                // When the page URL starts with the mapping, the video path is
                                // prefixed with it.
                                Output += "if (document.URL.indexOf(urlMapping) == 0) videoParam = urlMapping + '" + movieUrl + "';\n";
                                Output += "var flashvars = {file:videoParam, autostart:'" + ap + "'" + pwf0 + " };\n";
                            } else {
                                Output += "var flashvars = { " + u2ft + ",autostart:'" + ap + "'" + pwf0 + " };\n";
                            }
                            Output += "var params = { allowfullscreen:'" + afs + "', allowscriptaccess:'always', wmode:'transparent' };\n";
                            Output += "var attributes = { id:'" + flashPlayerId + "', name:'" + flashPlayerId + "' };\n";
                            Output += "swfobject.embedSWF('" + sfw + "','" + swfcontainer + "','" + pws + "','" + tah + "','9.0.0','false', flashvars, params, attributes);\n";
                            Output += "</script>\n";
                        }
                    } else if (ikalturaed) {
                        Output += "<iframe id='" + iframePlayerId + "' src='' width='" + pws + "' height='" + tah + "' allowfullscreen webkitallowfullscreen mozAllowFullScreen frameBorder='0'></iframe>";
                    } else if (movieUrl.ToLower().Contains("prezi.com/")) {
                        int ukl = movieUrl.IndexOf(".com/");
                        string sp1 = movieUrl.Substring(ukl+5);
                        ukl = sp1.IndexOf("/");
                        sp1 = sp1.Substring(0,ukl);
                        Output += "<iframe id='" + preziPlayerId + "' src='http://prezi.com/embed/" + sp1 + "/?bgcolor=ffffff&amp;lock_to_path=0&amp;autoplay=no&amp;autohide_ctrls=0' width='" + pws + "' height='" + tah + "' frameBorder='0'></iframe>";
                    } else if (movieUrl.ToLower().Contains("vimeo.com/") || ivmeoed) {
                        // VIMEO
                        string vp = "";
                        string vsh = "";
                        if (!string.IsNullOrEmpty(movieUrl)) {
                            int jik = movieUrl.LastIndexOf("/");
                            vp = "http" + ss + "://player.vimeo.com/video/" + movieUrl.Substring(jik+1);
                            // With a splash image, the iframe starts without a source and hidden.
                            // Clicking the image reveals it and loads the video with autoplay.
                            if (!string.IsNullOrEmpty(bgimage)) {
                                vp = vp + "?autoplay=1";
                                Output += "<img style='cursor:pointer' src='" + bgimage + "' width='" + pws + "' onclick='this.style.display=\"none\";document.getElementById(\"" + vimeoPlayerId + "\").style.display=\"block\";document.getElementById(\"" + vimeoPlayerId + "\").src=\"" + vp + "\";' />";
                                vsh = " style='display:none'";
                                vp = "";
                            }
                        }
                        Output += "<iframe id='" + vimeoPlayerId + "'" + vsh + " src='" + vp + "' width='" + pws + "' height='" + tah + "' frameborder='0' webkitAllowFullScreen mozallowfullscreen allowFullScreen></iframe>";
                    } else if (iframe) {
                        // Iframe
                        if (string.IsNullOrEmpty(movieUrl) && !string.IsNullOrEmpty(bgimage)) movieUrl = bgimage;
                        Output += "<iframe id='" + iframePlayerId + "' src='" + movieUrl + "' width='" + pws + "' height='" + tah + "' frameborder='0' webkitAllowFullScreen mozallowfullscreen allowFullScreen></iframe>";
                    } else {
                        // First-frame mode starts playback so the script below can rewind and
                        // pause it.
                        if ((!useHtml5_playlist || movieUrl != "") && connStatus == 0 && _ShowFirstFrame) ap = "true"; 
                        // windows media player
                        string aw = "6BF52A52-394A-11d3-B153-00C04F79FAA6" ;
                        // The same "MP6" value picks the older control's class id.
                        if (bgimage == "MP6") aw = "22D6F312-B0F6-11D0-94AB-0080C74C7E95";
                        if (captext == "" && captid == "") {
                            Output = Output + "<br>";
                            arf = "<br>";
                        }

                        Output += "<OBJECT ID=\"" + wmPlayerId + "\" width=" + pws + " height=" + tah + " classid=\"CLSID:" + aw + "\" codebase=\"http" + ss + "://activex.microsoft.com/activex/controls/mplayer/en/nsmp2inf.cab#Version=6,0,02,902\" standby=\"Loading Microsoft Windows Media Player components...\" type=\"application/x-oleobject\" align=\"middle\">";
                        Output = Output + "<PARAM name=\"URL\" value=\"" + movieUrl + "\">";
                        Output = Output + "<PARAM name=\"AutoStart\" value=\"" + ap + "\">";
                        Output = Output + "<PARAM name=\"ShowStatusBar\" value=\"True\">";
                        if (showcontrols) Output = Output + "<PARAM NAME=\"showControls\" value=\"1\">"; else Output = Output + "<PARAM NAME=\"ShowControls\" value=\"0\">";

                        Output = Output + "<PARAM name=\"windowlessVideo\" value=\"true\">";
                        Output += "<PARAM NAME=\"DisplayBackColor\" value=\"0\">";
                        if (!string.IsNullOrEmpty(wm)) Output = Output + "<param name=wmode value='" + wm + "'>";
                        if (HideMovieOnStart && useHtml5_playlist) {
                            Output += "<PARAM NAME=\"uimode\" value=\"invisible\">";
                        } else if (hidecontrols) {
                            Output += "<PARAM NAME=\"uimode\" value=\"none\">";
                        }
                        if (_LoopVideo) {
                            // Looping uses a large play count.
                            Output += "<PARAM NAME=\"PlayCount\" value=\"9999\">";
                        }

                        string ite = ConfigurationSettings.AppSettings["AEMP_Volume"];
                        if (!string.IsNullOrEmpty(ite)) Output = Output + "<PARAM NAME=\"volume\" value=\""+ite+"\">";

                        Output += "<EMBED type=\"application/x-mplayer2\" pluginspage=\"http" + ss + "://www.microsoft.com/Windows/MediaPlayer/\" SRC=\"" + movieUrl + "\" name=\"" + wmPlayerId + "\" width=" + pws + " height=" + tah + " wmode=\"transparent\" AutoStart=true></EMBED>";
                        Output = Output + playercss;
                        Output += "</OBJECT>";

                        if ((!useHtml5_playlist || movieUrl != "") && (connStatus == 0 && !autoPlay) && _ShowFirstFrame) {
                            // first frame
                            Output += "<script type=\"text/javascript\">\n";
                            Output += "function showFirstFrame" + pc + "() {\n";
                            // Polls every 25 ms until playState reaches 3, then seeks to 0 and
                            // pauses, leaving the first frame visible.
                            Output += "  if (document.getElementById('" + wmPlayerId + "').playState==3) {\n";
                            Output += "    document.getElementById('" + wmPlayerId + "').controls.currentPosition = 0;\n";
                            Output += "    document.getElementById('" + wmPlayerId + "').controls.pause() }\n";
                            Output += "  else {\n";
                            Output += "    setTimeout('showFirstFrame" + pc + "()',25);\n";
                            Output += "  }\n";
                            Output += "}\n";
                            Output += "showFirstFrame" + pc + "();\n";
                            Output += "</script>\n";
                        }
                    }
                    if (!string.IsNullOrEmpty(popup)) {
                        if (trace) dmp += "<li>Show Popup Link";
                        string pkk = "640";
                        string pjj = "480";
                        string pll = "30";
                        string pmm = "30";
                        // Popup fields are "text;width;height;left;top", defaulting to 640 by 480
                        // at 30,30. A leading ">" right-aligns the link and "=" centres it. An
                        // image file name becomes an image link.
                        string[] poo1 = popup.Split(';') ;
                        string poo = poo1[0];
                        string boo = "<div id=AEMPpopup";
                        if (poo.StartsWith(">")) {
                            poo = poo.Substring(1);
                            boo = boo + " style='text-align:right'";
                        }
                        if (poo.StartsWith("=")) {
                            poo = poo.Substring(1);
                            boo = boo + " style='text-align:center'";
                        }
                        if (poo.EndsWith(".gif") || poo.EndsWith(".jpg") || poo.EndsWith(".png")) poo = "<img src='" + poo + "' border=0 title='Show video in popup window..'>";
                        if (poo1.Length>1) pkk = poo1[1] ;
                        if (poo1.Length>2) pjj = poo1[2];
                        if (poo1.Length>3) pll = poo1[3];
                        if (poo1.Length>4) pmm = poo1[4];
                        string bpo = appw + movieUrl + useqt;
                        if (poo.StartsWith("!")){
                            Output = Output + boo + "><a id=AEMPlink href='" + movieUrl + "'>" + poo.Substring(1) + "</a></div>";
                        } else if (popupdialog && SPVersion >= 14) {
                            Output = Output + boo + "><a onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + bpo + "', title:'Video', width:'" + pkk + "', height:'" + pjj + "'})}tdql1();\" href=\"#\">" + poo + "</a></div>";
                        } else {
                            Output = Output + boo + "><a href='javascript:' onClick=\"javascript:window.open('" + bpo + "','video','toolbar=0,location=0,directories=0,status=0,menubar=0,scrollbars=0,resizable=0,width=" + pkk + ",height=" + pjj + ",top=" + pmm + ",left=" + pll + "')\">" + poo + "</a></div>";
                        }
                    }

                    Output += "</div>";
                    // Centering wraps everything rendered so far, including a caption placed on
                    // top.
                    if (_CenterPlayer) Output = "<div style='width:100%; text-align:center'><center>" + Output + "</center></div>";
                }
                
                if (sl && !string.IsNullOrEmpty(capdt)) Output = Output + "<p class=AEMPvideocaption>" + capdt + "</p>";

                // With "bottom" the caption follows the player; "left" and "right" wrap player and
                // caption in a two-cell table.
                if (sl && (cellpos=="bottom")) Output = Output + cap33; else if (cellpos=="left") {
                    Output = "<table><tr><td class=AEMPtextcell valign=top style='padding:3px;" + capcst + "'>" + cap33 + "</td><td valign=top>" + Output + "</td></tr></table>";
                } else if (cellpos=="right") {
                    Output = "<table><tr><td valign=top>" + Output + "</td><td class=AEMPtextcell valign=top style='padding:3px;" + capcst + "'>" + cap33 + "</td></tr></table>";
                }
                
                if (trace) dmp = dmp + "<li><textarea rows=4 cols=70>" + arr.Replace("<","&lt;").Replace(">","&gt;") + "</textarea>";
                if (useHtml5_playlist) {
                    if (showtitle > 0) {
                        if (SetTitle && !cards) {
                            string xxd = "";
                            if (showtitle==3) xxd = ";padding-bottom:5px;margin-bottom:6px;border-bottom:1px solid gray";
                            Output += "<div id='AEMPCaption" + pc + "' class=AEMPcaption style='padding-top:5px;width:" + pwt + xxd + "'></div>";
                        }
                        if (showtitle == 2 || showtitle == 4) {
                            if (playlisttitle != "none") {
                                if (string.IsNullOrEmpty(playlisttitle) && notitle) playlisttitle = "Playlist";
                                if (string.IsNullOrEmpty(playlisttitlestyle) && notitle) playlisttitlestyle = "font-size:14px;border-bottom:1px solid #aaa;padding-bottom:2px;margin-top:9px;margin-bottom:3px";
                                arr = "<div class=AEMPplaylistcaption style='" + playlisttitlestyle + "'>" + playlisttitle + "</div>" + arr;
                            }
                        }
                        // Layout code 3 appends the playlist below the player, 4 puts it left and
                        // 1 or 2 put it right. The caption div above is filled by setCaption when
                        // an item is picked.
                        if (showtitle == 3) {
                            Output = Output + arr;
                        } else if (showtitle == 4) {
                            Output = "<table><tr><td valign=top style='padding:3px'>" + arf + arr + "</td><td valign=top>" + Output + "</td></tr></table>";
                        } else Output = "<table><tr><td valign=top>" + Output + "</td><td valign=top style='padding:3px'>" + arf + arr + "</td></tr></table>";
                    } else {
                        Output = Output + arr;
                    }
                }
            }

            WriteOutput(writer, header, footer, tiles, fs, isGallery, status);
        }

        // Scripting and final output
        private void WriteOutput(System.Web.UI.HtmlTextWriter writer, string header, string footer, bool tiles, string fs, bool isGallery, int status) {
            // Header and footer wrap the output after all layout wrapping. "{now}" in the footer
            // becomes the current long time.
            if (!string.IsNullOrEmpty(header)) Output = header + Output;

            if (!string.IsNullOrEmpty(footer)) {
                if (footer.Contains("{now}")) {
                    footer = footer.Replace("{now}",System.DateTime.Now.ToLongTimeString());
                }
                Output += footer;
            }
  
            if (SPVersion>=15) {
                Output += "<script type=\"text/javascript\">\n";
                // Loads the dialog script on demand so the showModalDialog calls in links work on
                // major version 15 and later.
                Output += "SP.SOD.executeFunc('sp.ui.dialog.js', 'SP.UI.ModalDialog.showModalDialog', null);\n";
                if (_ShowLikes) Output += "SP.SOD.registerSod('reputation.js', '/_layouts/15/reputation.js');";
                Output += "</script>\n";
            }
            if (SPVersion>=14) {
                Output += "<script type=\"text/javascript\">\n";
                // The upload dialog's return value posts back as "AEMPSplash_" plus the value,
                // which CreateChildControls picks up.
                Output += "function AEMPUploadCallback(dialogResult, returnValue) {\n";
                Output += "  if (returnValue != null) {\n";
                Output += "    var rc = 'AEMPSplash_' + returnValue;\n";
                Output += "    __doPostBack('__Page', rc);\n";
                Output += "  };\n";
                Output += "};\n";
                Output += "</script>\n"; 
            }
            writer.Write(Output);

            // Tiles get a default border and font, placed before the user CSS so the user CSS
            // wins.
            if (tiles) fs = ".AEMPitem {border:1px solid silver;font-size:12px} " + fs;
            if (lic != "") writer.Write("<br>" + lic);
            if (!string.IsNullOrEmpty(fs)) writer.Write("<style>" + fs + "</style>");

            // Adjust SPFx iframe height 
            if (isSPFx) {
                string ifr = HttpContext.Current.Request.QueryString["ifr"];
                string ifs = "<script type=\"text/javascript\">\n";
                // The parent page's iframe "AEIF_" plus the ifr value is resized to this part's
                // content height plus 10 pixels.
                ifs += "window.onload=function() {window.parent.document.getElementById('AEIF_" + HttpUtility.JavaScriptStringEncode(ifr) + "').height=document.getElementById('" + this.ClientID + "').scrollHeight + 10};\n";
                ifs += "</script>\n";
                writer.Write(ifs);
            }
            if (isGallery && status == 0) writer.Write("<div style='clear:both;font-size:12px;line-height:17px;box-sizing:border-box;width:100%;margin-top:6px;background:#eee;padding:8px'><a href='http://www.vendor.example/apps/page.asp?Q=5747' target=_blank><font color=#c00>Evaluation Version</font></a><br>&copy; 2023 <a href='http://www.vendor.example' target=_blank>VENDOR AG</a></div>");
            if (trace) writer.Write("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em;clear:both'>" + dmp + "</ul>");
        }


        [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
        public class LocalizedWebDescriptionAttribute : WebDescriptionAttribute
        {   
            private bool m_isLocalized;
            private string _resourceFile; 

            public LocalizedWebDescriptionAttribute()
            {
            }

            /// <summary>
            /// Without a resource file name the "core" resources are used.
            /// </summary>
            public LocalizedWebDescriptionAttribute(string Description) 
                : this(Description, "core") 
            {}  


            public LocalizedWebDescriptionAttribute(string Description, string resourceFile)
                : base(Description)
            {
                ResourceFile = resourceFile;
            }

            public string ResourceFile
            {
                set
                {
                    _resourceFile = value;
                }
                get
                {
                    return _resourceFile;
                }
            }

        
            public override string Description
            {
                get
                {
					// The resource is resolved on first read and cached for this attribute
					// instance. Later reads under another UI culture return the first culture's
					// text.
					if (!m_isLocalized)
					{
						DescriptionValue = Microsoft.SharePoint.Utilities.SPUtility.GetLocalizedString("$Resources:" + base.Description, ResourceFile, (uint) CultureInfo.CurrentUICulture.LCID);
						m_isLocalized = true;
					}
					return base.Description;
                }
            }
        }

        [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
        public class LocalizedWebDisplayNameAttribute : WebDisplayNameAttribute
        {   
            private bool m_isLocalized;
            private string _resourceFile; 

            public LocalizedWebDisplayNameAttribute()
            {
            }

            public LocalizedWebDisplayNameAttribute(string displayName) 
                : this(displayName, "core") 
            {}  


            public LocalizedWebDisplayNameAttribute(string displayName, string resourceFile)
                : base(displayName)
            {
                ResourceFile = resourceFile;
            }

            public string ResourceFile
            {
                set
                {
                    _resourceFile = value;
                }
                get
                {
                    return _resourceFile;
                }
            }

        
            public override string DisplayName
            {
                get
                {
					// Same one-time resolution as the description: the first UI culture read is
					// kept.
					if (!m_isLocalized)
					{
						DisplayNameValue = Microsoft.SharePoint.Utilities.SPUtility.GetLocalizedString("$Resources:" + base.DisplayName, ResourceFile, (uint) CultureInfo.CurrentUICulture.LCID);
						m_isLocalized = true;
					}
					return base.DisplayName;
                }
            }
        }
    }
}
