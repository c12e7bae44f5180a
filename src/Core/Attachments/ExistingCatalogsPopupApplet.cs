namespace Welririx.Core.Attachments {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;

    using Welririx.Core;
    using Welririx.Core.Business;
    using Welririx.Core.Collections;
    using Welririx.Core.Data;
    using static Welririx.Core.ServerApplication;
    using Welririx.Core.Web;
    using Welririx.UI.Web;
    using Welririx.UI.Web.Controls;

    using HttpUtility = Welririx.Core.Web.HttpUtility;

    /// <summary>
    /// This applet will allow users to view a directory-based tree of catalog/attachment pairs for use in linking an
    /// existing attachment into the passed in attachment collection
    /// </summary>
    public class ExistingCatalogsPopupApplet : ChildVisualApplet {
        private const string GridAttachmentsCompKey = "GridAttachments";

        /// <summary>
        /// Name of Attachments collection id
        /// </summary>
        private const string m_Attachments = "Attachments";
        /// <summary>
        /// Name of Attachment collection id
        /// </summary>
        private const string m_Attachment = "Attachment";
        /// <summary>
        /// ID of the common applet needed by IAttachmentCatalog component
        /// </summary>
        private const string _AttachmentCatalogCommonCompStateId = "AttachmentCatalogCommonApplet";

        /// <summary>
        /// Control id of the tree
        /// </summary>
        private const string IDC_CATALOG_TREE = "Tree1";
        /// <summary>
        /// String value of this class's property that tracks whether control is in node info mode or a valid catalog node id
        /// </summary>
        private const string _STATE_CURRENT_NODE_TYPE = "CurrentNodeType";
        /// <summary>
        /// The value of the resource name property of the resource name
        /// </summary>
        private const int AC_CREATE_ATTACHMENT_CATALOG = 1;
        /// <summary>
        /// The value of the resource name property of the resource name
        /// </summary>
        private const int AC_DELETE_ATTACHMENT_CATALOG = 1;
        /// <summary>
        /// The value of the resource name property of the resource name
        /// </summary>
        private const int AC_UPDATE_ATTACHMENT_CATALOG = 1;
        /// <summary>
        /// Resource name of the resource name
        /// </summary>
        private static string IDS_CREATE_ATTACHMENT_CATALOG = Create();
        /// <summary>
        /// Returns the localized create attachment string
        /// </summary>
        /// <returns></returns>
        public static string Create() {
            string sTmpStr = "";
            Strings.LoadLocalString (ref sTmpStr, "CreateAttachment");
            return sTmpStr;
        }
        /// <summary>
        /// Attachment information passed in by the caller
        /// </summary>
        AttachmentInfo m_info;

        /// <summary>
        /// ReturnAttachment
        /// </summary>
        bool _returnAttachment;

        /// <summary>
        /// Takes a particular node id and does a check to see if there are any catalogs under it.  If so, returns all
        /// catalog nodes.  If these are catalogs, the nodes appended are also node_CAT nodes that point to the
        /// "NodeInfo" panel.  When called from a node_CAT node, shows all attachments under that catalog.
        /// </summary>
        /// <param name="sNodeId"></param>
        private void LoadChildNodes(string sNodeId) {
            Result sqlResult = Result.NoDataFound;
            string sNodeString;
            string sTextStr;
            // The state value is unboxed as int, so InitView must always store an int here (0 when
            // no single catalog is asked for).
            int iCatalogKey = (int)GetStateValue("SingleCatalog");
            bool bOutput = true;

            try {
                // The node is reset first so that re-expanding it replaces its children rather
                // than adding duplicates.
                Page.AddCommand(new CmdResetNode(IDC_CATALOG_TREE, sNodeId));
                // The root id only has to start with "Root"; any other id is treated as a catalog
                // or attachment node.
                if (sNodeId.IndexOf ("Root") == 0) {
                    // list all catalogs
                    IAttachmentsCatalogCollection colCatalog = (IAttachmentsCatalogCollection)NewComponent ("Welririx.Core.Attachments.AttachmentsCatalogCollection");
                    if (colCatalog != null) {
                        colCatalog.Load();
                        foreach (IAttachmentsCatalog catalog in colCatalog) {
                            bOutput = true;

                            // HandlePermissions
                            bool bResult = CurrentUser.HaveAccRight ("Resource/Attachments Catalog/" + catalog.CatalogID + "/View Attachment",
                                "Resource/Attachments Catalog/" + catalog.CatalogID + "/View Attachment");
                            if (bResult) {
                                // If setting only show a single catalog, only show that one
                                if (iCatalogKey > 1 && catalog.AttachmentsCatalogKey != iCatalogKey) {
                                    bOutput = false;
                                } else {
                                    bOutput = true;
                                }
                                // End selective filtering of catalogs if the iSingleCatalog property is > 1
                                if (bOutput) {
                                    sNodeString = catalog.CatalogID + "_" + catalog.AttachmentsCatalogKey + "_CAT";
                                    sTextStr = catalog.CatalogID;
                                    MenuCommandCollection menuCommands = new MenuCommandCollection();
                                    CmdAddTreeContextMenuCommands cmdTreeContextMenu = new CmdAddTreeContextMenuCommands (IDC_CATALOG_TREE, sNodeString, true, menuCommands);

                                    // add any new nodes to the control
                                    TreeNodeWeb node = new TreeNodeWeb(sNodeString, sTextStr);
                                    node.IconUrl = "page";
                                    Page.AddCommand(new CmdAddTreeNode(IDC_CATALOG_TREE, sNodeId, node));
                                    Page.AddCommand(cmdTreeContextMenu);
                                } // if bOutput
                            } // if bResult - whether permission is allowable or not
                        } // foreach catalog returned
                    } // if colCatalog loaded OK
                }
                else {
                    // LastIndexOf returns -1, not 0, when "_CAT" is absent, so this test passes
                    // for nearly every id; the real filter is the end-of-string check below.
                    if (sNodeId.LastIndexOf ("_CAT") != 0) {
                        int iLastUnderscorePos = sNodeId.LastIndexOf ("_CAT");
                        // Only ids that end in "_CAT" are expanded, which is the format built for
                        // catalog nodes in the root branch: CatalogID + "_" + key + "_CAT".
                        if (iLastUnderscorePos == sNodeId.Length - 4) {
                            // The catalog key is the text between the last underscore before
                            // "_CAT" and "_CAT" itself. For "Docs_A_12_CAT", "_CAT" is at 9, the
                            // last underscore before it is at 6, so the key is "12". Catalog ids
                            // that contain underscores still parse because only the last one
                            // counts.
                            int iFirstUnderscorePos = sNodeId.Substring (0, iLastUnderscorePos).LastIndexOf ("_") + 1;
                            string sCatalogKey = sNodeId.Substring (iFirstUnderscorePos, iLastUnderscorePos - iFirstUnderscorePos);
                            sNodeString = sCatalogKey + "_ATTCHMT";
                            // if one has not been selected yet, then show a no/more records node
                            int iTmpCatKey = int.Parse (sCatalogKey);
                            int iAttCount = 0;
                            // The key comes from int.Parse and is written back with the invariant
                            // culture, so only digits and an optional sign reach the SQL text.
                            string sSql = "SELECT COUNT(*) FROM Core_Attachments.ATTCHMT where ATTCHMTCATKEY = " + iTmpCatKey.ToString(CultureInfo.InvariantCulture);
                            // Rows created by AddExistingCatalog carry the description "Linked
                            // Catalog"; they are left out so the count covers only real files.
                            sSql += " AND ATTCHMTDESC != 'Linked Catalog'";
                            DataSet dsCount = null;
                            sqlResult = DataServices.ExecSQL(CurrentUser.UsersDefaultProvider, sSql, null, ref dsCount);
                            if (sqlResult.IsSuccess) {
                                // COUNT(*) always returns exactly one row, so reading row 0,
                                // column 0 is safe whenever the query succeeds.
                                iAttCount = int.Parse(dsCount.Tables[0].Rows[0][0].ToString());
                                if (iAttCount > 0) {
                                    sTextStr = "Attachments ( " + iAttCount.ToString() + " )";
                                }
                                else {
                                    sTextStr = "No Attachments";
                                }

                                MenuCommandCollection menuCommands = new MenuCommandCollection();
                                CmdAddTreeContextMenuCommands cmdTreeContextMenu = new CmdAddTreeContextMenuCommands (IDC_CATALOG_TREE, sNodeString, true, menuCommands);

                                // add best command to the control
                                TreeNodeWeb node = new TreeNodeWeb(sNodeString, sTextStr);
                                node.IconUrl = "none";
                                sqlResult += Page.AddCommand(new CmdAddTreeNode(IDC_CATALOG_TREE, sNodeId, node));
                                sqlResult += Page.AddCommand(cmdTreeContextMenu);
                                // An attachment-count node has no children of its own. Marking it
                                // as having no more nodes stops the tree from calling
                                // LoadChildrenRule again for it.
                                sqlResult += Page.AddCommand(new CmdNoMoreTreeNodes(IDC_CATALOG_TREE, sNodeString));
                            } // if sqlResult.IsSuccess - count of attachments
                        } // if valid _CAT node is being dealt with
                    } // if not _CAT on the end
                } // else (not the root node)
            } catch (Exception e) {
                OpenErrorBox(e);
            }
        } // LoadChildNodes

        /// <summary>
        /// Save applet internal variables to the controls table
        /// </summary>
        /// <remarks>Called in CommitState</remarks>
        protected override void SaveStateSettings() {
            SaveStateValue("ReturnAttachment", _returnAttachment);
            base.SaveStateSettings();
        } // SaveStateSettings

        /// <summary>
        /// Set Automatic default values
        /// </summary>
        protected override Result SetDefaultValues() {
            Result sqlResult = base.SetDefaultValues();
            // The shared catalog helper is kept in state so OnSearch can use it on later requests.
            IAttachmentCatalogApplet catalogApplet = new AttachmentCatalogAppletBase();
            if (null != catalogApplet) {
                this.SaveStateValue (_AttachmentCatalogCommonCompStateId, catalogApplet);
            }
            return sqlResult;
        } // SetDefaultValues

        /// <summary>
        /// Synchronize internal variables to User Control startup controls table
        /// </summary>
        /// <remarks>Called in CommitState</remarks>
        protected override Result RetrieveStateSettings() {
            // The cast assumes SaveStateSettings has already stored the flag; the unbox fails if
            // the value is missing.
            _returnAttachment = (bool)GetStateValue("ReturnAttachment");
            return base.RetrieveStateSettings();
        } // RetrieveStateSettings

        /// <summary>
        /// Clean out the controls table
        /// </summary>
        protected override void CleanUpStateSettings() {
            ClearStateValue("AttachmentApplet.m_info");
            ClearStateValue("CatalogApplet.m_Changes");
            ClearStateValue("AttachmentList");
            ClearStateValue("CurrentPage");
            ClearStateValue("SingleCatalog");
            ClearStateValue("SuppressOutput");
            ClearStateValue(_STATE_CURRENT_NODE_TYPE);
            ClearStateValue("ReturnAttachment");
            ClearStateValue(_AttachmentCatalogCommonCompStateId);
            base.CleanUpStateSettings();
        } // CleanUpStateSettings()

        /// <summary>
        /// Called in InitView if this is a dialog box call
        /// Attempts to find NavigationBar control and if found, then hides the Save button
        /// </summary>
        private void HideButtons() {
            System.Web.UI.Page holder = (VContext.Page as System.Web.UI.Page);
            if (null != holder) {
                if (holder.Controls.Count > 0) {
                    NavigationBar navBar;
                    System.Web.UI.HtmlControls.HtmlForm frmBase = null;
                    foreach (System.Web.UI.Control cont in holder.Controls) {
                        frmBase = cont as System.Web.UI.HtmlControls.HtmlForm;
                        if (frmBase != null) {
                            break;
                        }
                    }
                    if (frmBase != null) {
                        navBar = findNavBar(frmBase);
                        if (null != navBar) {
                            // The loop stops at Save, so a Close button that comes after Save
                            // stays visible.
                            foreach (Welririx.UI.Web.Controls.Button btn in navBar.Items) {
                                if (btn.PredefinedType == Welririx.UI.Web.Controls.Button.PredefinedButtons.Save) {
                                    btn.Visible = false;
                                    break;
                                } else if (btn.PredefinedType == Welririx.UI.Web.Controls.Button.PredefinedButtons.Close) {
                                    btn.Visible = false;
                                }
                            } // foreach btn
                        } // if navBar not null
                    } // if frmBase
                } // if holder has controls
            } // if not null
        } // HideButtons

        /// <summary>
        /// Helper method for HideButtons.  Finds a handle to the NavigationBar
        /// </summary>
        /// <param name="cont">Pass Page.Form to this, I suppose.  Works pretty generically</param>
        /// <returns>The first instance of a NavBar in the given Control's entire heirarchy, or a NULL if none</returns>
        private NavigationBar findNavBar(System.Web.UI.Control cont) {
            // Depth-first search; the first navigation bar found in control order wins.
            if (cont is NavigationBar) {
                return cont as NavigationBar;
            } else if (cont.HasControls()) {
                for (int i = 0; i < cont.Controls.Count; i++) {
                    NavigationBar navBar = findNavBar(cont.Controls[i]);
                    if (null != navBar) {
                        return navBar;
                    }
                } // for i
            }
            return null;
        }

        /// <summary>
        /// Specialized InitView method that does not take the extra parameters
        /// </summary>
        /// <returns></returns>
        public override Result InitView() {
            Result sqlResult = Result.Success;

            // give default values, since no parameters are passed in
            _returnAttachment = true;
            this.SaveStateValue ("SuppressOutput", false);

            IAttachmentsCatalog catalogComponent = (IAttachmentsCatalog)NewComponent("Welririx.Core.Attachments.AttachmentsCatalog");
            CompList.Add(catalogComponent, "AttachmentsCatalog");
            IAttachment attachmentComponent = (IAttachment)NewComponent("Welririx.Core.Attachments.Attachment");
            CompList.Add(attachmentComponent, m_Attachment);
            IAttachmentCollection attachmentCollection = NewComponent<IAttachmentCollection>();
            this.CompList.Add(GridAttachmentsCompKey, attachmentCollection);

            OpenModalWindow(PagePath + "/AttachmentCatalog.aspx", 870, 646, "Add Existing Attachment");

            this.SaveStateValue("CurrentPage", "AttachmentCatalog.aspx");
            this.SaveStateValue(_STATE_CURRENT_NODE_TYPE, "ROOT");
            // 0 means all catalogs are shown.
            this.SaveStateValue("SingleCatalog", 0);
            return sqlResult;
        } // InitView

        /// <summary>
        /// Initialize the Applet for Add, or Edit
        /// </summary>
        /// <param name="vals">[0] AttachmentInfo
        /// [1] AttachmentCollection
        /// 
        /// Optional
        /// [2] object ( if (>1) then show that catalog start at the top
        /// Optional
        /// [3] Bool - Indicates if we suppressoutput or not</param>
        public Result InitView(object[] vals) {
            Result sqlResult = Result.Success;
            try {
                this.SaveStateValue ("SuppressOutput", false);
                // A fourth value is optional and must be a bool; the cast throws for any other
                // type, and the catch reports it.
                if (vals.Length == 4) {
                    this.SaveStateValue("SuppressOutput", (bool)vals[3]);
                }
                m_info = (AttachmentInfo)vals[0];
                // Tying the info to this instance lets later client commands find the calling
                // attachment control.
                m_info.AppID = VContext.InstanceId;

                IAttachmentsCatalog catalogComponent = (IAttachmentsCatalog)NewComponent("Welririx.Core.Attachments.AttachmentsCatalog");
                CompList.Add(catalogComponent, "AttachmentsCatalog");
                IAttachment attachmentComponent = (IAttachment)NewComponent("Welririx.Core.Attachments.Attachment");
                CompList.Add(attachmentComponent, m_Attachment);
                IAttachmentLinkCollection attachmentLinkCollection = (IAttachmentLinkCollection)vals[1];
                // The link collection is keyed to the record being edited, so the links loaded and
                // added belong to that record.
                attachmentLinkCollection.PrimaryKey = m_info.MainKey;
                CompList.Add(attachmentLinkCollection, "AttachmentLink");
                IAttachmentCollection attachmentCollection = NewComponent<IAttachmentCollection>();
                this.CompList.Add(GridAttachmentsCompKey, attachmentCollection);

                OpenModalWindow(PagePath + "/AttachmentCatalog.aspx", 870, 646, "Add Existing Attachment");

                this.SaveStateValue("AttachmentApplet.m_info", m_info);
                this.SaveStateValue("CurrentPage", "AttachmentCatalog.aspx");
                this.SaveStateValue(_STATE_CURRENT_NODE_TYPE, "ROOT");
                // vals[2] is stored as given, but LoadChildNodes and InitialLoad unbox it as int,
                // so callers must pass a boxed int.
                if (vals.Length > 2) {
                    this.SaveStateValue("SingleCatalog", vals[2]);
                } else {
                    this.SaveStateValue("SingleCatalog", 0);
                }
            } catch (Exception e) {
                OpenErrorBox(e);
            }

            return sqlResult;
        } // InitView

        /// <summary>
        /// Load all the components and controls of the Applet
        /// </summary>
        /// <param name="id"></param>
        protected override Result InitialLoad(string id) {
            int iCatalogKey = (int)GetStateValue("SingleCatalog");

            Result sqlResult = Result.Success;
            IAttachmentsCatalog cat = (IAttachmentsCatalog)this.CompList.GetByID("AttachmentsCatalog");
            if (null != cat) {
                if ((string)GetStateValue ("CurrentPage") == "CatalogInfo.ascx") {
                    sqlResult = Page.AddCommand(new CmdSetInternalButtonDisabled("btnSearch", true));
                    sqlResult = Page.AddCommand(new CmdSetInternalButtonDisabled("btnSelect", false));
                    // if incoming catalog key is greater than 1, disable So this star can only be the one named
                    if (iCatalogKey > 1) {
                        sqlResult = Page.AddCommand(new CmdSetInternalButtonDisabled("btnSelect", true));
                    } else {
                        // Outside single-catalog mode, Select is enabled only for catalogs flagged
                        // as usable as an attachment.
                        sqlResult = Page.AddCommand(new CmdSetInternalButtonDisabled("btnSelect", !cat.UseAsAttachment));
                    }
                } else if ((string)GetStateValue ("CurrentPage") == "SearchAttachments.ascx") {
                    sqlResult = Page.AddCommand(new CmdSetInternalButtonDisabled("btnSearch", false));
                    sqlResult = Page.AddCommand(new CmdSetInternalButtonDisabled("btnSelect", false));
                    // if incoming catalog key is greater than 1, disable So this star can only be the one named
                    if (iCatalogKey > 1) {
                        sqlResult = Page.AddCommand(new CmdSetInternalButtonDisabled("btnSelect", true));
                    } else {
                        sqlResult = Page.AddCommand(new CmdSetInternalButtonDisabled("btnSelect", false));
                    }
                    // When the grid control is not built in this request, its saved grid state is
                    // cleared and refreshed first, so the search does not show rows from an
                    // earlier catalog.
                    Grid attGrid = (Grid)this.FindControl("gAttachments");
                    if (null != attGrid) {
                        OnSearch();
                    } else {
                        GridState state = (GridState)GetControlValue(GetDecoratedName("gAttachments"));
                        if (null != state) {
                            state.ClearData();
                            state.Refresh(true);
                            OnSearch();
                        }
                    }
                } else if ((string)GetStateValue ("CurrentPage") == "AttachmentBlank.ascx") {
                    string sToDo = (string)GetStateValue(_STATE_CURRENT_NODE_TYPE);
                    sqlResult = Page.AddCommand(new CmdSetInternalButtonDisabled("btnSave", true));
                    sqlResult = Page.AddCommand(new CmdSetInternalButtonDisabled("btnSearch", true));
                    sqlResult = Page.AddCommand(new CmdSetInternalButtonDisabled("btnSelect", true));
                    Label lb = (Label)this.FindControl("labelNoAccess");
                    if (null != lb) {
                        if (sToDo == "ROOT" || sToDo == "CATALOG") {
                            lb.Text = "";
                        } else if (sToDo == "ATTACHMENT") {
                            IAttachment attch = (IAttachment)this.CompList.GetByID(m_Attachment);
                            if (null != attch) {
                                // An empty provider means no catalog was loaded for the node, so
                                // no notice is shown.
                                if (attch.Catalog.Provider == "") {
                                    lb.Text = "";
                                } else if (attch.Catalog.Provider == "Fileserver Provider") {
                                    // A loaded file-server catalog that still shows the blank page
                                    // means the search page was not reached. The text blames
                                    // missing rights, but only for keys above 1.
                                    if (attch.Catalog.AttachmentsCatalogKey > 1) {
                                        lb.Text = "User has insufficient access to view this catalog's attachments.  " +
                                            "If this catalog has just been created, grant appropriate permissions from System/Access Control menu.";
                                    } else {
                                        lb.Text = "";
                                    }
                                } else {
                                    lb.Text = "Attachments in EDMS-based catalogs are not available for browsing in the Attachments Catalog. " +
                                        "To add files to EDMS, click the 'ADD' button in an attachment control and select 'New Attachment'.";
                                }
                            } // if (null != attch)
                        } // if (sToDo == ATTACHMENT) 
                    } // if (null != lb)
                } // if AttachmentBlank
                sqlResult = base.InitialLoad(id);
            } // if cat
            return sqlResult;
        }

        /// <summary>
        /// Load all the controls of the Applet
        /// </summary>
        protected override Result InitialLoad() {
            Result sqlResult = Result.Success;
            // The buttons start disabled on the frame page; InitialLoad(id) then turns them back
            // on for each inner view.
            if ((string)GetStateValue("CurrentPage") == "AttachmentCatalog.aspx") {
                sqlResult = Page.AddCommand(new CmdSetInternalButtonDisabled("btnSave", true));
                sqlResult = Page.AddCommand(new CmdSetInternalButtonDisabled("btnSearch", true));
                sqlResult = Page.AddCommand(new CmdSetInternalButtonDisabled("btnSelect", true));
            }
            sqlResult = InitialLoad(null);
            return sqlResult;
        }

        /// <summary>
        /// Private method to evaluate node id and update the info area of the applet appropriately
        /// </summary>
        /// <param name="sNodeId">Id of node that has been clicked (or somehow sent to the client in a response stream to this Applet</param>
        private void UpdateInfoPanel(string sNodeId) {
            Result sqlResult = Result.NoDataFound;

            try {
                IAttachmentsCatalog cat = (IAttachmentsCatalog)this.CompList.GetByID("AttachmentsCatalog");

                // detect root node is being clicked
                if (sNodeId == "Root") {
                    this.SaveStateValue(_STATE_CURRENT_NODE_TYPE, "ROOT");
                    sqlResult = Page.AddCommand(new CmdSetInternalButtonDisabled("btnSave", true));
                    sqlResult = cat.Clear();
                    this.SaveStateValue("CurrentPage", "AttachmentBlank.ascx");
                    sqlResult = SwapView("UserControlContainer1", PagePath + "/AttachmentBlank.ascx");
                } else {
                    // detect catalog node being clicked
                    if (sNodeId.LastIndexOf("_CAT") > 0) {
                        this.SaveStateValue(_STATE_CURRENT_NODE_TYPE, "CATALOG");
                        int iFindIndex = sNodeId.LastIndexOf("_CAT");
                        // The same end-of-id check and key extraction as LoadChildNodes, so ids
                        // here must keep the CatalogID_Key_CAT shape.
                        if (iFindIndex == sNodeId.Length - 4) {
                            int iSecondFindIndex = sNodeId.Substring(0, iFindIndex).LastIndexOf("_") + 1;
                            string sKey = sNodeId.Substring(iSecondFindIndex, iFindIndex - iSecondFindIndex);
                            int iKey = int.Parse(sKey);
                            cat.AttachmentsCatalogKey = iKey;
                            sqlResult = cat.LoadByKey();

                            this.SaveStateValue("CurrentPage", "CatalogInfo.ascx");
                            sqlResult = SwapView("UserControlContainer1", PagePath + "/CatalogInfo.ascx");
                        }// if not found index "_CAT"
                    } // if findIndex
                        // detect search node being clicked
                    else {
                        this.SaveStateValue(_STATE_CURRENT_NODE_TYPE, "ATTACHMENT");
                        int iFindIndex = sNodeId.LastIndexOf("_ATTCHMT");
                        // Attachment-count nodes are built as key + "_ATTCHMT" (eight characters),
                        // so everything before the suffix is the numeric catalog key. For example,
                        // "12_ATTCHMT" gives key 12.
                        if (iFindIndex == sNodeId.Length - 8) {
                            string sCatKey = sNodeId.Substring(0, sNodeId.Length - 8);
                            int iCatKey = int.Parse(sCatKey);

                            bool bIsFileServer = false;
                            IAttachment attachment = (IAttachment)this.CompList.GetByID(m_Attachment);
                            if (null != attachment) {
                                attachment.Clear();
                                attachment.Catalog.AttachmentsCatalogKey = iCatKey;
                                sqlResult = attachment.Catalog.LoadByKey();
                                if (sqlResult.IsSuccess) {
                                    // Only file-server catalogs can be searched here. Any other
                                    // provider, or a catalog that fails to load, gets the blank
                                    // page, and InitialLoad(id) picks the message to show on it.
                                    if (attachment.Catalog.Provider == "Fileserver Provider") {
                                        bIsFileServer = true;
                                    } else {
                                        bIsFileServer = false;
                                    }
                                }
                            }
                            if (bIsFileServer) {
                                this.SaveStateValue("CurrentPage", "SearchAttachments.ascx");
                                sqlResult = SwapView("UserControlContainer1", PagePath + "/SearchAttachments.ascx");
                            } else {
                                this.SaveStateValue("CurrentPage", "AttachmentBlank.ascx");
                                sqlResult = SwapView("UserControlContainer1", PagePath + "/AttachmentBlank.ascx");
                            }
                        } // if findIndex where node is _ATTCHMT node
                    } // else
                } // else (not root)
                // The catalog component is tagged with this applet instance on every click,
                // including the root click that cleared it.
                cat.ExtraInfo = VContext.InstanceId;
            } catch (Exception ex) {
                OpenErrorBox(ex);
            }
        } // UpdateInfoPanel

        /// <summary>
        /// AttachmentCatalogCommon.ascx OnLoadChildrenRule handler
        /// </summary>
        public void LoadChildrenRule() {
            try {
                TreeSelectionState state = GetControlValue(IDC_CATALOG_TREE) as TreeSelectionState;
                if (null != state) {
                    LoadChildNodes (state.ActionNodeId);
                }
            } catch (Exception ex) {
                OpenErrorBox(ex);
            }
        } // LoadChildrenRule

        /// <summary>
        /// AttachmentCatalogCommon.ascx OnClickNodeRule handler
        /// </summary>
        public void OnClickNodeRule() {
            try {
                TreeSelectionState state = GetControlValue(IDC_CATALOG_TREE) as TreeSelectionState;
                if (null != state) {
                    UpdateInfoPanel (state.ActionNodeId);
                }
            } catch (Exception ex) {
                OpenErrorBox(ex);
            }
        } // OnClickNodeRule


        /// <summary>
        /// Used when attachments are embedded in a grid or other controls.  Executes Javascript command
        /// that will open the dialog.  Right now, this is for the KMS Attachments catalog grid.
        /// </summary>
        /// <returns>Always returns Result.Success for the time being</returns>
        public Result OnClickIcon() {
            Result sqlResult = Result.Success;
            GridState state = GetControlValueContaining("gAttachments") as GridState;
            // The grid state is assumed to exist here; the method has no null check and no catch
            // of its own.
            int iKey = state.SelectedKey.CastToInt();
            IAttachment att = (IAttachment)this.NewComponent("Welririx.Core.Attachments.Attachment");
            att.AttachmentKey = iKey;
            att.LoadByKey();
            bool bResult = CurrentUser.HaveAccRight("Resource/Attachments Catalog/" + att.Catalog.CatalogID + "/View Attachment",
                "Resource/Attachments Catalog/" + att.Catalog.CatalogID + "/View Attachment");
            // Without view rights the click does nothing and the result is still Success.
            if (!bResult) {
                return sqlResult;
            }
            string sTemp = "";

            // Known image types open in the graphic viewer; anything else goes through the
            // download frame. The description is JavaScript-encoded because it is placed inside a
            // quoted script argument.
            if (ImageUtility.IsKnownGraphicType (att.AttachmentID)) {
                string sUrl = HttpUtility.PrependApplicationPathToUrl (string.Format("/Core/Attachments/ShowAttachment.aspx?AttachmentKey={0}", att.AttachmentKey));
                sTemp = "GetView().OpenAttachmentWindowGraphic" + "('" +
                                                                    sUrl + "', '" +
                                                                    System.Web.HttpUtility.JavaScriptStringEncode ("", false) + "', '" +
                                                                    System.Web.HttpUtility.JavaScriptStringEncode (att.Description, false) + "'" +
                                                                    ");";
            } else {
                string sDlFrameUrl = HttpUtility.PrependApplicationPathToUrl (string.Format("/Core/Attachments/DownloadAttachment.aspx?AttachmentKey={0}", att.AttachmentKey));
                sTemp = "RedirectToDownloadFrame" + "('" +
                                                            sDlFrameUrl + "', '" +
                                                            System.Web.HttpUtility.JavaScriptStringEncode ("", false) + "', '" +
                                                            System.Web.HttpUtility.JavaScriptStringEncode (att.Description, false) + "'" +
                                                            ");";
            }
            Page.AddCommand(new CmdRenderScript(sTemp));
            return sqlResult;
        } // OnClickIcon

        /// <summary>
        /// A helper method to attach new nodes to an existing Tree. this existing tree should be deleted from Catalog info then AddNewNode be called
        /// </summary>
        public Result AddNewNode(string nodeId) {
            Result sqlResult = Result.Success;
            MenuCommandCollection menuCommands = new MenuCommandCollection();
            CmdAddTreeContextMenuCommands cmdTreeContextMenu = new CmdAddTreeContextMenuCommands (IDC_CATALOG_TREE, nodeId, true, menuCommands);

            // add any new nodes to the control
            TreeNodeWeb node = new TreeNodeWeb(nodeId, nodeId);
            node.IconUrl = "page";
            // New nodes always go under "Root" and are marked as having no children, so they are
            // never expanded again.
            sqlResult += Page.AddCommand(new CmdAddTreeNode(IDC_CATALOG_TREE, "Root", node));
            sqlResult += Page.AddCommand(cmdTreeContextMenu);
            sqlResult += Page.AddCommand(new CmdNoMoreTreeNodes(IDC_CATALOG_TREE, nodeId));

            return sqlResult;
        } // AddNewNode

        /// <summary>
        /// Is this thumbnail-filename a graphical file type?
        /// </summary>
        /// <param name="ThumbFile">Thumbnail name stored in catalog</param>
        /// <returns>Returns true if thumbnail like "abcd_tng.jpg" is passed in</returns>
        private bool IsGraphic(string ThumbFile) {
            bool bIsGraphic = false;
            // Only the text from the last underscore on is checked. "abcd_tng.jpg" gives
            // "_tng.jpg", where "tng" is at index 1, so the result is true.
            if (ThumbFile.LastIndexOf("_") != -1) {
                string strTemp = ThumbFile.Substring(ThumbFile.LastIndexOf("_"));
                if (strTemp.LastIndexOf("tng") > 0) {
                    bIsGraphic = true;
                }
            }
            return bIsGraphic;
        } // IsGraphic

        /// <summary>
        /// Helper method that opens a message box and puts the given string in it
        /// </summary>
        /// <param name="msg"></param>
        public void OutputMessage(string msg) {
            OpenMessageBox (msg);
        }


        /// <summary>
        /// Closes the modal dialog
        /// </summary>
        /// <returns></returns>
        public Result Close() {
            return CloseModalView();
        } // Close

        /// <summary>
        /// Closes the modal dialog
        /// </summary>
        /// <returns></returns>
        public Result CloseAttachmentView() {
            Result sqlResult = Result.Success;
            sqlResult += CloseModalView();
            return sqlResult;
        } // CloseAttachmentView

        /// <summary>
        /// Specialized method to output an IAttachmentLinkCollection ( all the items inside it).
        /// This method puts links through the Add System which check for duplicates.
        /// </summary>
        /// <param name="attachmentCollection"></param>
        protected void OutputCatalogAttachment(IAttachmentLinkCollection attachmentCollection) {
            IList<CmdAttachmentItem> attachmentItems = new List<CmdAttachmentItem>();
            IAttachment attachment;
            foreach (IAttachmentLink link in attachmentCollection) {
                attachment = link.Attachment;
                bool bResult = CurrentUser.HaveAccRight("Resource/Attachments Catalog/" + link.Attachment.Catalog.CatalogID + "/View Attachment",
                    "Resource/Attachments Catalog/" + link.Attachment.Catalog.CatalogID + "/View Attachment");
                bool bDelResult = CurrentUser.UserInfo.HaveAccRight("Resource/Attachments Catalog/" + link.Attachment.Catalog.CatalogID + "/Delete Attachment",
                                        "Resource/Attachments Catalog/" + link.Attachment.Catalog.CatalogID + "/Delete Attachment");
                // Links to catalogs the user may not view are left out of the output list but stay
                // in the collection.
                if (bResult) {
                    // Create a temporary attachment out of the attachment.  Attachments allow you to get
                    // back the catalog folder, so e.g. DownloadAttachment etc will work, but link doesnt
                    // seem to give Primary key info back, so manually create and key headercache save
                    CmdAttachmentItem item = new CmdAttachmentItem {
                        AttachmentKey = attachment.AttachmentKey,
                        CatalogKey = attachment.Catalog.AttachmentsCatalogKey,
                        Filename = attachment.AttachmentID,
                        ThumbnailUrl = String.Format("/{0}/{1}", attachment.Catalog.ThumbnailPath, attachment.ThumbFile),
                        Description = attachment.Description,
                        IsGraphic = ImageUtility.IsKnownGraphicType(attachment.AttachmentID),
                        Moniker = attachment.Catalog.Provider != "Fileserver Provider" ? attachment.Catalog.CatalogID : attachment.Catalog.MonikerName,
                        ShowDeleteCommand = bDelResult
                    };
                    attachmentItems.Add(item);
                }
            }

            {
                CmdAddAttachments addAttachmentCommand = new CmdAddAttachments (
                    VContext.InstanceId,
                    m_info.ID,
                    CmdAddAttachments.LoadMethods.NewRecordName,
                    attachmentItems.ToArray());

                Page.AddCommand (addAttachmentCommand);
            }
        } // OutputCatalogAttachment

        /// <summary>
        /// Specialized method to output each attachment on an IAttachmentsCatalog, and wrap it in the Applet.
        /// </summary>
        /// <param name="cat"></param>
        /// <param name="attachmentCat"></param>
        protected void OutputCatalogAttachment(IAttachmentsCatalog cat, IAttachment attachmentCat) {
            bool bResult = CurrentUser.HaveAccRight("Resource/Attachments Catalog/" + cat.CatalogID + "/View Attachment",
                "Resource/Attachments Catalog/" + cat.CatalogID + "/View Attachment");
            bool bDelResult = CurrentUser.UserInfo.HaveAccRight("Resource/Attachments Catalog/" + cat.CatalogID + "/Delete Attachment",
                "Resource/Attachments Catalog/" + cat.CatalogID + "/Delete Attachment");
            if (bResult) {
                IList<CmdAttachmentItem> attachmentItems = new List<CmdAttachmentItem>();
                foreach (IAttachment attachment in cat.ATTCHMT) {
                    attachmentItems.Add(new CmdAttachmentItem {
                        CatalogKey = attachment.Catalog.AttachmentsCatalogKey,
                        AttachmentKey = attachment.AttachmentKey,
                        Filename = attachment.AttachmentID,
                        ThumbnailUrl = String.Format("/{0}/{1}", attachment.Catalog.ThumbnailPath, attachment.ThumbFile),
                        IsGraphic = ImageUtility.IsKnownGraphicType(attachment.AttachmentID),
                        Description = attachment.Description,
                        Moniker = attachment.Catalog.Provider != "Fileserver Provider" ? attachment.Catalog.CatalogID : attachment.Catalog.MonikerName,
                        ShowDeleteCommand = bDelResult
                    });
                }

                {
                    CmdAddAttachments addAttachmentCommand = new CmdAddAttachments (
                        VContext.InstanceId,
                        m_info.ID,
                        CmdAddAttachments.LoadMethods.NewRecordName,
                        attachmentItems.ToArray()) {
                            RemoveAllAttachmentsFirst = false
                        };

                    Page.AddCommand (addAttachmentCommand);
                }
            }
        } // OutputCatalogAttachment

        /// <summary>
        /// Calls the AttachmentApplet's Output method through JS.
        /// </summary>
        protected void OutputAttachment(IAttachmentsCatalog cat, IAttachment attachment) {
            // handle the case where we just want to add the new item to the already existing collection

            if ( null != GetStateValue("SuppressOutput") &&
                (bool)GetStateValue("SuppressOutput") == true ) {
                return;
            }

            bool bResult = CurrentUser.HaveAccRight("Resource/Attachments Catalog/" + cat.CatalogID + "/View Attachment",
                "Resource/Attachments Catalog/" + cat.CatalogID + "/View Attachment");
            bool bDelResult = CurrentUser.UserInfo.HaveAccRight("Resource/Attachments Catalog/" + cat.CatalogID + "/Delete Attachment",
                "Resource/Attachments Catalog/" + cat.CatalogID + "/Delete Attachment");
            // Items the user may not view are not sent to the client at all, and the delete
            // command is shown only with the delete right.
            if (bResult) {
                CmdAttachmentItem item = new CmdAttachmentItem {
                    CatalogKey = attachment.Catalog.AttachmentsCatalogKey,
                    AttachmentKey = attachment.AttachmentKey,
                    Filename = attachment.AttachmentID,
                    ThumbnailUrl = String.Format("/{0}/{1}", attachment.Catalog.ThumbnailPath, attachment.ThumbFile),
                    IsGraphic = ImageUtility.IsKnownGraphicType(attachment.AttachmentID),
                    Description = attachment.Description,
                    Moniker = attachment.Catalog.Provider != "Fileserver Provider" ? attachment.Catalog.CatalogID : attachment.Catalog.MonikerName,
                    ShowDeleteCommand = bDelResult
                };
                CmdAddAttachments addAttachmentCommand = new CmdAddAttachments (
                    VContext.InstanceId,
                    m_info.ID,
                    CmdAddAttachments.LoadMethods.NewRecordName,
                    new CmdAttachmentItem[] { item }) {
                        RemoveAllAttachmentsFirst = false
                };
                Page.AddCommand (addAttachmentCommand);
            }
        } // OutputAttachment

        /// <summary>
        /// Add the currently selected attachment to the collection of attachments linked to the object
        /// </summary>
        public Result AddFileAttachment(int key) {
            Result sqlResult = Result.Success;

            bool bSingleAttachment = true;
            bool bDoLink = true;
            string sMoniker = "";
            IAttachmentLink atLink = null;

            m_info = (AttachmentInfo)GetStateValue("AttachmentApplet.m_info");
            // The link component name is the collection moniker cut before "Collection". IndexOf
            // returns -1 when the word is missing, and Substring then throws.
            sMoniker = m_info.Moniker.Substring(0, m_info.Moniker.IndexOf("Collection"));
            IAttachmentLinkCollection attachmentCollection = (IAttachmentLinkCollection)this.CompList.GetByID("AttachmentLink");
            string sItemKeyProp = String.Empty;
            object objItemKeyVal = null;
            bool bIsItemKeyValNull = true;
            if (null != attachmentCollection) {
                sItemKeyProp = AttachmentsCtl.GetPrimaryKeyName(attachmentCollection);
                objItemKeyVal = attachmentCollection.GetProperty(sItemKeyProp);
                bIsItemKeyValNull = Component.IsEmptyValue(objItemKeyVal) || Component.IsNullRecValue(objItemKeyVal);
            }
            // The caller's record counts as existing when its main key is non-empty (string keys)
            // or above 1 (int keys), or when the link collection already holds an item key. Only
            // then is the link written at once; otherwise it is only added to the in-memory
            // collection.
            switch (m_info.KeyType) {
                case "System.String":
                    if ((string)m_info.MainKey != "" || bIsItemKeyValNull == false) {
                        bSingleAttachment = false;
                    }
                    break;

                case "System.Int32":
                    if (((int)m_info.MainKey > 1 || bIsItemKeyValNull == false)) {
                        bSingleAttachment = false;
                    }
                    break;
            }

            IAttachment attchmt = (IAttachment)this.NewComponent("Welririx.Core.Attachments.Attachment");
            attchmt.AttachmentKey = key;
            sqlResult = attchmt.LoadByKey();
            if (!sqlResult.IsSuccess) {
                // error
                return sqlResult;
            }

            // Any existing link to the same attachment key makes this a duplicate, and the user
            // gets a message instead of a second link.
            foreach (IAttachmentLink link in attachmentCollection) {
                if (link.Attachment.AttachmentKey == key) {
                    bDoLink = false;
                }
            }

            if (bDoLink) {
                atLink = (IAttachmentLink)this.NewComponent(sMoniker);
                if (atLink != null) {
                    bool bLinkOK;
                    if (bSingleAttachment == true) {
                        atLink.Attachment = attchmt;
                        // For a record not yet saved, paging is turned off so the new link is kept
                        // with the other loaded items.
                        attachmentCollection.AutoPage = false;
                    } else {
                        // For a saved record a fresh link is made that refers to the attachment by
                        // key only. AutoLoad is off so the attachment row is not read again.
                        atLink = (IAttachmentLink)this.NewComponent(sMoniker);
                        atLink.Clear();
                        atLink.Attachment.PrimaryKey = attchmt.AttachmentKey;
                        atLink.Attachment.AutoLoad = false;
                    }

                    // The record's keys are copied onto the link before AddAttachmentLink, which
                    // writes the link only when at least one key was set.
                    bLinkOK = SetPrimaryKey(ref atLink, attachmentCollection, ref sqlResult);
                    if (bLinkOK && !bSingleAttachment) {
                        sqlResult += atLink.AddAttachmentLink();
                    }

                    // The client list and the dialog change only after the link has been stored,
                    // so a failed write leaves both as they were.
                    if (sqlResult.IsSuccess) {
                        attachmentCollection.Add(atLink);
                        OutputAttachment(attchmt.Catalog, attchmt);
                        sqlResult += CloseAttachmentView();
                    }
                }
            } else {
                string msg = "";
                Core.ServerApplication.Strings.LoadLocalString(ref msg, "CatalogPopupApplet_AttachmentExists");
                OutputMessage(msg);
            }
            return sqlResult;
        } // AddFileAttachment

        /// <summary>
        /// A helper method to set the Primary key for all the tables with two primary one, key and item key
        /// We set the Key into the user control with empty value. Note if the link is NOT also empty (such
        /// as in a Required collection, the intersection NEVER gets cleared), this will never work
        /// </summary>
        /// <param name="link">new Attachment link</param>
        /// <param name="parent">AttachmentCollection which has ItemKey</param>
        /// <param name="res">result of current process, and it would be set to failed if there is a problem with 
        /// getting the tbale or if the appropriate column is not found</param>
        /// <returns>true if the key was set otherwise false</returns>
        private bool SetPrimaryKey(ref IAttachmentLink link, IAttachmentLinkCollection parent, ref Result res) {
            SchemaTable st = link.GetTheSchemaTable();
            bool bRetVal = false;

            // set key as the ItemKey
            if (st.PrimaryKeyColl.Count == 2) { // key is empty in the AttachmentApplet
                string sprop;
                foreach (object obj in st.PrimaryKeyColl) {
                    sprop = (string)obj;
                    // Only keys the parent has and the link lacks are copied, so values already on
                    // the link are never overwritten.
                    if (!Component.IsEmptyValue(parent.GetDataValue (sprop)) &&
                                        (Component.IsEmptyValue(link.GetDataValue (sprop)))) {
                        res += link.SetDataValue (sprop, parent.GetDataValue (sprop));
                        bRetVal = true;
                    }
                }
            } else {
                ServerApplication.LogEntry ("ExistingCatalogsPopupApplet.SetPrimaryKey", ResultSeverity.Error, 0, "There are not two primary keys for the addresslink.  Could not set the primary key on the link");
            }
            return bRetVal;
        } // SetPrimaryKey

        /// <summary>
        /// Sets the Off button to be different based on if this is a select or a close
        /// </summary>
        /// <returns></returns>
        public Result OnSelect() {
            Result sqlResult = Result.Success;

            // In return mode the dialog closes and hands back the selected grid key; no link is
            // made here.
            if (_returnAttachment) {
                GridState state = (GridState)GetControlValue(GetDecoratedName("gAttachments"));

                if (null != state) {
                    if (null != state.SelectedKey) {
                        sqlResult = CloseModalView(state.SelectedKey.CastToInt());
                    }
                }
            } else {
                if (((string)this.GetStateValue("CurrentPage")).ToString() == "CatalogInfo.ascx") {
                    string sKey = (string)GetControlValue(GetDecoratedName("EBCatalogID"));
                    sqlResult = AddExistingCatalog(sKey);
                } else if (((string)this.GetStateValue("CurrentPage")).ToString() == "SearchAttachments.ascx") {
                    GridState state = (GridState)GetControlValue(GetDecoratedName("gAttachments"));

                    if (null != state) {
                        if (null != state.SelectedKey) {
                            sqlResult = AddFileAttachment((int)state.SelectedKey);
                        }
                    }
                }
            }
            return sqlResult;
        } // OnSelect

        /// <summary>
        /// Add an existing Catalog to the collection of attachments linked to the object
        /// </summary>
        /// <returns></returns>
        public Result AddExistingCatalog(string key) {
            Result sqlResult = Result.Success;

            bool bSingleAttachment = true;
            bool bDoLink = true;
            string sMoniker = "";
            IAttachmentLink atLink = null;

            {
                m_info = (AttachmentInfo)GetStateValue("AttachmentApplet.m_info");
                sMoniker = m_info.Moniker.Substring(0, m_info.Moniker.IndexOf("Collection"));
                IAttachmentLinkCollection attachmentCollection = (IAttachmentLinkCollection)this.CompList.GetByID("AttachmentLink");
                // The collection is reloaded first so the duplicate check below sees links already
                // saved for the record.
                sqlResult += attachmentCollection.Load();

                switch (m_info.KeyType) {
                    case "System.String":
                        if ((string)m_info.MainKey != "") {
                            bSingleAttachment = false;
                        }
                        break;

                    case "System.Int32":
                        if ((int)m_info.MainKey > 1) {
                            bSingleAttachment = false;
                        }
                        break;
                }

                IAttachmentsCatalog catalog = (IAttachmentsCatalog)NewComponent("Welririx.Core.Attachments.AttachmentsCatalog");
                catalog.CatalogID = key;
                sqlResult = catalog.LoadByID();
                if (!sqlResult.IsSuccess) {
                    // error
                    return sqlResult;
                }

                IAttachment attachment = (IAttachment)this.NewComponent("Welririx.Core.Attachments.Attachment");
                attachment.AttachmentID = key;
                sqlResult = attachment.LoadByID();
                if (sqlResult.IsNoDataFound) {
                    attachment.Catalog = catalog;
                    attachment.Description = "Linked Catalog";
                    attachment.ThumbFile = "folders.png"; // any value in here means this should be clickable to a graphical browser
                    sqlResult = attachment.Add();
                }

                foreach (IAttachmentLink link in attachmentCollection) {
                    if (link.Attachment.AttachmentID == key) {
                        bDoLink = false;
                    }
                }

                if (bDoLink) {
                    atLink = (IAttachmentLink)this.NewComponent(sMoniker);
                    if (atLink != null) {
                        if (bSingleAttachment == true) {
                            atLink.Attachment = attachment;
                            attachmentCollection.Add(atLink);
                            OutputAttachment(attachment.Catalog, attachment);
                            sqlResult += CloseAttachmentView();
                        } else {
                            atLink = (IAttachmentLink)this.NewComponent(sMoniker);
                            atLink.Clear();
                            atLink.Attachment.PrimaryKey = attachment.AttachmentKey;
                            atLink.Attachment.AutoLoad = false;
                            // do a data-driven set of the primary key for the addresslink
                            atLink.PrimaryKey = attachmentCollection.PrimaryKey;
                            sqlResult = atLink.AddAttachmentLink();
                            if (sqlResult.IsSuccess) {
                                attachmentCollection.Add (atLink);
                                // After a saved catalog link the whole collection is sent again;
                                // CmdAddAttachments does not set RemoveAllAttachmentsFirst there,
                                // unlike the single-item output.
                                OutputCatalogAttachment (attachmentCollection);
                                sqlResult += CloseAttachmentView();
                            }
                        }
                    }
                } else {
                    string msg = "";
                    Core.ServerApplication.Strings.LoadLocalString(ref msg, "CatalogPopupApplet_AttachmentExists");
                    OutputMessage(msg);
                }
            }
            return sqlResult;
        } // AddExistingCatalog

        /// <summary>
        /// Searches the attachments using the criteria entered in the search controls
        /// </summary>
        public Result OnSearch() {
            Result sqlResult = Result.Success;

            IAttachment Attachment = CompList.GetById<IAttachment>(m_Attachment);
            IAttachmentCollection Attachments = CompList.GetById<IAttachmentCollection>(GridAttachmentsCompKey);

            Grid grid = base.FindControl<Grid>("gAttachments");
            // Use the live grid's state when the control exists in this request, otherwise the
            // state saved for it.
            GridState grState = null == grid ? GetControlValue<GridState>(GetDecoratedName("gAttachments")) : grid.State;

            string sFileName = GetControlValue<string>(GetDecoratedName("ebFileName"));
            string sFileDesc = GetControlValue<string>(GetDecoratedName("ebFileDesc"));
            string sAttachmentName = GetControlValue<string>(GetDecoratedName("ebAttachmentName"));

            IAttachmentCatalogApplet catalogApplet = GetStateValue<IAttachmentCatalogApplet>(_AttachmentCatalogCommonCompStateId);
            if (null != catalogApplet) {
                sqlResult = catalogApplet.SearchAttachmentsInformation(Attachment, Attachments, grState, sFileName, sFileDesc, sAttachmentName);
            }

            return sqlResult;
        } // OnSearch
    }
}
