/*
 * Runs a popup where a user browses attachment catalogs in a tree and picks an existing attachment
 * to link to a record. InitView stores the caller's AttachmentInfo in state, registers catalog,
 * attachment and link-collection components in CompList, and opens AttachmentCatalog.aspx. Tree
 * expand and click events arrive through LoadChildrenRule and OnClickNodeRule. These decode node
 * ids of the forms "catalogId_key_CAT" and "key_ATTCHMT" to load child nodes or to swap in the
 * catalog info or search view. The state value "CurrentPage" records the shown view and drives
 * button visibility in both InitialLoad overloads. OnSearch fills the attachment grid, and
 * OnSelect passes the chosen row to AddFileAttachment, which links it, sends it back to the caller
 * and closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using System.Linq;

namespace Welririx.Core.Attachments
{
    public class CatalogPopupApplet : ChildVisualApplet
    {
        /// <summary>
        /// Set once when the type is initialised, by calling Create, so it holds whatever localized
        /// text the "CreateAttachment" key yields at that moment.
        /// </summary>
        static string IDS_CREATE_ATTACHMENT_CATALOG = Create();

        const string m_Attachments = "Attachments";
        /// <summary>
        /// Name under which InitView registers the Attachment component in CompList;
        /// UpdateInfoPanel and OnSearch fetch it back by this same name.
        /// </summary>
        const string m_Attachment = "Attachment";
        /// <summary>
        /// Control id of the catalog tree, used for every tree command sent to the page and for
        /// reading the tree's selection state.
        /// </summary>
        const string IDC_CATALOG_TREE = "Tree1";

        // Access Right Actions
        const int AC_CREATE_ATTACHMENT_CATALOG = 1;
        const int AC_DELETE_ATTACHMENT_CATALOG = 1;
        const int AC_UPDATE_ATTACHMENT_CATALOG = 1;

        /// <summary>
        /// Set by InitView and saved in state under "AttachmentApplet.m_info"; AddFileAttachment
        /// reloads it from that state value before reading it.
        /// </summary>
        private AttachmentInfo m_info;

        /// <summary>
        /// Get Strings
        /// </summary>
        public static string Create()
        {
            // The text is filled through the ref argument, so this empty start value is what gets
            // returned if the lookup leaves it unchanged.
            string str = "";
            Core.ServerApplication.Strings.LoadLocalString(ref str, "CreateAttachment");
            return str;
        }

        /// <summary>
        /// Load the child nodes of a catalog tree node
        /// </summary>
        private void LoadChildNodes(string sNodeId)
        {
            Result lastResult = Result.NoDataFound;

            try
            {

                // The reset command is queued before any add command below, so the page first
                // resets this node and then receives its new children in order.
                Page.AddCommand(new CmdResetNode(IDC_CATALOG_TREE, sNodeId));

                // Any id that starts with "Root" is treated as the tree root; its children are the
                // catalogs the current user may view.
                if (sNodeId.IndexOf("Root") == 0)
                {
                    //load all cataglogs

                    // Creating components
                    IAttachmentsCatalogCollection listAttachmentsCatalog = 
                       (IAttachmentsCatalogCollection) NewComponent("Welririx.Core.Attachments.AttachmentsCatalogCollection");

                    // A null component means no catalog nodes are added; a component of another
                    // type would already have thrown at the cast and reached the catch.
                    if (listAttachmentsCatalog != null)
                    {
                        //Load the component
                        listAttachmentsCatalog.Load();

                        // Populate the list using the generic foreach enumerator
                        foreach (IAttachmentsCatalog attachmentsCatalog in listAttachmentsCatalog)
                        {
                            // Excluding those without attachment viewing permission
                            bool blHaveAccRightAttachment = 
                                CurrentUser.HaveAccRight(
                                    "Resource/Attachments Catalog/"
                                        + attachmentsCatalog.CatalogID
                                        + "/View Attachment",
                                    "Resource/Attachments Catalog/"
                                        + attachmentsCatalog.CatalogID
                                        + "/View Attachment");

                            if (blHaveAccRightAttachment)
                            {
                                // Example: catalog "Photos" with key 12 gives "Photos_12_CAT". The
                                // key is later read back from between the last "_" before "_CAT"
                                // and "_CAT", so catalog ids may themselves contain underscores.
                                string nodeId =
                                    attachmentsCatalog.CatalogID + "_"
                                        + attachmentsCatalog.AttachmentsCatalogKey + "_CAT";

                                string caption = attachmentsCatalog.CatalogID;

                                // An empty collection, so the node gets a context menu
                                // registration with no items.
                                MenuCommandCollection commands =
                                    new MenuCommandCollection();

                                CmdAddTreeContextMenuCommands cmdTreeContextMenu =
                                    new CmdAddTreeContextMenuCommands(IDC_CATALOG_TREE, nodeId, true, commands);

                                TreeNodeWeb treenode =
                                    new TreeNodeWeb(nodeId, caption);

                                treenode.IconUrl = "page";

                                // The node is queued before its context menu command, which refers
                                // to the same nodeId.
                                lastResult +=
                                    Page.AddCommand(new CmdAddTreeNode(IDC_CATALOG_TREE,
                                    sNodeId, treenode));

                                lastResult += Page.AddCommand(cmdTreeContextMenu);
                            }
                        }
                    }
                }
                else if (sNodeId.LastIndexOf("_CAT") != 0)
                {
                    int endIndex = sNodeId.LastIndexOf("_CAT");

                    // Requires "_CAT" to be the last four characters: for "Photos_12_CAT",
                    // endIndex is 9 and Length - 4 is 13 - 4 = 9.
                    if (endIndex == (sNodeId.Length - 4))
                    {
                        // Trace for "Photos_12_CAT": Substring(0, 9) is "Photos_12", its last "_"
                        // is at 6, so startIndex is 7 and the key taken below is Substring(7, 2) =
                        // "12".
                        int startIndex =
                        sNodeId.Substring(0, endIndex).LastIndexOf("_") + 1;

                        string strCatalogKey = sNodeId.Substring(startIndex, endIndex - startIndex);

                        // The single child of a catalog node gets an id such as "12_ATTCHMT",
                        // which UpdateInfoPanel decodes back to catalog key 12.
                        string nodeId = strCatalogKey + "_ATTCHMT";

                        // A non-numeric key throws FormatException here, which the catch below
                        // shows in an error box.
                        int iCatalogKey = Int32.Parse(strCatalogKey);

                        //Load all Attachments
                        int attachmentscount = 0;

                        // Counts the catalog's attachments with the same exclusion OnSearch
                        // applies, so the caption matches the number of rows the search view
                        // lists. The key is concatenated as a parsed integer.
                        string strSQLStatement =
                            "SELECT COUNT(*) FROM Core_Attachments.ATTCHMT where ATTCHMTCATKEY = "
                            + iCatalogKey;
                        strSQLStatement += " AND ATTCHMTDESC != 'Linked Catalog'";
                        System.Data.DataSet results = null;

                        lastResult = 
                            DataServices.ExecSQL(CurrentUser.UsersDefaultProvider, strSQLStatement, null, ref results);
                        if (lastResult.IsSuccess)
                        {
                            // COUNT(*) returns one row with one column, so the count is the first
                            // cell of the first table.
                            attachmentscount = int.Parse(results.Tables[0].Rows[0][0].ToString());

                            string caption = "";

                            // Example: 3 attachments give "Attachments ( 3 )"; 0 gives "No
                            // Attachments".
                            if (attachmentscount > 0)
                            {
                                caption = "Attachments ( " + attachmentscount.ToString() + " )";
                            }
                            else
                            {
                                caption = "No Attachments";
                            }

                            MenuCommandCollection commands = new MenuCommandCollection();

                            CmdAddTreeContextMenuCommands cmdTreeContextMenu =
                                new CmdAddTreeContextMenuCommands(IDC_CATALOG_TREE, nodeId, true, commands);

                            TreeNodeWeb treenode = new TreeNodeWeb(nodeId, caption);

                            treenode.IconUrl = "none";

                            // Only this node command's result is folded into lastResult; the menu
                            // and leaf commands below are sent without their results being kept.
                            lastResult += Page.AddCommand(new CmdAddTreeNode(IDC_CATALOG_TREE, sNodeId, treenode));
                            Page.AddCommand(cmdTreeContextMenu);
                            // Marks the new node as having no children, so the tree does not offer
                            // to expand it.
                            Page.AddCommand(new CmdNoMoreTreeNodes(IDC_CATALOG_TREE, nodeId));
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in the method, including a bad key format, ends here; the method has
                // no return value to report it.
                OpenErrorBox(e);
            }
        }

        /// <summary>
        /// Builds an HTML anchor around a 32 by 32 thumbnail whose click runs a client-side
        /// GetView() call to open the attachment; OnSearch writes the result into a grid cell.
        /// </summary>
        private string CreateImage(string ThumbnailPath, string ThumbFile, string URIPath, string AttachmentID)
        {
            string strFunctionName = "";

            // '#' is escaped as %23 so the thumbnail file name is not cut off as a URL fragment;
            // IsGraphic below also sees the escaped name.
            ThumbFile = ThumbFile.Replace("#", "%23");

            string thumbnailUri =
                Page.CreateRelativeUri(new string[] { "/", ThumbnailPath, ThumbFile });

            string attachmentUri =
                Page.CreateRelativeUri(new string[] { "/", URIPath, AttachmentID });

            // Encodings are applied inner to outer: JavaScriptStringEncode for the quoted script
            // string, then '%' becomes "%25" because a javascript: href is percent-decoded before
            // it runs, and finally HtmlAttributeEncode for the href attribute.
            string scriptUri =
                HttpUtility.HtmlAttributeEncode(
                    HttpUtility.JavaScriptStringEncode(attachmentUri).Replace("%", "%25"));

            string strImageLink = "<a href=\"";

            // The graphic check looks at the thumbnail file name, not at the attachment's own
            // name.
            if (IsGraphic(ThumbFile))
            {
                strFunctionName = "javascript:GetView().OpenAttachmentWindowGraphic('" +
                    scriptUri +
                    "')\"";
            }
            else
            {
                strFunctionName =
                    "javascript:GetView().OpenAttachmentWindow('" + scriptUri + "')\"";
            }

            // Only the thumbnail URI needs attribute encoding here, since the script part was
            // already encoded above.
            strImageLink = strImageLink + strFunctionName +
                  "><img height=\"32\" width=\"32\" src=\"" +
                  HttpUtility.HtmlAttributeEncode(thumbnailUri) +
                  "\"></a>";

            return strImageLink;
        }

        /// <summary>
        /// Clears the state values tied to this popup, including the saved AttachmentInfo and
        /// "CurrentPage", before the base class does its own cleanup.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            ClearStateValue("AttachmentApplet.m_info");
            ClearStateValue("CatalogApplet.m_Changes");
            ClearStateValue("AttachmentList");
            ClearStateValue("CurrentPage");

            base.CleanUpStateSettings();
        }

        /// <summary>
        /// Buttons were added to the CatalogPopupApplet instance of this closing code went when only one applet,
        /// but with the swapview there are multiple possilities.  Therefore, we need to manually gothrough each 
        /// navbar to close the window.
        /// </summary>
        private void HideButtons()
        {
            // If the context page is not an ASP.NET Page, or has no controls, nothing is hidden.
            System.Web.UI.Page aspxPage = VContext.Page as System.Web.UI.Page;
            if (aspxPage != null && aspxPage.Controls.Count > 0)
            {
                NavigationBar navBar;
                HtmlForm form = null;
                // Only the page's direct children are checked; the first HtmlForm found is used.
                foreach (Control c in aspxPage.Controls)
                {
                    form = c as HtmlForm;
                    if (form != null)
                    {
                        break;
                    }
                }
                if (form != null)
                {
                    navBar = findNavBar(form);
                    if (navBar != null)
                    {
                        // Each item is cast to Button by the foreach, so an item of another type
                        // would throw InvalidCastException.
                        foreach (Welririx.UI.Web.Controls.Button navButton in navBar.Items)
                        {
                            if (navButton.PredefinedType == Welririx.UI.Web.Controls.Button.PredefinedButtons.Search)
                            {
                                navButton.Visible = false;
                                // The loop stops at the first Search button, so Save buttons that
                                // come after it stay visible; Save buttons before it are hidden.
                                break;
                            }
                            else if (navButton.PredefinedType == Welririx.UI.Web.Controls.Button.PredefinedButtons.Save)
                            {
                                navButton.Visible = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first, pre-order search that checks the control itself before its children and
        /// returns the first NavigationBar found, or null when the subtree has none.
        /// </summary>
        private NavigationBar findNavBar(Control cont)
        {
            if (cont is NavigationBar)
            {
                return cont as NavigationBar;
            }
            else
            {
                if (cont.HasControls())
                {
                    for (int i = 0; i < cont.Controls.Count; i++)
                    {
                        NavigationBar navBar = findNavBar(cont.Controls[i]);
                        if (navBar != null)
                        {
                            return navBar;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Expects vals[0] to be an AttachmentInfo and vals[1] an IAttachmentLinkCollection; a
        /// short array or wrong types throw, the error box is shown, and Success is still returned.
        /// </summary>
        public Result InitView(object[] vals)
        {
            Result r = Result.Success;

            try
            {
                m_info = (AttachmentInfo)vals[0];
                // Tags the info with this applet instance's id.
                m_info.AppID = VContext.InstanceId;

                // Creating the catalog component
                IAttachmentsCatalog catalog = (IAttachmentsCatalog)NewComponent("Welririx.Core.Attachments.AttachmentsCatalog");
                // The registration names matter: UpdateInfoPanel reads "AttachmentsCatalog",
                // UpdateInfoPanel and OnSearch read m_Attachment, and AddFileAttachment reads
                // "AttachmentLink".
                CompList.Add(catalog, "AttachmentsCatalog");

                // Creating the Attachment component
                IAttachment attachment = (IAttachment)NewComponent("Welririx.Core.Attachments.Attachment");
                CompList.Add(attachment, m_Attachment);

                // Adding the attachment link list object
                IAttachmentLinkCollection linkCollection = (IAttachmentLinkCollection)vals[1];
                // The record's key becomes the collection's key; AddFileAttachment copies it onto
                // each new link it persists.
                linkCollection.PrimaryKey = m_info.MainKey;
                CompList.Add(linkCollection, "AttachmentLink");

                OpenWindow(PagePath + "/AttachmentCatalog.aspx", 870, 646);

                SaveStateValue("AttachmentApplet.m_info", m_info);
                // The parameterless InitialLoad checks for this page name to hide the Select and
                // Search buttons on the catalog page.
                SaveStateValue("CurrentPage", "AttachmentCatalog.aspx");
            }
            catch (Exception e)
            {
                OpenErrorBox(e);
            }
            return r;
        }

        /// <summary>
        /// Runs on a view load. For the catalog info view it hides Select and Search; for the
        /// search view it shows them and reruns the search so the grid is populated. The method
        /// returns the base call's result.
        /// </summary>
        protected override Welririx.Core.Result InitialLoad(string id)
        {
            Result r = Result.Success;

            // The cast works on a missing value as well, since null cast to string is just null
            // and matches neither page name.
            if ((string)GetStateValue("CurrentPage") == "CatalogInfo.ascx")
            {
                r = Page.AddCommand(new CmdSetInternalButtonVisible("btnSelect", false));
                r += Page.AddCommand(new CmdSetInternalButtonVisible("btnSearch", false));
            }
            else if ((string)GetStateValue("CurrentPage") == "SearchAttachments.ascx")
            {
                r = Page.AddCommand(new CmdSetInternalButtonVisible("btnSelect", true));
                r += Page.AddCommand(new CmdSetInternalButtonVisible("btnSearch", true));

                Grid g =
                    (Grid)FindControl("gAttachments");

                if (g != null)
                {
                    // The grid is on the page just loaded, so OnSearch fills it directly.
                    OnSearch();
                }
                else
                {
                    // Without the grid on the page, its saved state is cleared and refreshed
                    // before OnSearch adds data to it.
                    GridState gs =
                        (GridState)GetControlValue(GetDecoratedName("gAttachments"));
                    if (gs != null)
                    {
                        gs.ClearData();

                        // The refresh will make sure the grid doesnt appear blank
                        // before the data is loaded in OnSearch below.
                        gs.Refresh(true);

                        OnSearch();
                    }
                }
            }

            r = base.InitialLoad(id);
            return r;
        }

        /// <summary>
        /// Overload for the main catalog page; it only hides the two buttons when InitView set
        /// "AttachmentCatalog.aspx", and it does not call the base class.
        /// </summary>
        protected override Welririx.Core.Result InitialLoad()
        {
            Result r = Result.Success;

            if ((string)GetStateValue("CurrentPage") == "AttachmentCatalog.aspx")
            {
                r = Page.AddCommand(new CmdSetInternalButtonVisible("btnSelect", false));
                r += Page.AddCommand(new CmdSetInternalButtonVisible("btnSearch", false));
            }

            return r;
        }

        /// <summary>
        /// Update info panel with a selected node
        /// </summary>
        private void UpdateInfoPanel(string sNodeId)
        {
            Result lastResult = Result.NoDataFound;

            try
            {
                IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");

                // Exact match here, unlike the prefix test in LoadChildNodes.
                if (sNodeId == "Root")
                {
                    // At the root the Save action button is hidden and the catalog component is
                    // cleared; only Clear's result is kept in lastResult.
                    lastResult += Page.AddCommand(new CmdSetActionButtonAttribute("btnSave", true, "visible", "false"));
                    lastResult = catalog.Clear();
                }
                else if (sNodeId.LastIndexOf("_CAT") > 0)
                {
                    int endIndex = sNodeId.LastIndexOf("_CAT");
                    if (endIndex == (sNodeId.Length - 4))
                    {
                        // Same key extraction as in LoadChildNodes: "Photos_12_CAT" yields "12".
                        int startIndex = sNodeId.Substring(0, endIndex).LastIndexOf("_") + 1;
                        string strKey = sNodeId.Substring(startIndex, endIndex - startIndex);
                        int iKey = Int32.Parse(strKey);
                        catalog.AttachmentsCatalogKey = iKey;
                        lastResult = catalog.LoadByKey();

                        //Show Catalog Info
                        SaveStateValue("CurrentPage", "CatalogInfo.ascx");
                        // "CurrentPage" is written before the swap, so any load that reads it
                        // during or after the swap sees the catalog info page.
                        lastResult = SwapView("UserControlContainer1", PagePath + "/CatalogInfo.ascx");
                    }
                }
                else
                {
                    // Trace for "12_ATTCHMT": Length is 10 and "_ATTCHMT" starts at 2, which
                    // equals 10 - 8, so the key is Substring(0, 2) = "12".
                    int startIndex = sNodeId.LastIndexOf("_ATTCHMT");

                    if (startIndex == (sNodeId.Length - 8))
                    {
                        string strKey = sNodeId.Substring(0, sNodeId.Length - 8);
                        int iKey = Int32.Parse(strKey);

                        IAttachment attachment = (IAttachment)CompList.GetByID(m_Attachment);

                        if (attachment != null)
                        {
                            // Clearing first keeps fields from an earlier selection off the
                            // attachment; the catalog key is then set on the attachment's own
                            // catalog, which is what OnSearch filters by.
                            attachment.Clear();
                            attachment.Catalog.AttachmentsCatalogKey = iKey;
                            lastResult = attachment.Catalog.LoadByKey();

                            // The search view is swapped in only when the catalog loads, so a
                            // failed load leaves the current view in place.
                            if (lastResult.IsSuccess)
                            {
                                //Show Search View
                                SaveStateValue("CurrentPage", "SearchAttachments.ascx");
                                lastResult = SwapView("UserControlContainer1", PagePath + "/SearchAttachments.ascx");
                            }
                        }
                    }
                }

                // Runs after every branch that did not throw, including ids that matched no form.
                catalog.ExtraInfo = VContext.InstanceId;
            }
            catch (Exception e)
            {
                OpenErrorBox(e);
            }
        }

        /// <summary>
        /// Tree expand handler: reads the tree's selection state and loads children for the node
        /// acted on; a state of another type does nothing.
        /// </summary>
        public void LoadChildrenRule()
        {
            try
            {
                TreeSelectionState ts = GetControlValue(IDC_CATALOG_TREE) as TreeSelectionState;
                if (ts != null)
                {
                    LoadChildNodes(ts.ActionNodeId);
                }
            }
            catch (Exception e)
            {
                OpenErrorBox(e);
            }
        }

        /// <summary>
        /// Tree click handler: updates the right-hand view for the node acted on, through the same
        /// selection state as LoadChildrenRule.
        /// </summary>
        public void OnClickNodeRule()
        {
            try
            {
                TreeSelectionState ts = GetControlValue(IDC_CATALOG_TREE) as TreeSelectionState;
                if (ts != null)
                {
                    UpdateInfoPanel(ts.ActionNodeId);
                }
            }
            catch (Exception e)
            {
                OpenErrorBox(e);
            }
        }

        /// <summary>
        /// Adds a top-level node under "Root" whose caption is its id, with an empty context menu;
        /// unlike catalog nodes from LoadChildNodes, it is marked as having no children.
        /// </summary>
        public Result AddNewNode(string nodeId)
        {
            Result r = Result.Success;

            MenuCommandCollection commands = new MenuCommandCollection();

            CmdAddTreeContextMenuCommands cmdTreeContextMenu =
                new CmdAddTreeContextMenuCommands(IDC_CATALOG_TREE, nodeId, true, commands);

            TreeNodeWeb treenode = new TreeNodeWeb(nodeId, nodeId);

            treenode.IconUrl = "page";

            r +=
                Page.AddCommand(new CmdAddTreeNode(IDC_CATALOG_TREE, "Root",
                treenode));

            r += Page.AddCommand(cmdTreeContextMenu);
            r += Page.AddCommand(new CmdNoMoreTreeNodes(IDC_CATALOG_TREE, nodeId));

            return r;
        }

        /// <summary>
        /// Looks at the text from the last "_" onward and returns true when it contains "tng".
        /// Example: "photo_tng.jpg" gives "_tng.jpg" with "tng" at 1, so true; "report.pdf" has no
        /// "_", so false.
        /// </summary>
        private bool IsGraphic(string ThumbFile)
        {
            bool blIsGraphic = false;

            if (ThumbFile.LastIndexOf("_") != -1)
            {
                string strTempString =
                    ThumbFile.Substring(ThumbFile.LastIndexOf("_"));

                // Because the substring starts with "_", "tng" can never sit at index 0, so this
                // test is the same as asking whether it occurs at all.
                if (strTempString.LastIndexOf("tng") > 0)
                {
                    blIsGraphic = true;
                }
            }

            return blIsGraphic;
        }

        public void OutputMessage(string msg)
        {
            OpenMessageBox(msg);
        }

        public Result Close()
        {
            // Success is returned whatever CloseView does.
            CloseView();
            return Result.Success;
        }

        public Result CloseAttachmentView()
        {
            Result r = Result.Success;
            r += Close();
            return r;
        }

        /// <summary>
        /// Sends one attachment to the caller's list as a page command addressed to this instance
        /// and m_info.ID; nothing is sent when the user lacks the catalog's "View Attachment"
        /// right. m_info must already be set.
        /// </summary>
        protected void OutputAttachment(IAttachmentsCatalog catalog, IAttachment attachment)
        {
            //Output AttachmentItem object
            bool RightAttachment = CurrentUser.HaveAccRight("Resource/Attachments Catalog/" + catalog.CatalogID + "/View Attachment", "Resource/Attachments Catalog/" + catalog.CatalogID + "/View Attachment");
            // The delete right is checked through UserInfo, while the view right above is checked
            // on CurrentUser directly; it only controls whether the item offers a delete command.
            bool RightDelete = CurrentUser.UserInfo.HaveAccRight("Resource/Attachments Catalog/" + catalog.CatalogID + "/Delete Attachment", "Resource/Attachments Catalog/" + catalog.CatalogID + "/Delete Attachment");

            if (RightAttachment)
            {
                IList<CmdAttachmentItem> attachmentItems = new List<CmdAttachmentItem>();

                // Check the thumbnail
                ImageUtility.CheckAndFixThumbnail(attachment, m_info.ThumbnailWidth, m_info.ThumbnailHeight);

                // Example of the Moniker choice: a catalog whose Provider is "Fileserver Provider"
                // supplies its MonikerName, while any other provider uses its CatalogID.
                var item =
                new CmdAttachmentItem
                {
                    AttachmentKey = attachment.AttachmentKey,
                    CatalogKey = catalog.AttachmentsCatalogKey,
                    Filename = attachment.AttachmentID,
                    ThumbnailUrl = "/" + catalog.ThumbnailPath + "/" + attachment.ThumbFile,
                    Description = attachment.Description,
                    IsGraphic = ImageUtility.IsKnownGraphicType(attachment.AttachmentID),
                    Moniker = catalog.Provider != "Fileserver Provider" ? catalog.CatalogID : attachment.Catalog.MonikerName,
                    ShowDeleteCommand = RightDelete,
                };

                attachmentItems.Add(item);
                
                CmdAddAttachments cmdAddAttachments =
                    new CmdAddAttachments(VContext.InstanceId, m_info.ID,
                    attachmentItems.ToArray());

                Page.AddCommand(cmdAddAttachments);
            }
        }

        /// <summary>
        /// Add an attachment when the user double clicks a row
        /// </summary>
        public Result AddFileAttachment(int key)
        {
            Result r = Result.Success;
            bool blSingleAtt = true;
            bool blNewAtt = true;
            string strObjectName = "";
			IAttachmentLink link = null;

            // Get the property infomation

            m_info = (AttachmentInfo)GetStateValue("AttachmentApplet.m_info");

            // Moniker must contain "Collection"; the text before it names the link component, for
            // example "OrderLinkCollection" gives "OrderLink". Without it, IndexOf gives -1 and
            // Substring throws.
            strObjectName = m_info.Moniker.Substring(0, m_info.Moniker.IndexOf("Collection"));

            IAttachmentLinkCollection linkCollection = (IAttachmentLinkCollection)CompList.GetByID("AttachmentLink");

            // A non-empty string key or an Int32 key above 1 marks an existing record; a null
            // KeyType, an empty string key, an Int32 key of 1 or less, or any other key type keeps
            // blSingleAtt true.
            if (m_info.KeyType != null)
            {
                if (m_info.KeyType == "System.String" && (string)m_info.MainKey != "")
                {
                    blSingleAtt = false;
                }
                else if (m_info.KeyType == "System.Int32" && (int)m_info.MainKey > 1)
                {
                    blSingleAtt = false;
                }
            }

            IAttachment attachment = (IAttachment)NewComponent("Welririx.Core.Attachments.Attachment");

            attachment.AttachmentKey = key;
            r = attachment.LoadByKey();

            // A failed load returns before the link collection is touched.
            if (!r.IsSuccess)
            {
                return r;
            }

            // Duplicates are found by attachment key across every link already in the collection.
            foreach (IAttachmentLink objAttLink in linkCollection)
            {
                if (objAttLink.Attachment.AttachmentKey == key)
                {
                    blNewAtt = false;
                }
            }

            if (blNewAtt)
            {
                link = (IAttachmentLink)NewComponent(strObjectName);

                if (link != null)
                {
                    // For a record without a key the link is only added in memory, holding the
                    // loaded attachment object.
                    if (blSingleAtt)
                    {
                        //Adding the collection to the existing link collection
                        link.Attachment = attachment;
                        linkCollection.Add(link);

                        //Output to Grid
                        OutputAttachment(attachment.Catalog, attachment);
                        r += CloseAttachmentView();
                    }
                    else
                    {
                        // For an existing record a fresh link is created and cleared. It refers to
                        // the attachment by key with AutoLoad off and uses the record's key.
                        // AddAttachmentLink then writes it, and the popup closes only if that
                        // succeeds.
                        link = (IAttachmentLink)NewComponent(strObjectName);
                        link.Clear();

                        link.Attachment.PrimaryKey = attachment.AttachmentKey;
                        link.Attachment.AutoLoad = false;
                        link.PrimaryKey = linkCollection.PrimaryKey;

                        // Link the Attachment with the right object
                        r = link.AddAttachmentLink();

                        if (r.IsSuccess)
                        {
                            linkCollection.Add(link);

                            //Output to Grid
                            OutputAttachment(attachment.Catalog, attachment);
                            r += CloseAttachmentView();
                        }
                    }
                }
            }
            else
            {
                // A duplicate only shows the localized message; r keeps the successful load result
                // and the popup stays open.
                string strMessage = "";

                Core.ServerApplication.Strings.LoadLocalString(ref strMessage, "CatalogPopupApplet_AttachmentExists");

                OutputMessage(strMessage);
            }

            return r;
        }

        /// <summary>
        /// Passes the grid's selected key to AddFileAttachment; with no selection it returns
        /// Success and does nothing. A key that is not a boxed int throws at the cast.
        /// </summary>
        public Result OnSelect()
        {
            Result r = Result.Success;

            GridState gs =
                (GridState)GetControlValue(GetDecoratedName("gAttachments"));

            if (gs != null && gs.SelectedKey != null)
            {
                r = AddFileAttachment((int)gs.SelectedKey);
            }

            return r;
        }

        /// <summary>
        /// Builds a query for attachments in the catalog held by the Attachment component, narrowed
        /// by three optional edit boxes. It fills either the grid on the current page or its saved
        /// state, turns one column into thumbnail links and refreshes the catalog's tree node.
        /// </summary>
        public Result OnSearch()
        {
            Result r = Result.Success;
            GridState gs = null;

            // Try and find the control on the page that just loaded.
            Grid g =
                (Grid)FindControl("gAttachments");

            // If the control is not on the page, get the control value.
            if (g == null)
            {
                gs =
                    (GridState)GetControlValue(GetDecoratedName("gAttachments"));
            }
            // If neither the grid nor its state exists, nothing is queried and Success is
            // returned.
            if (g != null || gs != null)
            {
                string strFileName = (string)GetControlValue(GetDecoratedName("ebFileName"));
                string strFileDesc = (string)GetControlValue(GetDecoratedName("ebFileDesc"));
                string strAttName = (string)GetControlValue(GetDecoratedName("ebAttachmentName"));
                IAttachment attachment = (IAttachment)CompList.GetByID(m_Attachment);
                SqlBuilder sqlBuilder = new SqlBuilder(attachment.UserInfo.UsersDefaultProvider);
                sqlBuilder.InitializeQuery();

                DBOperativeCollection operativecol = new DBOperativeCollection();

                // Two filters always apply: the catalog key set by UpdateInfoPanel and the
                // exclusion of "Linked Catalog" descriptions, which the count in LoadChildNodes
                // also applies.
                operativecol.Add(new IDOperativeByCommonID("Core.Attachments", "Attachment.Catalog.AttachmentsCatalogKey", Data.ComparisonOperator.EqualTo, attachment.Catalog.AttachmentsCatalogKey));
                operativecol.Add(new IDOperativeByCommonID("Core.Attachments", "Attachment.Description", Data.ComparisonOperator.NotEqualTo, "Linked Catalog"));

                // Each box works the same way: a value containing "%" becomes a Like filter
                // ("inv%" matches names starting with "inv"), any other non-empty value an exact
                // match, and an empty box adds nothing.
                if (strFileName != null && strFileName.Length > 0)
                {
                    if (strFileName.LastIndexOf("%") >= 0)
                    {
                        operativecol.Add(new IDOperativeByCommonID("Core.Attachments", "Attachment.AttachmentID", Data.ComparisonOperator.Like, strFileName));
                    }
                    else
                    {
                        operativecol.Add(new IDOperativeByCommonID("Core.Attachments", "Attachment.AttachmentID", Data.ComparisonOperator.EqualTo, strFileName));
                    }
                }

                if (strFileDesc != null && strFileDesc.Length > 0)
                {
                    if (strFileDesc.LastIndexOf("%") >= 0)
                    {
                        operativecol.Add(new IDOperativeByCommonID("Core.Attachments", "Attachment.Description", Data.ComparisonOperator.Like, strFileDesc));
                    }
                    else
                    {
                        operativecol.Add(new IDOperativeByCommonID("Core.Attachments", "Attachment.Description", Data.ComparisonOperator.EqualTo, strFileDesc));
                    }
                }

                if (strAttName != null && strAttName.Length > 0)
                {
                    if (strAttName.IndexOf("%") != -1)
                    {
                        operativecol.Add(new IDOperativeByCommonID("Core.Attachments", "Attachment.AttachmentName", Data.ComparisonOperator.Like, strAttName));
                    }
                    else
                    {
                        operativecol.Add(new IDOperativeByCommonID("Core.Attachments", "Attachment.AttachmentName", Data.ComparisonOperator.EqualTo, strAttName));
                    }
                }

                // The two fixed filters above make this count at least 2, so the where operatives
                // are always set.
                if (operativecol.Count > 0)
                {
                    sqlBuilder.SetAllWhereOperatives(operativecol);
                }

                sqlBuilder.AddTableToQuery("Core.Attachments",
                                           "Attachment");

                sqlBuilder.AddTableToQuery("Core.Attachments",
                                           "Attachment.Catalog");

                // Column order matters: the loop below overwrites row[1], the second selected
                // column (Attachment.Catalog.CatalogID), with the image link.
                sqlBuilder.AddSelectColumn("Core.Attachments",
                                           "Attachment.AttachmentKey");

                sqlBuilder.AddSelectColumn("Core.Attachments",
                                           "Attachment.Catalog.CatalogID");

                sqlBuilder.AddSelectColumn("Core.Attachments",
                                           "Attachment.AttachmentName");

                sqlBuilder.AddSelectColumn("Core.Attachments",
                                           "Attachment.AttachmentID");

                sqlBuilder.AddSelectColumn("Core.Attachments",
                                           "Attachment.Description");

                sqlBuilder.AddSelectColumn("Core.Attachments",
                                           "Attachment.Catalog.ThumbnailPath");

                sqlBuilder.AddSelectColumn("Core.Attachments",
                                           "Attachment.ThumbFile");

                sqlBuilder.AddSelectColumn("Core.Attachments",
                                           "Attachment.Catalog.URIPath");

                Data.Paging.DataSetPager results;

                r = sqlBuilder.ExecuteSql(out results);

                // Rows are handled only when the query succeeded and returned data; otherwise the
                // grid is left as it was.
                if (r.IsSuccess && !r.IsNoDataFound)
                {
                    Data.Paging.DataTablePager tbl = results.Tables[0];

                    // Hack ;)  w/ language dependancy
                    tbl.Columns["CATID"].Caption = "Attachment.Image";

                    if (g != null)
                    {
                        g.AddData(tbl);
                    }
                    else
                    {
                        // gs is non-null here, because the check above required either g or gs.
                        gs.AddData(tbl);
                    }

                    foreach (System.Data.DataRow row in tbl.Rows)
                    {
                        string uriPath = row["CATPATH"].ToString(), attachmentId = row["ATTCHMTID"].ToString();
                        // An EDMS document is not on the site: it opens by reference, as in the record list.
                        if (attachment.Catalog.Provider != "Fileserver Provider")
                        {
                            uriPath = "Core/Attachments";
                            attachmentId = (ImageUtility.IsKnownGraphicType(attachmentId) ? "ShowAttachment.aspx?" : "DownloadAttachment.aspx?")
                                + new CmdAttachmentsIdToUriMap(VContext.InstanceId).Add(attachmentId, row["ATTCHMTNAME"].ToString(), MimeMapping.GetMimeMapping(attachmentId));
                        }
                        // Uses the thumbnail path and file from the row, with the URI path and id
                        // chosen above.
                        row[1] = CreateImage(row["THUMBPATH"].ToString(), row["THUMBFILE"].ToString(), uriPath, attachmentId);
                    }

                    //Add grid children
                    string nodeId = attachment.Catalog.CatalogID + "_" + attachment.Catalog.AttachmentsCatalogKey + "_CAT";
                    LoadChildNodes(nodeId);
                }
            }

            return r;
        }
    }
}
