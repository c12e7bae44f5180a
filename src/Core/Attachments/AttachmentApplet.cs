/*
 * Runs the add-attachment dialog for a business object: InitView builds the component list
 * (catalog, attachment and link collection), stores its inputs in applet state and opens
 * AddAttachment.aspx as a modal child, whose InitialLoad fills the catalog controls. Picking a
 * catalog, by popup or by typing, goes through CatalogSelected, which loads the catalog, pushes
 * its path and unique-name flag to the client, and switches the page between file-server and EDMS
 * mode. An upload then enters AddNewDocument or AddNewEDMSDocument, which create the thumbnail,
 * store the attachment, link it to the business object, render it and close the dialog by script.
 * Requests share data only through string-keyed state values, which CleanUpStateSettings and
 * DefaultCloseRule remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Core.Web;
using Welririx.Core.Attachments;

namespace Welririx.Core.Attachments
{
    /// <summary>
    /// Applet For handling Attachment Components
    ///   - used to work out which catalog an attachment 
    ///     is going to, based on its xml.
    /// </summary>
	public class AttachmentApplet : VisualApplet
	{
        /// <summary>
        /// Control name read by OnCatalogTextChanged; it has the same text as _STATE_CATALOGID, and
        /// CatalogSelected writes the same name as a literal.
        /// </summary>
        private const string _CONTROL_CATALOG	= "CatalogID";

		/// <summary>
		/// Holds the object passed as vals[1] to InitView; AddNewEDMSDocument reads it back as the
		/// business object of the EDMS attachment.
		/// </summary>
		private const string _STATE_BOUND_BUSINESS_OBJECT = "BoundBusinessObject";
        /// <summary>
        /// Set only when CatalogSelected picks a catalog whose provider is not the file server.
        /// </summary>
        private const string _STATE_CATALOG_METADATA = "CatalogForMetaData";

		/// <summary>
		/// Same text as the literal "CatalogID" used in CatalogPopupClosed, OnCatalogTextChanged,
		/// CatalogSelected and both unique-name methods, so every one of them reads and writes this
		/// single slot.
		/// </summary>
		private const string _STATE_CATALOGID = "CatalogID";

        /// <summary>
        /// Chooses AddCatAttachment over AddFileAttachment in AddNewDocument; both InitView
        /// branches store false here.
        /// </summary>
        private const string _STATE_IS_CATALOG = "IsCatalog";
        /// <summary>
        /// True only when InitView runs in edit mode; while it is false, CatalogSelected saves the
        /// chosen catalog ID as the user's preference.
        /// </summary>
        private const string _STATE_CATALOG_SETUP = "IsCatalogSetup";

        /// <summary>
        /// Compared with catalog.Provider; any provider text other than this one is handled as EDMS
        /// throughout the class.
        /// </summary>
        private const string _PROVIDER_TYPE_FILE = "Fileserver Provider";
        private const string _PROVIDER_TYPE_EDMS = "EDMS";

        /// <summary>
        /// Loaded once, when the type is first initialized, and returned by AddFileAttachment when
        /// the same file is already linked from the same catalog.
        /// </summary>
        private static string DUPLICATE_ATTACHMENT_ERROR = DuplicateAttachments();
        
        /// <summary>
        /// Assigned in InitView and saved under "AttachmentApplet.m_info"; AddFileAttachment and
        /// AddNewEDMSDocument reload it from state before use, while AddCatAttachment and
        /// OutputAttachment read the field as it stands.
        /// </summary>
        private AttachmentInfo _info;
        /// <summary>
        /// Set through the ref argument of ImageUtility.CreateThumbnail, then copied into the
        /// rendered item by OutputAttachment, so thumbnail creation has to come first.
        /// </summary>
        private bool _IsGraphic;

        public static string DuplicateAttachments()
        {
            string sString = "";
            ServerApplication.Strings.LoadLocalString(ref sString, "DuplicateAttachments");
            return sString;
        }
		#region Functions

        /// <summary>
        /// Base loading runs first, and the controls are filled only when it succeeds. The
        /// AttachmentsCatalog component read here is the one InitView added to CompList, so
        /// InitView must have run before the modal page loads.
        /// </summary>
        protected override Result InitialLoad()
        {
            Result r = Result.Success;
            r += base.InitialLoad();
            if (r.IsSuccess)
            {
                //Add the Parent Page to the State so we can get to it from the subforms
                if (this.VContext.Page is AddAttachment)
                {
                    // Stored so CatalogSelected, running later for the sub-forms, can get back to
                    // the page; when the page is not an AddAttachment, the VContext itself is
                    // stored under the same key.
                    SaveStateValue("AddAttachment", this.VContext.Page);
                }
                else
                {
                    SaveStateValue("AddAttachment", this.VContext);
                }
                      
         
                /////////////////////////////////
                // Setup This applet Id
                SetControlValue("ApID", this.VContext.InstanceId);
                IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
                // An empty attachment ID turns the catalog URI path into an absolute URL for the
                // folder, ending in "/"; see CatalogURIPath for a worked case.
                SetControlValue("CatURIPath", CatalogURIPath(catalog.URIPath, ""));
                SetControlValue("IsEnsureUniqueFileName", catalog.IsEnsureUniqueFileName);
            }
            return r;
        }

        /// <summary>
        /// Removes every state key this applet writes, including the two literal keys, before the
        /// base cleanup runs.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            ClearStateValue(_STATE_IS_CATALOG);
            ClearStateValue(_STATE_BOUND_BUSINESS_OBJECT);
            ClearStateValue(_STATE_CATALOGID);
            ClearStateValue(_STATE_CATALOG_METADATA);
            ClearStateValue(_STATE_CATALOG_SETUP);
            // Clear the info about the new attachment
            ClearStateValue("AddAttachment");
            ClearStateValue("AttachmentApplet.m_info");
          
            base.CleanUpStateSettings();
        }


		/// <summary>
		/// Expects either a single int, the catalog key in edit mode, or an AttachmentInfo at
		/// vals[0] together with an object at vals[1] that is both the bound business object and
		/// the attachment link collection. A new ComponentList replaces CompList, so components
		/// from any earlier call are dropped.
		/// </summary>
		public Result InitView( object[] vals )
		{
            Result r = Result.Success;
            ComponentList AttachmentComp = new ComponentList(base.Context.CurrentUser);
            CompList = AttachmentComp;

            IAttachmentsCatalog attachmentCatalog = NewComponent<IAttachmentsCatalog>();

            if (vals.Length == 1
                && vals[0] is int)
            {
                ///////////////////////////////
                // Called from Edit
                attachmentCatalog.AttachmentsCatalogKey = (int)vals[0];
                // Loads by numeric key; the catalog's text ID then becomes the saved catalog ID.
                attachmentCatalog.LoadByKey();
                IAttachment att = (IAttachment)this.NewComponent("Welririx.Core.Attachments.Attachment");
                base.CompList.Add(att, "Attachment");
                SaveStateValue(_STATE_IS_CATALOG, false);
                SaveStateValue(_STATE_CATALOGID, attachmentCatalog.CatalogID);
                SaveStateValue(_STATE_CATALOG_SETUP, true);
            }
            else
            {
                ///////////////////////////////////
                // Called from New Attachment
                string sCatalogID = "";
                // The last catalog chosen in new mode is kept in preferences, so the dialog
                // reopens on it; with no preference the saved catalog ID is the empty string and
                // the catalog is not loaded.
                if (Preferences["CatalogIDPref"] != null)
                {
                    sCatalogID = Preferences["CatalogIDPref"].ToString();
                    attachmentCatalog.CatalogID = sCatalogID;
                    attachmentCatalog.LoadByID();
                }
                SaveStateValue(_STATE_IS_CATALOG, false);
                SaveStateValue(_STATE_CATALOGID, sCatalogID);
                SaveStateValue(_STATE_CATALOG_SETUP, false);
                // Any shape other than a single int reaches this cast, so vals[0] must be an
                // AttachmentInfo and vals[1] must be present.
                _info = (AttachmentInfo)vals[0];


                /////////////////////////////////
                // Setup This applet Id
                _info.AppID = this.VContext.InstanceId;

                /////////////////////////////////
                // Get the Business Object 
                // and add it to the state
                // Also add it to CompList
                IComponent bo = (IComponent)vals[1];
                // The same object is cast again below to IAttachmentLinkCollection, so it has to
                // implement both interfaces.
                this.SaveStateValue(_STATE_BOUND_BUSINESS_OBJECT, bo);

                ///////////////////////////////////
                // Create the Attachment Components
               
                IAttachment att = (IAttachment)this.NewComponent("Welririx.Core.Attachments.Attachment");
                base.CompList.Add(att, "Attachment");
                IAttachmentLinkCollection attachmentLinks = (IAttachmentLinkCollection)vals[1];
                // The link collection's key is set from the info's MainKey, tying new links to
                // that record.
                attachmentLinks.PrimaryKey = _info.MainKey;
                base.CompList.Add(attachmentLinks, "AttachmentLink");
            }
            // Both branches register the catalog under "AttachmentsCatalog", the ID every later
            // lookup uses; in edit mode _info is not assigned in this call, so the field's current
            // value is what gets saved.
            base.CompList.Add(attachmentCatalog, "AttachmentsCatalog");
            SaveStateValue("AttachmentApplet.m_info", _info);

			string AppPath = PagePath + "/AddAttachment.aspx";
			// Logs the page path at debug severity before the window is requested.
			ServerApplication.LogEntry( "VisualApplet.OpenWindow", ResultSeverity.Debug, 0, AppPath );

            string windowWidth = "8000";
            string windowHeight = "6000";

			// The dialog is opened on the client: the script carries the page path, this applet's
			// moniker and instance ID, the two size values and the caption, with the null
			// arguments passed through unchanged.
			string script = string.Format( "openModalChild( {0}, {1}, {2}, null, {3}, {4}, {5}, null )", 
                JSUtils.Quote(AppPath),
                JSUtils.Quote( base.Context.Moniker.MonikerName ),  
				JSUtils.Quote( base.Context.InstanceId ), 
                windowWidth,
                windowHeight,
                JSUtils.Quote("Add New Attachment"));

			CmdRenderScript cmd = new CmdRenderScript( script );
			base.Page.AddCommand( cmd );

            return Result.Success;
		}

        public Result XferFailedRule(string msg)
        {
            Result result = Result.Success;
            string filename = "";

            if (msg.LastIndexOf("::") > 0)
            {
                filename = msg.Substring(0, msg.LastIndexOf("::"));
                msg = msg.Substring(msg.LastIndexOf("::") + 2);
            }

            // Line breaks are removed before the text goes to the message box.
            msg = msg.Replace("\r", "");
            msg = msg.Replace("\n", "");
            OutputMessage(msg);
            SetControlValue("Attachment", filename);

            return result;
        }

        /// <summary>
        /// Removes escaped "\r" and "\n" sequences written as backslash and letter first, then the
        /// real control characters, and shows what is left; the result is always Success.
        /// </summary>
        public Result SaveEDMSAttachmentFailedRule(string msg)
        {
            Result result = Result.Success;
            msg = msg.Replace("\\r", "");
            msg = msg.Replace("\\n", "");

            msg = msg.Replace("\r", "");
            msg = msg.Replace("\n", "");

            OutputMessage(msg);

            return result;
        }

        /// <summary>
        /// Callback for the popup opened by CatalogPopupRule. For each selected row, the first cell
        /// bound to AttachmentsCatalog.CatalogID is saved as the catalog ID and selected; the break
        /// leaves only the cell loop, so with several rows selected each one runs CatalogSelected
        /// and the last one decides the outcome.
        /// </summary>
        public Result CatalogPopupClosed(params object[] val)
        {
            Result result = Result.Success;
            if (val != null && val.Length > 0 && val[0] is GridState)
            {
                GridState gridState = val[0] as GridState;
                if (gridState != null && gridState.SelectedRows.Count > 0)
                {
                    foreach (GridState.GridRow row in gridState.SelectedRows)
                    {
                        foreach (GridState.GridCell gridCell in row.Cells)
                        {
                            if (gridCell.Column.ID != null && gridCell.Column.Bind.CompareTo("AttachmentsCatalog.CatalogID") == 0)
                            {
                                //Save the state value
                                SaveStateValue("CatalogID", gridCell.Value.ToString());
                                result += CatalogSelected();
                                break;
                            }//if
                        }//foreach
                    }//foreach
                }//if
            }//if
            return result;
        }

        public Result OnCatalogTextChanged()
        {
            Result result = Result.Success;
            // A control value that is not a string arrives here as null, and state stays as it
            // was; an empty string is still saved and selected.
            string sCatalogID = GetControlValue(_CONTROL_CATALOG) as string;
            if (sCatalogID != null)
            {
                SaveStateValue("CatalogID", sCatalogID);
                result = CatalogSelected();
            }
            return result;
        }


        public string GetUniqueAttachmentFilePathName(string suppliedAttachmentFilePathName)
        {
            string returnFileName = NullDefault.StringDefault;

            // The flag checked here comes from the catalog as loaded before this call; the reload
            // below can change it, so it is checked again at the collision.
            if (IsEnsureUniqueFileName() && suppliedAttachmentFilePathName!=null)
            {
                Result result = Result.Success;

                string CatalogID = (string)GetStateValue("CatalogID");


                IAttachmentsCatalog initAttachmentsCatalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
                initAttachmentsCatalog.CatalogID = CatalogID;
                result += initAttachmentsCatalog.LoadByID();

                string justFile = "";
                string folderPath = "";
                string sCheckFile = "";

                justFile = System.IO.Path.GetFileName(suppliedAttachmentFilePathName);

                //get folder for file copying
                if (initAttachmentsCatalog.Provider == _PROVIDER_TYPE_FILE)
                {
                    // File-server catalogs store under their URI path below the site root, mapped
                    // to a physical folder.
                    folderPath = HttpContext.Current.Server.MapPath("/" + initAttachmentsCatalog.URIPath + "/");
                }
                else
                {
                    // EDMS catalogs stage uploads in the configured temporary upload URL under the
                    // application path.
                    folderPath = HttpContext.Current.Server.MapPath(
                        Welririx.Core.Web.HttpUtility.UrlCombine(HttpContext.Current.Request.ApplicationPath, 
                        ServerApplication.SysConfig.Config.Attachments.TemporaryEDMSUploadUrl)
                        );
                }

                if (System.IO.File.Exists(folderPath + justFile))
                {
                    if (initAttachmentsCatalog.IsEnsureUniqueFileName)
                    {
                        Utils.FileUtils fileUtilities = new Welririx.Core.Utils.FileUtils();
                        sCheckFile = fileUtilities.GetUniqueFileName(folderPath + justFile);
                    }
                    else
                    {
                        sCheckFile = justFile;
                    }
                }
                else
                {
                    sCheckFile = justFile;
                }

                // Only the file name changes; the caller's directory is kept and joined with a
                // forward slash.
                returnFileName = System.IO.Path.GetDirectoryName(suppliedAttachmentFilePathName) + "/" + sCheckFile;
            }
            
            return returnFileName;            
        }


        /// <summary>
        /// Runs the same catalog reload and collision check as GetUniqueAttachmentFilePathName, but
        /// against the decorated Attachment control, writing the adjusted path back joined with a
        /// backslash and putting the bare name into ebAttachmentName as the default attachment
        /// name. An empty or missing path does nothing and returns Success.
        /// </summary>
        public Result OnAttachmentFileChanged()
        {
            Result result = Result.Success;
            string fullPath = GetControlValue(GetDecoratedName("Attachment")) as string;
            
            if (!string.IsNullOrEmpty(fullPath))
            {
                string CatalogID = (string)GetStateValue("CatalogID");


                IAttachmentsCatalog initAttachmentsCatalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
                initAttachmentsCatalog.CatalogID = CatalogID;
                result += initAttachmentsCatalog.LoadByID();

                string justFile = "";
                string folderPath = "";
                string sCheckFile = "";

                justFile = System.IO.Path.GetFileName(fullPath);


                //get folder for file copying
                if (initAttachmentsCatalog.Provider == _PROVIDER_TYPE_FILE)
                {
                    folderPath = HttpContext.Current.Server.MapPath("/" + initAttachmentsCatalog.URIPath + "/");
                }
                else
                {
                    folderPath = HttpContext.Current.Server.MapPath(
                        Welririx.Core.Web.HttpUtility.UrlCombine(HttpContext.Current.Request.ApplicationPath, 
                        ServerApplication.SysConfig.Config.Attachments.TemporaryEDMSUploadUrl)
                        );
                }



                if (System.IO.File.Exists(folderPath + justFile))
                {
                    if (initAttachmentsCatalog.IsEnsureUniqueFileName)
                    {
                        Utils.FileUtils fileUtilities = new Welririx.Core.Utils.FileUtils();
                        sCheckFile = fileUtilities.GetUniqueFileName(folderPath + justFile);
                    }
                    else
                    {
                        sCheckFile = justFile;
                    }
                }
                else
                {
                    sCheckFile = justFile;
                }



                result += SetControlValue(GetDecoratedName("Attachment"),
                    System.IO.Path.GetDirectoryName(fullPath) + "\\" + sCheckFile);
                // Add the filename
                //add default file name
                result = SetControlValue(GetDecoratedName("ebAttachmentName"), sCheckFile);
            }
            return result;
        }

        /// <summary>
        /// Builds an absolute URL from the request's scheme, host and port plus the catalog path.
        /// For a request whose PathAndQuery is "/app/page.aspx?x=1", removing it leaves only
        /// scheme, host and port as the root; with uriPath "/Files/Cat1" and an empty ID, uriresult
        /// is "/Files/Cat1/", its leading slash is dropped, and the result is root +
        /// "/Files/Cat1/".
        /// </summary>
        private string CatalogURIPath(string uriPath, string attachment_id)
        {
            string uriresult = "";
            uriresult = string.Format("{0}/{1}", uriPath, attachment_id);
            Uri appLocation = new Uri(HttpContext.Current.Request.Url.ToString());


            string root = appLocation.AbsoluteUri.Replace(appLocation.PathAndQuery, "");
            if (!root.EndsWith("/"))
            {                
                root = string.Format("{0}/", root);
            }

            if (uriresult.StartsWith("/"))
            {
                root = string.Format("{0}{1}", root, uriresult.Substring(1));
            }
            else
            {
                root = string.Format("{0}{1}", root, uriresult);
            }


            // Backslashes from Windows-style URI paths are turned into URL slashes.
            if (root.Contains("\\"))
            {
                root = root.Replace("\\", "/");
            }

            return root;
        }

        /// <summary>
        /// Works from the catalog ID saved in state. It loads the catalog, pushes its ID, paths and
        /// unique-name flag to the client controls, stores the preference only outside edit mode,
        /// and queues a script that refreshes the path and switches the page to file or EDMS mode.
        /// </summary>
        private Result CatalogSelected()
        {
            Result result = Result.Success;
            string CatalogID = (string)GetStateValue("CatalogID");
            IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
            catalog.CatalogID = CatalogID;

            catalog.LoadByID();
            SetControlValue("CatalogID", catalog.CatalogID);
            SetControlValue("Catpath", catalog.URIPath);
            SetControlValue("CatURIPath", CatalogURIPath(catalog.URIPath,""));
            SetControlValue("IsEnsureUniqueFileName", catalog.IsEnsureUniqueFileName);
            
            if(!GetStateValue<bool>(_STATE_CATALOG_SETUP))
                Preferences["CatalogIDPref"] = catalog.CatalogID;

            string cmd;
            if (catalog.Provider == _PROVIDER_TYPE_FILE)
            {
                cmd = "GetCurrentView().UpdateCatPath();"
                        + "GetCurrentView().SetCatalogIsFileProvider();";
            }
            else
            {                
                //Save catalog in viewstate, later needed by getEDMSmetadata()
                AddAttachment vcontextpage = (AddAttachment)GetStateValue("AddAttachment");
                // Kept in state for the EDMS metadata step, which needs the selected catalog after
                // this request ends.
                SaveStateValue(_STATE_CATALOG_METADATA, catalog);

                cmd = "GetCurrentView().UpdateCatPath();"
                        + "GetCurrentView().SetCatalogIsEDMSProvider();";
            }

            CmdRenderScript script = new CmdRenderScript(cmd);
            base.Page.AddCommand(script);
            return result;
        }

        /// <summary>
        /// Loads the catalog only when the requested ID differs from the loaded one, and returns
        /// the file-server or EDMS constant. An empty CatID clears a loaded catalog and returns
        /// null, as does an empty CatID when nothing is loaded. CatID must not be null on the paths
        /// that read its Length.
        /// </summary>
        public string LoadCatalogProviderType(string CatID)
        {
            string provider = null;
            IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
            
            if (catalog.IsLoaded)
            {
                if (catalog.CatalogID != CatID)
                {
                    if (CatID.Length > 0)
                    {
                        catalog.CatalogID = CatID;
                        catalog.LoadByID();
                        
                        if (catalog.Provider == _PROVIDER_TYPE_FILE)
                        {
                            provider = _PROVIDER_TYPE_FILE;
                        }
                        else
                        {
                            provider = _PROVIDER_TYPE_EDMS;
                        }
                    }
                    else
                    {
                        catalog.Clear();                        
                    }
                }
                else
                {
                    if (catalog.Provider == _PROVIDER_TYPE_FILE)
                    {
                        provider = _PROVIDER_TYPE_FILE;
                    }
                    else
                    {
                        provider = _PROVIDER_TYPE_EDMS;
                    }
                }
            }
            else
            {
                if (CatID.Length > 0)
                {
                    catalog.CatalogID = CatID;
                    catalog.LoadByID();


                    if (catalog.Provider == _PROVIDER_TYPE_FILE)
                    {
                        provider = _PROVIDER_TYPE_FILE;
                    }
                    else
                    {
                        provider = _PROVIDER_TYPE_EDMS;
                    }
                }                
            }            

            return provider;
        }

        /// <summary>
        /// Answers false while the catalog component is not loaded, whatever its flag holds.
        /// </summary>
        public bool IsEnsureUniqueFileName()
        {
            bool isEnsureUniqueFileName = false;
            IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");

            if (catalog.IsLoaded)
            {    
                isEnsureUniqueFileName = catalog.IsEnsureUniqueFileName;
            }
            return isEnsureUniqueFileName;
        }
        /// <summary>
        /// Follows the same load-or-clear rules as LoadCatalogProviderType, but returns the URI
        /// path; the result is null when CatID is empty.
        /// </summary>
        public string LoadCatalogPath(string CatID)
        {
            string loadPath = null;
            IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");

            if (catalog.IsLoaded)
            {
                if (catalog.CatalogID != CatID)
                {
                    if (CatID.Length > 0)
                    {
                        catalog.CatalogID = CatID;
                        catalog.LoadByID();
                        loadPath = catalog.URIPath;
                    }
                    else
                    {
                        catalog.Clear();
                    }
                }
                else
                {
                    loadPath = catalog.URIPath;
                }                
            }
            else
            {
                if (CatID.Length > 0)
                {
                    catalog.CatalogID = CatID;
                    catalog.LoadByID();
                    loadPath = catalog.URIPath;
                }
            }

            return loadPath;
        }

        /// <summary>
        /// Opens the catalog picker as a child applet; the choice comes back through
        /// CatalogPopupClosed.
        /// </summary>
        public Result CatalogPopupRule()
        {
            string caption = "/Add Attachment";
            return CallChildApplet( "Welririx.Core.Attachments.AttachmentCatalogPopupApplet",
                 new Welririx.UI.Web.Events.EventDelegate( CatalogPopupClosed ),
                true, caption );
        }

        public Result AddNewDocument(string attachmentName, string file, string Description)
        {
            // The same rights check and path split as a posted upload.
            return AddNewDocument(attachmentName, file, Description, null, true);
        }

        public Result AddNewDocument(string attachmentName, string file, string Description,
            Dictionary<string, string> metadataDictionary, bool bClose)
        {
            Result result = Result.Success;
            bool IsValidButton = false;
            string sPath = "";
            string sFileName = "";
            sPath = file.Substring(0, file.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            sFileName = file.Substring(file.LastIndexOfAny(new[] { '\\', '/' }) + 1);

            IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
            if (catalog != null)
            {
                IsValidButton = CurrentUser.HaveAccRight("Resource/Attachments Catalog/" + catalog.CatalogID + "/Add Attachment", "Resource/Attachments Catalog/" + catalog.CatalogID + "/Add Attachment");
            }
            if (IsValidButton)
            {
                // Unboxes a saved bool, so InitView must have stored this key earlier in the
                // session.
                if ((bool)GetStateValue(_STATE_IS_CATALOG))
                {
                    result = AddCatAttachment(attachmentName, sPath, sFileName, Description, metadataDictionary, bClose);
                }
                else
                {
                    result = AddFileAttachment(attachmentName, sPath, sFileName, Description, metadataDictionary, bClose);
                }
            }
            else
            {
                string sTemp = "";
                ServerApplication.Strings.LoadLocalString(ref sTemp, "InsufficientAccess");
                result = new Result(0L, ResultSeverity.Recoverable, sTemp);
            }
            return result;
        }

        public void OutputMessage(string msg)
        {
            base.OpenMessageBox(msg);
        }

        //This will cause the applet to close also - not indicicitive of the action implied by the name.
        public override Result DefaultCloseRule()
        {
            // This method itself clears only the info and page keys; the catalog keys are removed
            // by CleanUpStateSettings.
            ClearStateValue("AddAttachment");
            ClearStateValue("AttachmentApplet.m_info");
            return base.DefaultCloseRule();
        }

        /// <summary>
        /// Posts a CloseAndCallParent event back to this applet on the client instead of closing at
        /// once, so the close runs in a later round trip. base.Page must be a SubmitFrame.
        /// </summary>
        public Result CloseAttachmentView()
        {
            Result result = Result.Success;
            string script;

            SubmitFrame page = base.Page as SubmitFrame;
            script = "addEvent( \"" + page.GetApID() + "\",";
            script += "\"Welririx.Core.Attachments.AttachmentApplet\", \"CloseAndCallParent\" );\r\n";
            script += "eventAdded();\r\n";

            page.AddCommand(script);

            return result;
        }

        public void CallParentDelegate()
        {
            string script;

            // Raises CloseAttachment on CatalogApplet under the parent delegate's applet ID.
            SubmitFrame page = base.Page as SubmitFrame;
            script = "addEvent( \"" + base.ParentDelegate.AppletID + "\",";
            script += "\"Welririx.Core.Attachments.CatalogApplet\", \"CloseAttachment\" );\r\n";

            script += "eventAdded();\r\n";

            page.AddCommand(script);
        }
        
        /// <summary>
        /// Queues the parent delegate's method in the window that opened the modal, reached through
        /// dialogArguments.opener, and then runs DefaultCloseRule; the script is added before the
        /// close so it goes out with it.
        /// </summary>
        public void CloseAndCallParent()
        {
            string script = "instance.dialogArguments.opener.GetCurrentView().addEvent( \"" + base.ParentDelegate.AppletID + "\",";
            script += "\"" + base.ParentDelegate.Moniker + "\", \"" + base.ParentDelegate.Method + "\" );\r\n";

            script += "instance.dialogArguments.opener.GetCurrentView().eventAdded();\r\n";

            CmdRenderScript cmd = new CmdRenderScript(script);

            base.Page.AddCommand(cmd);

            DefaultCloseRule();
        }

        /// <summary>
        /// Renders the new attachment in the parent list only when the user has the view right for
        /// this catalog; the delete command is shown only with the delete right. The thumbnail is
        /// checked and repaired at the info's size first, and Append with RemoveAllAttachmentsFirst
        /// false keeps the items already listed.
        /// </summary>
        protected void OutputAttachment(IAttachmentsCatalog catalog, IAttachment attachment)
        {
            bool viewAttachment = base.CurrentUser.HaveAccRight("Resource/Attachments Catalog/" + catalog.CatalogID + "/View Attachment", "Resource/Attachments Catalog/" + catalog.CatalogID + "/View Attachment");
            bool showDelete = CurrentUser.UserInfo.HaveAccRight("Resource/Attachments Catalog/" + catalog.CatalogID + "/Delete Attachment", "Resource/Attachments Catalog/" + catalog.CatalogID + "/Delete Attachment");

            if (viewAttachment)
            {
                List<CmdAttachmentItem> items = new List<CmdAttachmentItem>();

                ImageUtility.CheckAndFixThumbnail(attachment, _info.ThumbnailWidth, _info.ThumbnailHeight);

                CmdAttachmentItem item = new CmdAttachmentItem();
                item.AttachmentKey = attachment.AttachmentKey;
                item.CatalogKey = catalog.AttachmentsCatalogKey;
                item.Filename = attachment.AttachmentID;
                // The thumbnail URL is site-rooted, as "/" + ThumbnailPath + "/" + ThumbFile.
                item.ThumbnailUrl = string.Format("/{0}/{1}", catalog.ThumbnailPath, attachment.ThumbFile);
                item.Description = attachment.Description;
                item.IsGraphic = _IsGraphic;
                // EDMS items carry the catalog ID as their moniker; file-server items carry the
                // moniker of the attachment's catalog.
                item.Moniker = (catalog.Provider != _PROVIDER_TYPE_FILE) ? catalog.CatalogID : attachment.Catalog.MonikerName;
                item.ShowDeleteCommand = showDelete;

                items.Add(item);

                CmdAddAttachments cmd = new CmdAddAttachments(VContext.InstanceId, _info.ID, CmdAddAttachments.LoadMethods.Append, items.ToArray());
                cmd.RemoveAllAttachmentsFirst = false;
                base.Page.AddCommand(cmd);
            }
        }

        /// <summary>
        /// Rejects a name longer than the AttachmentName column, then fills a new attachment,
        /// creates its thumbnail and stores it through AddAttachment with the path and metadata. If
        /// the thumbnail step returns false, nothing is stored and Success is returned.
        /// </summary>
        public Result AddCatAttachment(string AttachmentName, string Path, string FileName, string Description,
            Dictionary<string, string> metadataDictionary, bool bClose)
        {
            Result result = Result.Success;
            IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
            IAttachment attachment = (IAttachment)NewComponent("Welririx.Core.Attachments.Attachment");
            int AttachColumnSize = GetAttachmentColumnLength(attachment, "AttachmentName");

            if (AttachmentName.Length > AttachColumnSize)
            {
                string msg = ServerApplication.Strings.LoadLocalString("MaxFileAttachmentLength");

                // When the localized text has placeholders that do not fit the two arguments, the
                // unformatted text is used as it is.
                try
                {
                    msg = string.Format(msg, AttachmentName.Length, AttachColumnSize);
                }
                catch { }

                return new Result(0L, ResultSeverity.Recoverable, msg);
            }

            string ThumbFile = null;

            if ((catalog != null) && (attachment != null))
            {

                attachment.Catalog = catalog;
                attachment.AttachmentID = FileName;
                attachment.Description = Description;

                // A name equal to NullDefault.StringDefault after trimming falls back to the file
                // name.
                if (AttachmentName.Trim().Equals(NullDefault.StringDefault))
                    attachment.AttachmentName = FileName;
                else
                    attachment.AttachmentName = AttachmentName;

                // An empty description is stored as a single space, as in the other add paths.
                if (attachment.Description == "")
                {
                    attachment.Description = " ";
                }

                // Also sets _IsGraphic, which OutputAttachment reads later.
                bool IsValid = ImageUtility.CreateThumbnail(Path, FileName, _info.ThumbnailWidth, _info.ThumbnailHeight, ref ThumbFile, ref _IsGraphic);

                if (IsValid)
                {
                    attachment.ThumbFile = ThumbFile;

                    result = attachment.AddAttachment(catalog, attachment, Path, metadataDictionary, null);

                    if (!result.IsSuccess)
                    {
                        OutputMessage( result.Description );
                    }
                    else if (bClose)
                    {
                        // The parent is told and the dialog closes only after a successful store
                        // with bClose set.
                        CloseAndCallParent();
                    }
                }
            }

            return result;
        }
        	
        /// <summary>
        /// Loads the provider assembly from its configured file path and creates the configured
        /// class by full name; Assembly.CreateInstance gives null when the type is not found, so
        /// the caller can receive null.
        /// </summary>
        public static Welririx.Core.DocumentManagement.IEDMSProvider GetEDMSProvider(Welririx.Core.ConfigurationNew.Derived.DocumentProviders.DocumentProviderElement providerConfig)
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFile(providerConfig.AssemblyLocation);

            return (Welririx.Core.DocumentManagement.IEDMSProvider)assembly.CreateInstance(providerConfig.ProviderFullClassName);
        }

        /// <summary>
        /// With formulaKey 0, returns the business object's moniker and primary key, or "NA" and ""
        /// without one. Otherwise it runs the configured event with the business object and the
        /// empty dictionary as arguments, so the event fills the dictionary, and a failure is
        /// raised as an exception. A non-zero key needs a non-null businessObject, since its
        /// UserInfo is read.
        /// </summary>
        public static SortedDictionary<string,string> GetEDMSMetadata(int formulaKey, IComponent businessObject)
        {
            SortedDictionary<string, string> metadataArray = new SortedDictionary<string,string>();

            if (formulaKey == 0)
            {
                if (businessObject != null)
                {
                    metadataArray.Add("Moniker", businessObject.MonikerName);
                    metadataArray.Add("PrimaryKey", businessObject.PrimaryKey.ToString());
                }
                else
                {
                    metadataArray.Add("Moniker", "NA");
                    metadataArray.Add("PrimaryKey", "");
                }
            }
            else
            {
                object instance = new Object();
                Result result = ServerApplication.InvokeSpecificEvent(formulaKey, businessObject.UserInfo, ref instance, new Object[] { businessObject, metadataArray });
                if (!result.IsSuccess)
                {
                    throw new Exception(result.Description);
                }
            }
            return metadataArray;
        }

        /// <summary>
        /// Adds a document held by the EDMS provider. The key type of the saved info decides the
        /// binding: a non-empty string key or an int key above 1 stores the link directly with
        /// elAtt.Add, and any other key adds it to the bound link collection. For example, MainKey
        /// 5 stores directly and MainKey 1 binds to the collection.
        /// </summary>
        public Result AddNewEDMSDocument(string attachmentName, string sPathFileName, string sDescription,
            Dictionary<string, string> metadataDictionary, bool bClose)
        {
            Result result = Result.Success;
            try
            {
                string sFileName;
                sFileName = System.IO.Path.GetFileName(sPathFileName);
                bool bBindToBusinessObject = true;
                IAttachmentLink elAtt = null;

                // Reloaded from state because the dialog's later requests need the info InitView
                // saved.
                _info = (AttachmentInfo)GetStateValue("AttachmentApplet.m_info");
                string mon = _info.Moniker.Substring(0, _info.Moniker.IndexOf("Collection"));

                /////////////////////////////////////////
                // Check if its eng layer or bo layer att
                switch (_info.KeyType)
                {
                    case "System.String":
                        if ((string)_info.MainKey != "")
                            bBindToBusinessObject = false;
                        // else it is null / "" so keep it as engineering layer attachment
                        break;
                    case "System.Int32":
                        if ((int)_info.MainKey > 1)
                            bBindToBusinessObject = false;
                        break;
                }

                IAttachmentLinkCollection AttachCollection = (IAttachmentLinkCollection)CompList.GetByID("AttachmentLink");

                IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
                IAttachment attachment = (IAttachment)NewComponent("Welririx.Core.Attachments.Attachment");

                // Uses the CatalogID already set on the component by CatalogSelected or one of the
                // load helpers.
                result = catalog.LoadByID();

                // If it loaded ok see if we got data from the db
                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    attachment.Catalog = catalog;
                    attachment.AttachmentID = sFileName;
                    attachment.Description = sDescription;
                    attachment.AttachmentName = attachmentName;

                    if (attachment.Description == "")
                    {
                        attachment.Description = " ";
                    }

                    
                    // The EDMS link copies the plain attachment and keeps the full uploaded path
                    // as its EDMS file name.
                    elAtt = (IAttachmentLink)NewComponent("Welririx.Core.Attachments.EDMSAttachment");
                    elAtt.Attachment.CopyFrom(attachment, true);
                    elAtt.Attachment.EDMSFilename = sPathFileName;
                    elAtt.Attachment.BusinessObject = (IComponent)this.GetStateValue(_STATE_BOUND_BUSINESS_OBJECT);
                    // With string keys, the parent of the stored business object is attached
                    // instead of the object itself.
                    if (elAtt.Attachment.BusinessObject != null && _info.KeyType == "System.String")
                    {
                        elAtt.Attachment.BusinessObject = (IComponent)elAtt.Attachment.BusinessObject.Parent;
                    }

                    elAtt.SetDirty();


                    ////////////////////////////////////////
                    // At this stage we insert the record and 
                    // just to do it..
                    // Ensure we are in transaction mode
                    if (bBindToBusinessObject)
                    {
                        // The bound path closes through CloseAttachmentView, a client round trip,
                        // while the direct path calls CloseAndCallParent at once.
                        result += AttachCollection.Add(elAtt);
                        if (result.IsSuccess)
                        {
                            if (bClose)
                            {
                                result += CloseAttachmentView();
                            }                            
                        }
                    }
                    else // add through the attachment component
                    {
                        result = elAtt.Add();
                        if (result.IsSuccess)
                        {
                            if (bClose)
                            {
                                CloseAndCallParent();
                            }
                        }
                    }

                    // With bClose set, the parent list is fully refreshed from the link
                    // collection, whether or not the add succeeded.
                    if (bClose)
                    {
                        CmdAddAttachments cmd = new CmdAddAttachments(VContext.InstanceId, _info.ID, CmdAddAttachments.LoadMethods.FullRefresh);
                        cmd.BusinessObject = AttachCollection;
                        base.Page.AddCommand(cmd);
                    }

                    if (result.IsSuccess)
                    {
                        // On success the catalog is cleared, so the next add has to load it again.
                        catalog.Clear();
                    }
                }
                else
                {
                    string sTemp = "";
                    ServerApplication.Strings.LoadLocalString(ref sTemp, "InvalidCatalog");
                    OutputMessage(sTemp);
                }
            }
            catch (System.IO.FileNotFoundException fnfex)
            {
                result += new Result(0L, ResultSeverity.Recoverable, fnfex.Message);
            }
            catch (Exception ex)
            {
                result += new Result(0L, ResultSeverity.Error, ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Stores a file-server attachment and links it. The link moniker is the info moniker cut
        /// at its first "Collection": "OrderAttachmentLinkCollection" gives "OrderAttachmentLink".
        /// Steps run in order: name-length check, catalog load, thumbnail, duplicate check,
        /// attachment.Add, then either add to the bound collection or create and save a separate
        /// link record.
        /// </summary>
        public Result AddFileAttachment(string AttachmentName, string Path, string FileName, string Description,
            Dictionary<string, string> metadataDictionary, bool bClose)
        {
            Result result = Result.Success;
            bool bBindToBusinessObject = true;
            string sTemp = "";
            IAttachmentLink elAtt = null;

            // With no saved info, a default AttachmentInfo is used, and no link moniker is derived
            // from it.
            _info = (AttachmentInfo)GetStateValue("AttachmentApplet.m_info") ?? new AttachmentInfo();
            if (_info.Moniker != null)
            {
                sTemp = _info.Moniker.Substring(0, _info.Moniker.IndexOf("Collection"));
            }
            IAttachmentLinkCollection AttachCollection = (IAttachmentLinkCollection)CompList.GetByID("AttachmentLink");
            string pkName = string.Empty;
            object pkValue = null;
            bool pkValueEmpty=true;

            if (AttachCollection != null)
            {
                // The collection's own key value is the fallback link target when the info carries
                // no usable MainKey.
                pkName = AttachmentsCtl.GetPrimaryKeyName(AttachCollection);
                pkValue = AttachCollection.GetProperty(pkName);

                pkValueEmpty = Component.IsEmptyValue(pkValue) || Component.IsNullRecValue(pkValue);
            }

            /////////////////////////////////////////
            // Check if its eng layer or bo layer att
            switch (_info.KeyType)
            {
                case "System.String":
                    if ((string)_info.MainKey != "")
                    {
                        bBindToBusinessObject = false;
                        pkValue = (string)_info.MainKey;
                    }
                    else// else it is null / "" so keep it as engineering layer attachment
                    if (!pkValueEmpty)
                    {
                        bBindToBusinessObject = false;
                    }
                    break;
                case "System.Int32":
                    if ((int)_info.MainKey > 1)
                    {
                        bBindToBusinessObject = false;
                        pkValue = (int)_info.MainKey;
                    }
                    else 
                    if (!pkValueEmpty)
                    {
                        bBindToBusinessObject = false;
                    }
                    break;
            }
            IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
            IAttachment attachment = (IAttachment)NewComponent("Welririx.Core.Attachments.Attachment");

            //check if attachment name is bigger than database defined length
            int AttachColumnSize = GetAttachmentColumnLength(attachment, "AttachmentName");
            
            // Checked before the catalog is loaded, so an over-long name returns before any work
            // is done.
            if (AttachmentName.Length > AttachColumnSize)
            {
                string msg = ServerApplication.Strings.LoadLocalString("MaxFileAttachmentLength");

                try
                {
                    msg = string.Format(msg, AttachmentName.Length, AttachColumnSize);
                }
                catch { }

                return new Result(0L, ResultSeverity.Recoverable, msg);
            }

            result = catalog.LoadByID();

            // If it loaded ok see if we got data from the db
            if (result.IsSuccess && !result.IsNoDataFound)
            {
                attachment.Catalog = catalog;
                attachment.AttachmentID = FileName;
                attachment.Description = Description;
                attachment.AttachmentName = string.IsNullOrEmpty(AttachmentName) ? FileName : AttachmentName;

                if (attachment.Description == "")
                {
                    attachment.Description = " ";
                }
                string ThumbFile = null;
                bool bThumb = ImageUtility.CreateThumbnail(Path, FileName, _info.ThumbnailWidth, _info.ThumbnailHeight, ref ThumbFile, ref _IsGraphic);

                if (bThumb)
                {
                    attachment.ThumbFile = ThumbFile;

                    ////////////////////////////////////////
                    // At this stage we insert the record and 
                    // just to do it..
                    // Ensure we are in transaction mode

                    bool notFoundAttachment = true;

                    // A file already linked from this catalog is refused before anything is stored

                    if (AttachCollection != null)
                    {
                        // Only the file name and the catalog key are compared, so "a.pdf" chosen
                        // from two different folders still counts as the same file. The loop does
                        // not stop at a match; it only sets the flag.
                        foreach (IAttachmentLink attachmentLink in AttachCollection)
                        {
                            if (attachmentLink.Attachment.AttachmentID == attachment.AttachmentID
                            && attachmentLink.Attachment.Catalog.AttachmentsCatalogKey == attachment.Catalog.AttachmentsCatalogKey)
                            {
                                notFoundAttachment = false;
                            }
                        }
                    }

                    if (!notFoundAttachment)
                    {
                        return new Result(0L, ResultSeverity.Recoverable, DUPLICATE_ATTACHMENT_ERROR);
                    }

                    try
                    {
                        // A failed store is shown, but the flow continues with a failed result, so
                        // neither branch below links anything. An exception opens the error box
                        // and returns an Error result at once.
                        result = attachment.Add();
                        if (!result.IsSuccess)
                        {
                            OutputMessage(result.Description);
                        }
                    }
                    catch (Exception e)
                    {
                        base.OpenErrorBox(e);
                        return new Result(0L, ResultSeverity.Error, e.Message);
                    }
                    
                    // Put the attachment in the attachment Link collection

                    if (bBindToBusinessObject)
                    {
                        // The link is created and rendered only when a link moniker was derived;
                        // closing still follows any success.
                        if (result.IsSuccess && sTemp != string.Empty)
                        {
                            elAtt = (IAttachmentLink)NewComponent(sTemp);
                            elAtt.Attachment = attachment;

                            AttachCollection.Add(elAtt);
                            OutputAttachment(catalog, attachment);
                        }
                        if (result.IsSuccess)
                        {
                            if (bClose)
                            {
                                result += CloseAttachmentView();
                            }   
                        }
                    }
                    
                    if (result.IsSuccess && !bBindToBusinessObject && sTemp != string.Empty)
                    {
                        // Builds a link that points at the new record through AttachmentKey. The
                        // key property is set either on the linked component's PrimaryKey or as a
                        // plain value, depending on what the property holds, and AddAttachmentLink
                        // saves the link before it joins the collection and is rendered.
                        elAtt = (IAttachmentLink)NewComponent(sTemp);
                        elAtt.Clear();
                        elAtt.Attachment.PrimaryKey = attachment.AttachmentKey;
                        elAtt.Attachment.AutoLoad = false;

                        object pkComponent = elAtt.GetProperty(pkName);
                        if (pkComponent is IComponent)
                        {
                            ((IComponent)pkComponent).PrimaryKey = pkValue;
                        }
                        else
                        {
                            result = elAtt.SetProperty(pkName, pkValue);
                        }                             

                        // Setup the link
                        try
                        {
                            result = elAtt.AddAttachmentLink();

                            if (result.IsSuccess)
                            {
                                AttachCollection.Add(elAtt);

                                OutputAttachment(catalog, attachment);

                                if (bClose)
                                {                                   
                                    result += CloseAttachmentView();
                                }
                            }
                            else
                            {
                                OutputMessage(result.Description);
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions from saving the link are shown, and the result keeps the
                            // value it had before.
                            base.OpenErrorBox(e);
                        }
                    }
                }
            }
            else // Error invalid catalog selection
            {
                sTemp = "";
                ServerApplication.Strings.LoadLocalString(ref sTemp, "InvalidCatalog");
                OutputMessage(sTemp);
            }

            // Early returns for the length and duplicate checks skip this step, so the catalog
            // stays loaded after them.
            if (result.IsSuccess)
            {
                catalog.Clear();
            }
            return result;
        }

        /// <summary>
        /// Finds the length of the schema column with the given common ID, or -1 when the
        /// attachment is null or the column is absent; since every name length exceeds -1, a
        /// missing column makes each add path reject every name.
        /// </summary>
        private static int GetAttachmentColumnLength(IAttachment attachment, string columnCommonID)
        {
            //get Length on the attachmentname column
            if (attachment == null)
                return -1;

            SchemaColumnCollection attachcols = attachment.GetTheSchemaTable().Columns;

            int result = -1;
            foreach (SchemaColumn attachcol in attachcols)
            {
                if (attachcol.CommonID == columnCommonID)
                {
                    result = attachcol.Length;
                    break;
                }
            }
            
            return result;
        }

        public List<string> GetBlockedExtensions()
        {
            // Returns the blocked extensions from system configuration as they are, without
            // filtering.
            return ServerApplication.SysConfig.Config.Attachments.GetBlockedExtensions();
        }
        #endregion
	}
}
