/*
 * Runs the attachment catalog administration screen: a catalog tree plus a swappable container
 * that shows a blank panel, a catalog edit form or an attachment search grid. Tree expand and
 * click events parse node IDs of the forms CatalogID_Key_CAT and Key_ATTCHMT to load catalogs, and
 * each view swap saves the view name under the "CurrentPage" state value so InitialLoad can set
 * buttons and controls for it. The rules share the components InitView registers in CompList
 * ("AttachmentsCatalog", "Attachment" and the grid collection). Saving, deleting and creating
 * catalogs go through the catalog component, and attachment searches go through an applet object
 * that SetDefaultValues stores in state. Access is checked both by numeric access IDs and by
 * per-catalog resource paths.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using System.IO;

using Welririx.Core.Data;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.MetaData;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System.Web;
using Welririx.Core.ConfigurationNew.Derived.DocumentProviders;

namespace Welririx.Core.Attachments
{
	/// <summary>
	/// Data that must last between postbacks is kept in state (CurrentPage, CatalogApplet._Changes,
	/// the node type, SelectedProvider). _NodesLoaded is a plain field, and only LoadChildrenRule
	/// sets it.
	/// </summary>
	public class CatalogApplet : ContainedVisualApplet
	{
		/// <summary>
		/// Menu captions are fetched once, when the type is initialized, through Create and Delete
		/// from the localized strings "CreateAttachments" and "DeleteAttachments". They label the
		/// Root and catalog context menu entries.
		/// </summary>
		private static string IDS_CREATE_ATTACHMENT_CATALOG = Create();
		private static string IDS_DELETE_ATTACHMENT_CATALOG = Delete();
		private const string GridAttachmentsCompKey = "GridAttachments";

		private const string _Attachments			= "Attachments";
		private const string _Attachment			= "Attachment";

		/// <summary>
		/// ID of the tree control; every tree command and every read of the tree selection state
		/// uses it.
		/// </summary>
		private const string IDC_CATALOG_TREE		= "Tree1";
		private const string _PAGENAV				= "PageNav";

		/// <summary>
		/// State key under which SetDefaultValues stores the shared catalog applet that OnSearch
		/// runs searches through; CleanUpStateSettings clears it.
		/// </summary>
		private const string _AttachmentCatalogCommonCompStateId = "AttachmentCatalogCommonApplet";
        private const int AC_CREATE_ATTACHMENT_CATALOG = 1;
        private const int AC_DELETE_ATTACHMENT_CATALOG = 1;
        private const int AC_UPDATE_ATTACHMENT_CATALOG = 1;
		/// <summary>
		/// State key holding ROOT, CATALOG or ATTACHMENT for the last clicked node, so that
		/// InitialLoad can choose the blank view's message.
		/// </summary>
		private const string _STATE_CURRENT_NODE_TYPE = "CurrentNodeType";

		private const int ReferencingTablesCollectionMaxSize = 4000;
		private const int ReferencingLinksMaxSize = 6000;

		/// <summary>
		/// Component class created in GetReferencedTables to load the foreign key links that point
		/// at the attachment table.
		/// </summary>
		private const string ColumnConstraintLinkCollectionClass	= "Welririx.MetaData.ColumnConstraintLinkCollection";
		private const string TableCollectionClass = "Welririx.MetaData.TableCollection";
		/// <summary>
		/// Numeric access IDs checked with CurrentUser.HasAccess. Create governs the Root menu and
		/// new catalogs, update governs saving an existing catalog, and delete governs the catalog
		/// context menus. Per-catalog rights are checked separately by resource path.
		/// </summary>
		private const int _CreateCatAccId						= 2150;
		private const int _DeleteCatAccId						= 2152;
		private const int _UpdateCatAccId						= 2151;

		/// <summary>
		/// Pending description edits as UpdateInfo values. The list lives in state under
		/// "CatalogApplet._Changes", and SaveRule applies it and then empties it for an existing
		/// catalog.
		/// </summary>
		private ArrayList _Changes;
		/// <summary>
		/// Set by LoadChildrenRule. SaveRule uses it to choose between reloading the selected
		/// node's children and adding a single node for a new catalog.
		/// </summary>
		private bool _NodesLoaded = false;

		/// <summary>
		/// One row found to reference an attachment: the referencing table's dotted name, its
		/// column holding the attachment key, and the other primary key column with that row's
		/// value. GetReferencedTables fills these for the message DeleteFileAttachment shows.
		/// </summary>
		public struct TableInfo
		{
			public string Table;
			public string AttachmentColumn;
			public string PrimaryColumn;
			public string AttachmentKey;
			public string PrimaryKey;
		}

		/// <summary>
		/// A description change for the attachment with the given key, queued in _Changes until
		/// SaveRule writes it.
		/// </summary>
		public struct UpdateInfo
		{
			public int key;
			public string description;
		}

		/// <summary>
		/// Returns the localized caption for the create menu item; the string starts empty and
		/// LoadLocalString fills it by reference.
		/// </summary>
		public static string Create() 
		{
			string strLabel = "";
			ServerApplication.Strings.LoadLocalString(ref strLabel, "CreateAttachments");
			return(strLabel);
		}

		public static string Delete() 
		{
			string strLabel = "";
			ServerApplication.Strings.LoadLocalString(ref strLabel, "DeleteAttachments");
			return(strLabel);
		}

		/// <summary>
		/// Pushes a page URL onto the navigation stack kept in state under PageNav; when no such
		/// stack is in state the call does nothing.
		/// </summary>
		public void AddCurrentPage(string sCurrentPageUrl)
		{
			Stack oPageStack = (Stack)GetStateValue(_PAGENAV);
			if (oPageStack != null)
			{
				oPageStack.Push(sCurrentPageUrl);
			}
		}

		/// <summary>
		/// Drops the current page and returns the one below it, which stays on the stack as the new
		/// current page. With [A, B] (B on top) it pops B and returns A; with one entry or none it
		/// returns an empty string.
		/// </summary>
		public string GetPreviousPage()
		{
			string sPreviousPageUrl = "";
			Stack oPageStack = (Stack)GetStateValue(_PAGENAV);

			if (oPageStack!=null && oPageStack.Count > 0)
			{
				oPageStack.Pop();
				if (oPageStack.Count > 0)
				{
					sPreviousPageUrl = (string)oPageStack.Peek();
				}
			}
			return sPreviousPageUrl;
		}

		/// <summary>
		/// Reads the top of the navigation stack without removing it; returns an empty string when
		/// the stack is absent or empty.
		/// </summary>
		public string GetCurrentPage()
		{
			string sCurrentPage = "";
			Stack oPageStack = (Stack)GetStateValue(_PAGENAV);
			if (oPageStack!=null && oPageStack.Count>0)
			{
				sCurrentPage = (string)oPageStack.Peek();
			}
			return sCurrentPage;
		}

		/// <summary>
		/// Clears the state keys this applet uses, after the base cleanup has run.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			ClearStateValue("CurrentPage");
			ClearStateValue("CatalogApplet._Changes");
			ClearStateValue("AttachmentList");
			ClearStateValue("SelectedProvider");
			ClearStateValue(_AttachmentCatalogCommonCompStateId);
			ClearStateValue(_STATE_CURRENT_NODE_TYPE);
		}

		/// <summary>
		/// Keeps the result of the base defaults and also stores a new AttachmentCatalogAppletBase
		/// under the common key; OnSearch reads it back to run attachment searches.
		/// </summary>
		protected override Result SetDefaultValues()
		{
			Result r = Result.Success;

			r = base.SetDefaultValues();

			Welririx.Core.Attachments.IAttachmentCatalogApplet applet = new Welririx.Core.Attachments.AttachmentCatalogAppletBase();
			if (applet != null)
			{
                this.SaveStateValue(_AttachmentCatalogCommonCompStateId, applet);
			}

			return r;
		}

		/// <summary>
		/// Sets up the view named by the "CurrentPage" state value, which InitView, UpdateInfoPanel
		/// and CreateCatalogRule save alongside each view swap. A missing or unknown value matches
		/// no branch, and only success is returned.
		/// </summary>
		protected override Result InitialLoad()
		{
			Result r = Result.Success;

			// Main page: all action buttons are disabled, and users with the create right get a
			// create entry on the Root node's context menu that calls CreateCatalogRule.
			if ((string)GetStateValue("CurrentPage")=="AttachmentCatalog.aspx")
			{
				ChangeButtonType("Blank");
				if (CurrentUser.HasAccess(_CreateCatAccId))
				{
					MenuCommandCollection ctxMenuCommands = new MenuCommandCollection();
					ctxMenuCommands.Add(new MenuCommand(IDS_CREATE_ATTACHMENT_CATALOG, "CreateCatalogRule"));
					CmdAddTreeContextMenuCommands cmd = new CmdAddTreeContextMenuCommands(IDC_CATALOG_TREE, "Root", true, ctxMenuCommands);
					Page.AddCommand(cmd);
				}
			}
			else if ((string)GetStateValue("CurrentPage") =="CatalogEditInfo.ascx") // edit info screen
			{
				// An empty CatalogID marks a catalog not yet saved, so the create right applies;
				// otherwise the update right decides whether the form can be edited.
				bool hasAccess = false;
				IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
				if (catalog.CatalogID == "")
				{
					hasAccess = CurrentUser.HasAccess(_CreateCatAccId);
				}
				else
				{
					hasAccess = CurrentUser.HasAccess(_UpdateCatAccId);
				}

				DropDownBox ddlbox = (DropDownBox)FindControl("DDProviderType");
				// The provider cannot be re-chosen here: the list offers only the catalog's own
				// provider, and only when it has one.
				if (catalog.Provider.Length > 0)
					ddlbox.Items.Add(new DropDownItem(catalog.Provider, catalog.Provider));

				EditBox uriEditBox = (EditBox)FindControl("EBURIPath");
				EditBox catalogField	= (EditBox)FindControl("EBCatalogID");
				EditBox descriptionField = (EditBox)FindControl("EBDescription");
				CheckBox useAsAttachment = (CheckBox)FindControl("CBUseAsAttachment");

				ddlbox.Enabled = hasAccess;
				catalogField.Enabled = hasAccess;
				descriptionField.Enabled = hasAccess;
				useAsAttachment.Enabled = hasAccess;

				// The URI path is editable only for the file server provider, and it is required
				// exactly when it is editable.
				if (catalog.Provider == "Fileserver Provider")
				{
					uriEditBox.Enabled = hasAccess;
				}
				else
				{
					uriEditBox.Enabled = false;
				}

				uriEditBox.Required = uriEditBox.Enabled;
				
				// The button type follows the same new-versus-existing test, so ChangeButtonType
				// re-checks the create or update right for the save button.
				if (catalog.CatalogID == "")
				{
					ChangeButtonType("Add");
				}
				else
				{
					ChangeButtonType("Save");
				}

				Label infoLabel1 = (Label)FindControl("lblInfo1");
				if (infoLabel1 != null)
				{
					infoLabel1.Text = "Note - New Catalogs must have access rights granted at:";
				}
				Label infoLabel2 = (Label)FindControl("lblInfo2");
				if (infoLabel2 != null)
				{
					infoLabel2.Text = @"Access Control >> (Role Information) >> Permissions >> Resource >> Attachments Catalog";
				}
			}
			else if ((string)GetStateValue("CurrentPage") =="SearchEditAttachments.ascx") // edit attachment screen
			{
				// Search screen: when the grid control is present the search runs at once.
				// Otherwise the grid state from the request, if there is one, is emptied and
				// refreshed before the search fills it again.
				ChangeButtonType("Search");
				Grid gridAttachments = (Grid)FindControl("gAttachments");
					
				if (gridAttachments!=null)
				{
					OnSearch();
				}
				else
				{
					GridState gridState = (GridState)GetControlValue(GetDecoratedName("gAttachments"));
					if (gridState != null)
					{
						gridState.ClearData();
						gridState.Refresh(true);
						OnSearch();
					}
				}
			}
			else if ((string)GetStateValue("CurrentPage")=="AttachmentBlank.ascx") // blank screen
			{
				// Blank screen: text is set only for attachment nodes. A catalog without a
				// provider, or a file server catalog with a key of 1 or less, gets no text. A file
				// server catalog with a larger key means the view right was missing. Any other
				// provider gets the note that its attachments cannot be browsed here.
				string nodeType = (string)GetStateValue(_STATE_CURRENT_NODE_TYPE);

				ChangeButtonType("Blank");
				Label noAccessLabel = (Label)FindControl("labelNoAccess");
				if (noAccessLabel != null)
				{
					if (nodeType == "ROOT")
					{
						noAccessLabel.Text = "";
					}
					else if (nodeType == "CATALOG")
					{
						noAccessLabel.Text = "";
					}
					else if (nodeType == "ATTACHMENT")
					{
						IAttachment oAttachment = (IAttachment)CompList.GetByID(_Attachment);
						if (oAttachment != null)
						{
							if (oAttachment.Catalog.Provider == "")
							{
								noAccessLabel.Text = "";
							}
							else if (oAttachment.Catalog.Provider == "Fileserver Provider")
							{
								if (oAttachment.Catalog.AttachmentsCatalogKey > 1)
								{
									noAccessLabel.Text = "User has insufficient access to view this catalog's attachments.  If this catalog has just been created, grant appropriate permissions from System/Access Control menu.";
								}
								else
								{
									noAccessLabel.Text = "";
								}
							}
							else
							{
								noAccessLabel.Text = "Attachments in EDMS-based catalogs are not available for browsing in the Attachments Catalog. Use the 'ADD' button in an attachment control and select 'New Attachment' to add new files to EDMS.";
							}
						}
					}
				}
			}

			return r;
		}

		/// <summary>
		/// Registers the three shared components under the keys the rules look them up by, opens
		/// the main page, and seeds state with an empty change list, the main page name and the
		/// ROOT node type.
		/// </summary>
		public override Result InitView()
		{
			Result r = Result.Success;

			IAttachmentsCatalog catalogComp 	= (IAttachmentsCatalog)NewComponent("Welririx.Core.Attachments.AttachmentsCatalog");
			CompList.Add(catalogComp, "AttachmentsCatalog");

			IAttachment attachmentComp		= (IAttachment)NewComponent("Welririx.Core.Attachments.Attachment");
			CompList.Add(attachmentComp, _Attachment);

			IAttachmentCollection gridAttachmentsComp = NewComponent<IAttachmentCollection>();
			CompList.Add(GridAttachmentsCompKey, gridAttachmentsComp);

			r = SetViewPage(PagePath + @"/AttachmentCatalog.aspx");
			_Changes = new ArrayList();
			SaveStateValue("CatalogApplet._Changes", _Changes);
			SaveStateValue("CurrentPage", "AttachmentCatalog.aspx");
			SaveStateValue(_STATE_CURRENT_NODE_TYPE, "ROOT");

			return r;
		}

		/// <summary>
		/// Checks one foreign key link for rows that refer to the attachment. The collection class
		/// name is built from the referencing table's metadata as
		/// Owner.FamilyName.CommonIDCollection, and rows are loaded where the linked column equals
		/// the key. Any exception is caught, and the last result is returned.
		/// </summary>
		private Result	IsAttachmentFound(IColumnConstraintLink link, ArrayList oTableInfoList, int AttachmentKey)
		{
			Result r = Result.Success;
			try
			{
				string colctnClassName = link.Column.Table.ProductFamily.Owner;
				colctnClassName = colctnClassName + "." + link.Column.Table.ProductFamily.Name;
				colctnClassName = colctnClassName + "." + link.Column.Table.CommonID + "Collection";

				string prodFamily = link.Column.Table.ProductFamily.Name;
				string sColumnString = link.Column.Table.CommonID + "." + link.Column.CommonID;

				IComponentCollection colctn = (IComponentCollection)NewComponent(colctnClassName);
				if (colctn != null)
				{
					colctn.SetProperty(link.Column.CommonID, AttachmentKey);
					DBOperativeCollection ops = new DBOperativeCollection();
					ops.Add(new IDOperativeByCommonID(prodFamily, sColumnString, ComparisonOperator.Equal, AttachmentKey));
					r = colctn.Load(ops);
					if (r.IsSuccess && !r.IsNoDataFound)
					{
						IColumnCollection referencedColumns = (IColumnCollection)NewComponent("Welririx.MetaData.ColumnCollection");
						if (referencedColumns != null)
						{
							r = referencedColumns.LoadPrimaryKeyColumns((int)link.Column.Table.PrimaryKey);
							// Only two-column primary keys are handled: one column is the
							// attachment link and the other identifies the owning row. Each row
							// whose value in that other column is a component adds one TableInfo,
							// and other key shapes add nothing.
							if (r.IsSuccess && !r.IsNoDataFound && referencedColumns.Count == 2)
							{
								foreach (IColumn oColumn in referencedColumns)
								{
									if (oColumn.CommonID != link.Column.CommonID)
									{
										foreach (IComponent oComponent in colctn)
										{
											object oItemBeingLookedAt = oComponent.GetProperty(oColumn.CommonID);
											if (oItemBeingLookedAt != null)
											{
												if (oItemBeingLookedAt is IComponent)
												{
													TableInfo tInfo = new TableInfo();
													tInfo.Table = link.Column.Table.ProductFamily.Owner + ".";
													tInfo.Table = tInfo.Table + link.Column.Table.ProductFamily.Name + ".";
													tInfo.Table = tInfo.Table + link.Column.Table.CommonID;
													tInfo.AttachmentColumn = link.Column.CommonID;
													tInfo.AttachmentKey = AttachmentKey.ToString();
													tInfo.PrimaryColumn = oColumn.CommonID;
													tInfo.PrimaryKey = ((IComponent)oItemBeingLookedAt).PrimaryKey.ToString();
													oTableInfoList.Add(tInfo);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				string sMessage = ex.Message;
			}
			
			return r;
		}

		/// <summary>
		/// Finds rows that still refer to the attachment. The metadata table ATTCHMT of family
		/// CORE.ATTACHMENTS is loaded to get its key, then each link pointing at it is tried in
		/// turn until the first link that yields any TableInfo; later links are not checked. The
		/// result of each step is combined with +=.
		/// </summary>
		private Result	GetReferencedTables(out ArrayList oTableInfoList, int AttachmentKey)
		{
			Result r = Result.Success;

			oTableInfoList = new ArrayList();
			if (oTableInfoList != null)
			{
				IColumnConstraintLinkCollection oLinkCollection = (IColumnConstraintLinkCollection)Welririx.Core.ServerApplication.NewComponent(ColumnConstraintLinkCollectionClass, null, CurrentUser);
				ITable oTable = (ITable)NewComponent("Welririx.MetaData.Table", CurrentUser);
				oTable.Name = "ATTCHMT";
				oTable.ProductFamily.Name	= "CORE.ATTACHMENTS";
				r = oTable.LoadByName();
				// The MaxCollectionRecords must 
				// be set to a big enough number to truly find relationships between
				oLinkCollection.MaxCollectionRecords = ReferencingLinksMaxSize;
				r += oLinkCollection.LoadReferencingLinks(oTable.Key);

				foreach (IColumnConstraintLink link in oLinkCollection)
				{
					r += IsAttachmentFound(link, oTableInfoList, AttachmentKey);
					if (oTableInfoList.Count > 0)
					{
						break;
					}
				}
			}
			return r;
		}

		/// <summary>
		/// Queues enable and disable commands for the page buttons. Blank disables save, search and
		/// select, and Search enables search and disables save. Any other type (Add or Save)
		/// disables search and enables save only with the create right for Add or the update right
		/// otherwise.
		/// </summary>
		private void ChangeButtonType(string Type)
		{
			Result r = Result.Success;

			if (Type=="Blank")
			{
				Page.AddCommand(new CmdSetInternalButtonDisabled("btnSave", true));
				Page.AddCommand(new CmdSetInternalButtonDisabled("btnSearch", true));
				Page.AddCommand(new CmdSetInternalButtonDisabled("btnSelect", true));
			}
			else if (Type=="Search")
			{
				Page.AddCommand(new CmdSetInternalButtonDisabled("btnSave", true));
				Page.AddCommand(new CmdSetInternalButtonDisabled("btnSearch", false));
			}
			else
			{
				Page.AddCommand(new CmdSetInternalButtonDisabled("btnSearch", true));
				bool hasAccess = false;
				if (Type == "Add")
				{
					hasAccess = CurrentUser.HasAccess(_CreateCatAccId);
				}
				else
				{
					hasAccess = CurrentUser.HasAccess(_UpdateCatAccId);
				}

				if (!hasAccess)
				{
					Page.AddCommand(new CmdSetInternalButtonDisabled("btnSave", true));
				}
				else
				{
					Page.AddCommand(new CmdSetInternalButtonDisabled("btnSave", false));
				}
			}
		}

		private void DisableSaveButton(bool Enable)
		{
			Page.AddCommand(new CmdSetInternalButtonDisabled("btnSearch", Enable));
		}

		/// <summary>
		/// Finds the first HtmlForm among the page's top-level controls, searches it depth first
		/// for a navigation bar, and removes the first Select button found. The loop breaks right
		/// after the removal, so the enumeration does not continue over a changed collection.
		/// </summary>
		private void RemoveSelectButton()
		{
			// Get the processed form that is currently being rendered
			System.Web.UI.Page page = VContext.Page;

			if (page != null && page.Controls.Count > 0)
			{
				System.Web.UI.HtmlControls.HtmlForm form = null;
				foreach (object src in page.Controls)
				{
					form = src as System.Web.UI.HtmlControls.HtmlForm;
					if (form != null)
						break;
				}
				
				if (form != null) 
				{		
					NavigationBar nav = findNavBar(form);

					if (nav != null) 
					{
						foreach (Button oButton in nav.Items)
						{
							if (oButton.PredefinedType == Button.PredefinedButtons.Select)
							{
								nav.Items.Remove(oButton);
								break;
							}
						}						
					}		
				}
			}
		}

		/// <summary>
		/// Depth-first, pre-order search that starts with the control itself and returns the first
		/// NavigationBar found, or null when the subtree has none.
		/// </summary>
		private NavigationBar findNavBar(System.Web.UI.Control cont)
		{
			// Check if the control contains a menu
			if (cont is NavigationBar)
				return cont as NavigationBar;
			else if (cont.HasControls())
			{
				// If the control has child controls, search through each of them
				for (int cnt = 0; cnt < cont.Controls.Count; cnt++)
				{
					NavigationBar ctrl = findNavBar(cont.Controls[cnt]);
					if (ctrl != null)
						return ctrl;
				}
			}	
			// No menu was found, return null
			return null;
		}

		/// <summary>
		/// Rebuilds the children of one tree node: the node is reset before any child is added.
		/// Exceptions are shown in an error box.
		/// </summary>
		private void LoadChildNodes(string sNodeId)
		{
			Result r = Result.NoDataFound;

			try
			{
				Page.AddCommand(new CmdResetNode(IDC_CATALOG_TREE, sNodeId));

				string uniqueNodeId;
				string nodeText;

				// Root, meaning any ID starting with "Root", gets one child per catalog, with ID
				// CatalogID_Key_CAT and the CatalogID as its text; catalog "Docs" with key 7 gives
				// "Docs_7_CAT". The delete entry needs both the numeric delete right and the
				// catalog's Delete Attachment resource right.
				if (sNodeId.IndexOf("Root") == 0) // root node request for children, load all attachmentcatalogs
				{
					IAttachmentsCatalogCollection catalogCollection = (IAttachmentsCatalogCollection)NewComponent("Welririx.Core.Attachments.AttachmentsCatalogCollection");
					AttachmentsCatalogCollection oCatalogCollection = new AttachmentsCatalogCollection();
					if (catalogCollection != null)
					{
						catalogCollection.Load();
						foreach (IAttachmentsCatalog oCatalog in catalogCollection)
						{
							uniqueNodeId = oCatalog.CatalogID + "_" + oCatalog.AttachmentsCatalogKey.ToString() + "_CAT";
							nodeText	 = oCatalog.CatalogID;
							TreeNodeWeb catalogNode = new TreeNodeWeb(uniqueNodeId, nodeText);
							catalogNode.IconUrl = "page";
							catalogNode.IsSortedByText = true;

							r += Page.AddCommand(new CmdAddTreeNode(IDC_CATALOG_TREE, sNodeId, catalogNode));
							if (CurrentUser.HasAccess(_DeleteCatAccId) &&
								CurrentUser.HaveAccRight("Resource/Attachments Catalog/" + oCatalog.CatalogID + "/Delete Attachment", "Resource/Attachments Catalog/" + oCatalog.CatalogID + "/Delete Attachment"))
							{
								MenuCommandCollection ctxMenuCommands = new MenuCommandCollection();
								ctxMenuCommands.Add(new MenuCommand(IDS_DELETE_ATTACHMENT_CATALOG, "DeleteCatalogRule"));
								CmdAddTreeContextMenuCommands cmd = new CmdAddTreeContextMenuCommands(IDC_CATALOG_TREE, uniqueNodeId, true, ctxMenuCommands);
								r += Page.AddCommand(cmd);
							}
						}
					}
				}
				else if (sNodeId.LastIndexOf("_CAT") != 0)
				{
					int nIndex = sNodeId.LastIndexOf("_CAT");
					if (nIndex == sNodeId.Length - 4)
					{
						int nTemp = sNodeId.Substring(0, nIndex).LastIndexOf("_") + 1;
						string sKey = sNodeId.Substring(nTemp, nIndex-nTemp);
						uniqueNodeId = sKey + @"_ATTCHMT";
						int catalogKey = int.Parse(sKey);
						int recordCount = 0;
						// Counts the catalog's attachments, leaving out rows whose description is
						// 'Linked Catalog'; the key was parsed to an int before it goes into the
						// SQL text.
						string sql = "SELECT COUNT(*) FROM Core_Attachments.ATTCHMT where ATTCHMTCATKEY = " + catalogKey.ToString();
						sql		  += " AND ATTCHMTDESC != 'Linked Catalog'";
						DataSet ds = null;		
						r = DataServices.ExecSQL(CurrentUser.UsersDefaultProvider, sql, null, ref ds);	
						if (r.IsSuccess)
						{	
							// The catalog is loaded to learn its CatalogID, which names the
							// resource paths checked for the delete entry.
							IAttachmentsCatalog catalog = (IAttachmentsCatalog)NewComponent("Welririx.Core.Attachments.AttachmentsCatalog");
							if (catalog != null)
							{
								catalog.AttachmentsCatalogKey = catalogKey;
								r += catalog.LoadByKey();
							}

							if (r.IsSuccess)
							{
								// The single child node reads "Attachments ( 5 )" for a count of
								// 5, or "No Attachments" for 0. Its ID is the catalog key plus
								// _ATTCHMT, for example "3_ATTCHMT", and it is marked as having no
								// children of its own.
								recordCount = int.Parse(ds.Tables[0].Rows[0][0].ToString());
								
								if (recordCount > 0)
								{
									nodeText = "Attachments ( " + recordCount.ToString() + " )";
								}
								else
								{
									nodeText = "No Attachments";
								}

								TreeNodeWeb attachmentNode = new TreeNodeWeb(uniqueNodeId, nodeText);
								attachmentNode.IconUrl = "none";

								r += Page.AddCommand(new CmdAddTreeNode(IDC_CATALOG_TREE, sNodeId, attachmentNode));
								r += Page.AddCommand(new CmdNoMoreTreeNodes(IDC_CATALOG_TREE, uniqueNodeId));
								if (CurrentUser.HasAccess(_DeleteCatAccId) &&
								CurrentUser.HaveAccRight("Resource/Attachments Catalog/" + catalog.CatalogID + "/Delete Attachment", "Resource/Attachments Catalog/" + catalog.CatalogID + "/Delete Attachment"))
							{
								MenuCommandCollection ctxMenuCommands = new MenuCommandCollection();
								ctxMenuCommands.Add(new MenuCommand(IDS_DELETE_ATTACHMENT_CATALOG, "DeleteCatalogRule"));
								CmdAddTreeContextMenuCommands cmd = new CmdAddTreeContextMenuCommands(IDC_CATALOG_TREE, uniqueNodeId, true, ctxMenuCommands);
								r += Page.AddCommand(cmd);
							}
						}
						}
					}
				}
			}
			catch (Exception e)
			{
				OpenErrorBox(e);
			}			
		}

		/// <summary>
		/// Handles a tree click. It records the node type and current page, loads the matching
		/// catalog, and swaps the container to the blank, catalog edit or attachment search view.
		/// Whatever catalog the local variable holds at the end gets the view's instance ID in
		/// ExtraInfo.
		/// </summary>
		private void UpdateInfoPanel(string sNodeId)
		{
			Result r = Result.NoDataFound;

			try
			{
				IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
				// Only the exact ID "Root" lands here: the shared catalog is cleared and the blank
				// view shown.
				if (sNodeId == "Root")
				{
					SaveStateValue(_STATE_CURRENT_NODE_TYPE, "ROOT");

					r += Page.AddCommand(new CmdSetActionButtonAttribute("btnSave", true, "enabled", "false"));
					r = catalog.Clear();
					SaveStateValue("CurrentPage", "AttachmentBlank.ascx");
					r = SwapView("UserControlContainer1", PagePath + "/AttachmentBlank.ascx");
				}
				else
				{
					// node is a catalog or attachment
					// nodes are in the format:  catalog example = 'Linked Catalog_3_CAT'   attachment example: '256_ATTCHMT'
					if (sNodeId.LastIndexOf("_CAT") > 0) // is catalog
					{
						SaveStateValue(_STATE_CURRENT_NODE_TYPE, "CATALOG");

						// Key parsing matches LoadChildNodes; an ID in which _CAT is not the
						// suffix changes no view.
						int nIndex = sNodeId.LastIndexOf("_CAT");
						if (nIndex == sNodeId.Length - 4)
						{
							
							int nTemp = sNodeId.Substring(0, nIndex).LastIndexOf("_") + 1;
							string sKey = sNodeId.Substring(nTemp, nIndex-nTemp);
							int nKey = int.Parse(sKey);
							catalog.AttachmentsCatalogKey	= nKey;
							r = catalog.LoadByKey();
							SaveStateValue("CurrentPage", "CatalogEditInfo.ascx");
							r = SwapView("UserControlContainer1", PagePath + @"/CatalogEditInfo.ascx");
						}
					}
					else // is attachment
					{
						SaveStateValue(_STATE_CURRENT_NODE_TYPE, "ATTACHMENT");

						// Attachments nodes carry the catalog key before _ATTCHMT. "256_ATTCHMT"
						// has length 11 and its suffix starts at 3 = 11 - 8, so the key is "256".
						// That key loads the attachment component's catalog, not an attachment.
						int nIndex = sNodeId.LastIndexOf("_ATTCHMT");
						if (nIndex == sNodeId.Length - 8)
						{
							string sKey			= sNodeId.Substring(0, (sNodeId.Length - 8));
							int nKey			= int.Parse(sKey);
							IAttachment attachment 		= (IAttachment)CompList.GetByID(_Attachment);
							if (attachment != null)
							{
								attachment.Clear();
								attachment.Catalog.AttachmentsCatalogKey = nKey;
								r = attachment.Catalog.LoadByKey();
								if (r.IsSuccess)
								{
									if (attachment.Catalog != null)
									{
										catalog = attachment.Catalog;
									}

									// The search view opens only with the catalog's View
									// Attachment right and a file server provider. Otherwise the
									// blank view shows its message based on the ATTACHMENT node
									// type saved above.
									bool bReadAccessGranted = CurrentUser.HaveAccRight("Resource/Attachments Catalog/" + attachment.Catalog.CatalogID + "/View Attachment", "Resource/Attachments Catalog/" + attachment.Catalog.CatalogID + "/View Attachment");
									if (catalog != null && catalog.Provider != @"Fileserver Provider")
									{
										bReadAccessGranted = false;
									}

									if (bReadAccessGranted)
									{
										this.SaveStateValue("SelectedProvider", attachment.Catalog.Provider);
										SaveStateValue("CurrentPage", "SearchEditAttachments.ascx");
										r = SwapView("UserControlContainer1", PagePath + @"/SearchEditAttachments.ascx");
									}
									else
									{
										SaveStateValue("CurrentPage", "AttachmentBlank.ascx");
										r = SwapView("UserControlContainer1", PagePath + "/AttachmentBlank.ascx");
									}
								}
							}
						}
					}
				}
                // After an attachments node whose catalog loaded, this is the attachment's catalog
                // rather than the shared AttachmentsCatalog component.
                catalog.ExtraInfo = this.VContext.InstanceId;
			}
			catch (Exception e)
			{
				OpenErrorBox(e);
			}
		}

		/// <summary>
		/// True when the text from the last underscore onward contains "tng" after its first
		/// character. "photo_jpgtng" gives "_jpgtng" with "tng" at 4, so it is true; an empty name
		/// or a name without an underscore gives false.
		/// </summary>
		private bool IsGraphic(string ThumbFile)
		{			
			// graphics are in the format of xxxx_eeeTNT where TXT are specific extensions used for all graphics
			bool isGraphic = false;
			if (ThumbFile.Length.Equals(0))
			{
				return false;
			}
			if(ThumbFile.LastIndexOf("_") != -1)
			{
				string last = ThumbFile.Substring(ThumbFile.LastIndexOf("_"));
				if (last.LastIndexOf("tng") >0)
				{
					isGraphic = true;
				}
			}
			return isGraphic;
		}

		/// <summary>
		/// Callback run when the attachment child applet closes; its values are ignored and the
		/// grid is searched again.
		/// </summary>
		public Result	CloseAttachment(params object[] vals)
		{
			return OnSearch();
		}

		/// <summary>
		/// Both branches hide the use-as-attachment check box. The URI path box is enabled and
		/// required only for the file server provider, the same rule InitialLoad applies on the
		/// edit screen.
		/// </summary>
		private Result UpdateScreenBasedOnProvider(bool fileServerProvider)
		{
			Result r = Result.Success;
			string sControlDecoratedName = GetDecoratedName("EBURIPath");
			if (fileServerProvider)
			{
				r += Page.AddCommand(new Welririx.UI.Web.Controls.CmdSetControlAttribute("CBUseAsAttachment", "visible", "false"));

				if (sControlDecoratedName != null)
				{
					r += Page.AddCommand(new CmdSetControlAttribute(sControlDecoratedName, "enabled", "true"));
					r += Page.AddCommand(new CmdSetControlAttribute(sControlDecoratedName, "Required", "true"));
				}
			}
			else
			{

				r += Page.AddCommand(new Welririx.UI.Web.Controls.CmdSetControlAttribute("CBUseAsAttachment", "visible", "false"));
				if (sControlDecoratedName != null)
				{
					r += Page.AddCommand(new CmdSetControlAttribute(sControlDecoratedName, "enabled", "false"));
					r += Page.AddCommand(new CmdSetControlAttribute(sControlDecoratedName, "Required", "false"));
				}
			}

			return r;
		}

		/// <summary>
		/// Dropdown change handler. A null value leaves the screen unchanged, and any value other
		/// than "Fileserver Provider" disables the URI path.
		/// </summary>
		public Result	OnProviderSelected()
		{
			Welririx.Core.Result r = Welririx.Core.Result.Success;

			string provider = (string)this.GetControlValueContaining("DDProviderType");
	
			string sControlDecoratedName = GetDecoratedName("EBURIPath");
			if (provider!=null)
			{
				r += UpdateScreenBasedOnProvider((provider == "Fileserver Provider"));
			}
			return r;
		}

		/// <summary>
		/// Stores a non-empty catalog provider in state for the child applet, then opens the
		/// attachment applet with the attachment component's catalog key, which UpdateInfoPanel
		/// loaded when an attachments node was clicked. CloseAttachment refreshes the grid
		/// afterwards.
		/// </summary>
		public Result	OnAddAttachment()
		{
			Result r = Result.Success;

			IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
			if (catalog.Provider != "")
			{
				this.SaveStateValue("SelectedProvider", catalog.Provider);
			}
			IAttachment attachment			= (IAttachment)CompList.GetByID(_Attachment);
			if (attachment != null)
			{
				r = CallChildApplet("Welririx.Core.Attachments.AttachmentApplet", new EventDelegate(CloseAttachment), new object[]{attachment.Catalog.AttachmentsCatalogKey});
			}
			
			return r;
		}

		/// <summary>
		/// Child applet callback: the grid is searched again only when the child returned at least
		/// one value.
		/// </summary>
		public Result AttachmentGridRefresh(params object[] vals)
		{
			Result r = Result.Success;

			if (vals.Length > 0)
			{
				OnSearch();
			}

			return r;
		}

		/// <summary>
		/// The key must be a boxed int. Keys of 1 or less are ignored, and larger ones open the
		/// description editor with AttachmentGridRefresh as its callback.
		/// </summary>
		public Result OnChangeDescription(object key)
		{
			Result r = Result.Success;

			if ((int)key > 1)
			{
				r = CallChildApplet("Welririx.Core.Attachments.EditAttachmentApplet", new EventDelegate(this.AttachmentGridRefresh), new object[]{key});
			}

			return r;
		}
		/// <summary>
		/// Opens the grid's selected attachment. Its AttachmentID decides between the image viewer
		/// (ShowAttachment.aspx) and the download frame (DownloadAttachment.aspx); key 42 gives
		/// ...AttachmentKey=42 after the application path. The description is JavaScript-encoded so
		/// quotes in it cannot end the script's string literal.
		/// </summary>
		public Result	OnClickIcon()
		{
			Result r = Result.Success;

			GridState gs = GetControlValueContaining("gAttachments") as GridState;

			int key = Converter.CastToInt(gs.SelectedKey);
			IAttachment attachment = (IAttachment)NewComponent("Welririx.Core.Attachments.Attachment");
			attachment.AttachmentKey = key;
			attachment.LoadByKey();

			bool bIsGraphic = ImageUtility.IsKnownGraphicType(attachment.AttachmentID);

			string sScript = "";

			if (bIsGraphic)
			{
				string thumbURL = Welririx.Core.Web.HttpUtility.PrependApplicationPathToUrl(string.Format("/Core/Attachments/ShowAttachment.aspx?AttachmentKey={0}", attachment.AttachmentKey));

				sScript = "GetView().OpenAttachmentWindowGraphic('" + thumbURL + "', '" + HttpUtility.JavaScriptStringEncode("", false) + "', '" + HttpUtility.JavaScriptStringEncode(attachment.Description, false) +"');";
			}
			else
			{
				string tempLink = Welririx.Core.Web.HttpUtility.PrependApplicationPathToUrl(string.Format("/Core/Attachments/DownloadAttachment.aspx?AttachmentKey={0}", attachment.AttachmentKey));

				sScript = "RedirectToDownloadFrame('" + tempLink + "', '" + HttpUtility.JavaScriptStringEncode("", false) + "', '" + HttpUtility.JavaScriptStringEncode(attachment.Description, false) + "');";
			}

			Page.AddCommand(new CmdRenderScript(sScript));

			return r;
		}

		/// <summary>
		/// Search popup callback. For each selected row, the first cell bound to
		/// AttachmentsCatalog.CatalogID loads the shared catalog by that ID. The break leaves only
		/// the cell loop, so with several rows the last one loaded wins.
		/// </summary>
		public Result	CatalogPopupClosed(params object[] val)
		{
			Result r = Result.Success;
			if (val != null && val.Length > 0 && val[0] is Welririx.UI.Web.Controls.GridState)
			{
				GridState gstate = val[0] as Welririx.UI.Web.Controls.GridState;
				if (gstate != null && gstate.SelectedRows.Count > 0)
				{
					foreach (GridState.GridRow grow in gstate.SelectedRows)
					{						
						foreach (GridState.GridCell gcell in grow.Cells)
						{
							if (gcell.Column.ID != null)
							{
								if (gcell.Column.Bind.CompareTo("AttachmentsCatalog.CatalogID") == 0) // catalog
								{								
									IAttachmentsCatalog catalog				= (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
									catalog.CatalogID						= gcell.Value.ToString();
									catalog.LoadByID();

									break;
								}
							}
						}
					}
				}
			}
			return r;
		}

		/// <summary>
		/// Tree click handler; does nothing when the tree has no selection state.
		/// </summary>
		public void OnClickNodeRule()
		{
			try
			{
				TreeSelectionState tss = GetControlValue(IDC_CATALOG_TREE) as TreeSelectionState;
		
				if(tss != null)
					UpdateInfoPanel(tss.ActionNodeId);
			}
			catch (Exception e)
			{
				OpenErrorBox(e);
			}
		}

		public Result	OnLoad(System.Web.UI.HtmlTextWriter output)
		{
			Result r = Result.Success;
		
			IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
			return r;
		}

		/// <summary>
		/// Saves the edit form once ValidatePageControls passes, including its duplicate CatalogID
		/// check. For an existing catalog (key above 1) queued description changes are applied
		/// first, then the catalog itself is updated; a new catalog is added and shown in the tree.
		/// On success CmdSetPageState(true) is sent.
		/// </summary>
		public Result	SaveRule()
		{
			Result r = Result.Success;
            if (ValidatePageControls())
            {
                IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
                if (catalog.AttachmentsCatalogKey > 1)
                {
                    // account for descriptions && only have to update once for attachment catalog info
                    _Changes = (ArrayList)GetStateValue("CatalogApplet._Changes");
                    IAttachment attachment;
                    // Each change loads its attachment, sets the description and updates it in its
                    // own transaction. A failed update is rolled back and the loop moves on, while
                    // an exception ends the save at once and leaves the list in state.
                    foreach (UpdateInfo info in _Changes)
                    {
                        attachment = (IAttachment)NewComponent("Welririx.Core.Attachments.Attachment");
                        attachment.AttachmentKey = info.key;
                        attachment.LoadByKey();
                        attachment.Description = info.description;
                        try
                        {
                            attachment.BeginTransaction();
                            r = attachment.Update();
                            if (r.IsSuccess)
                            {
                                attachment.CommitTransaction();
                            }
                            else
                            {
                                attachment.RollBackTransaction();
                            }
                        }
                        catch (Exception e)
                        {
                            OpenErrorBox(e);
                            return r;
                        }
                    }
                    // The list is emptied and saved back so the same changes are not applied
                    // twice.
                    _Changes.Clear();
                    SaveStateValue("CatalogApplet._Changes", _Changes);
                }
                // cleanup the uripath if it's a fileserver provider
                // 1.  remove preceding '/' or '\' for consistency with fileserver
				// 2.  always update thumbnailpath equal to uri path
                if (catalog.CatalogID.Length > 0)
                {
                    // Strips one leading slash or backslash, so "/docs/files" becomes
                    // "docs/files", and copies the result into ThumbnailPath.
                    if (catalog.URIPath.Length > 0)
                    {
                        if (catalog.URIPath[0] == '\\' || catalog.URIPath[0] == '/') 
                        {
                            catalog.URIPath = catalog.URIPath.Substring(1);
                        }
                        catalog.ThumbnailPath = catalog.URIPath;
                    }
					try
					{
						if (catalog.AttachmentsCatalogKey > 1)
						{
							r = catalog.UpdateCatalog(catalog, null, null);
						}
						else
						{
							r = catalog.AddCatalog(catalog, null, null);
							// If LoadChildrenRule has not run on this object, the selected node's
							// children are reloaded; otherwise only a node for the new catalog is
							// added, and only on success.
							if (!_NodesLoaded)
								LoadChildrenRule();
							else if (r.IsSuccess)
								r = AddNewNode(catalog.CatalogID, catalog.AttachmentsCatalogKey);
						}

						if (!r.IsSuccess)
						{
							DisableSaveButton(true);
						}	
					}
					catch (Exception e)
					{
						OpenErrorBox(e);
						return r;
					}
                }
            }
			if (r.IsSuccess)
			{
				r += Page.AddCommand(new CmdSetPageState(true));
			}
			return r;
		}

		/// <summary>
		/// Opens the generic search window; the chosen catalog arrives through CatalogPopupClosed.
		/// </summary>
		public Result	CatalogPopupRule()
		{
			Result r = Result.Success;
			OpenGenericSearchWindow(new EventDelegate(this.CatalogPopupClosed), true, true);
			return r;
		}
		
		public Result DeleteCatalogRule()
		{
			Result r = Result.Success;

			try
			{
				TreeSelectionState tss = (TreeSelectionState)GetControlValue(IDC_CATALOG_TREE);
				IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
				catalog.ProcessCollectionsRecursively = true;
				// The catalog key is the part of the node ID before its "_CAT" or "_ATTCHMT" suffix,
				// after any "<CatalogID>_": "Linked Catalog_3_CAT" and "3_ATTCHMT" both give 3.
				string sKey = tss.ActionNodeId.Substring(0, tss.ActionNodeId.LastIndexOf('_'));
				catalog.AttachmentsCatalogKey = int.Parse(sKey.Substring(sKey.LastIndexOf('_') + 1));
                r = catalog.LoadByKey();
				// A failed delete is reported with the "LinkedAttachmentCatalog" message for the
				// CatalogID.
				r = catalog.DeleteCatalog(catalog);
				if (r.IsSuccess)
				{
					// The catalog's node goes with its attachments node, whichever of the two was used.
					string sCatalogNodeId = catalog.CatalogID + "_" + catalog.AttachmentsCatalogKey.ToString() + "_CAT";
					// On success the shared catalog is replaced with a fresh component, so later
					// rules no longer see the deleted catalog.
					CompList.Remove(catalog, "AttachmentsCatalog");
					catalog = (IAttachmentsCatalog)NewComponent("Welririx.Core.Attachments.AttachmentsCatalog");
					CompList.Add(catalog, "AttachmentsCatalog");
					r = SwapView("UserControlContainer1", PagePath + @"/CatalogEditInfo.ascx");
					Page.AddCommand(new CmdTreeDeleteNode(IDC_CATALOG_TREE, sCatalogNodeId));
				}
				else
				{
					string message = "";
					ServerApplication.Strings.LoadLocalString(ref message, null, "LinkedAttachmentCatalog", catalog.CatalogID);
					r = OpenMessageBox(message);
				}
			}
			catch (Exception e)
			{
				OpenErrorBox(e);
			}
			return r;
		}

		/// <summary>
		/// Starts a new catalog: the shared catalog is replaced with an empty one, whose empty
		/// CatalogID InitialLoad treats as new, and the edit view is shown with editable fields.
		/// The provider list holds "Fileserver Provider" first, then each configured document
		/// provider of type EDMS. The list is never empty here, so the first entry is selected and
		/// the screen is set for the file server provider.
		/// </summary>
		public Result	CreateCatalogRule()
		{
			Result r = Result.Success;
			IAttachmentsCatalog catalog = (IAttachmentsCatalog)CompList.GetByID("AttachmentsCatalog");
			CompList.Remove(catalog, "AttachmentsCatalog");
			catalog = (IAttachmentsCatalog)NewComponent("Welririx.Core.Attachments.AttachmentsCatalog");
			CompList.Add(catalog, "AttachmentsCatalog");
			SaveStateValue("CurrentPage", "CatalogEditInfo.ascx");
			r = SwapView("UserControlContainer1", PagePath + @"/CatalogEditInfo.ascx");

			DropDownBox ddlbox = (DropDownBox)FindControl("DDProviderType");
			ddlbox.Visible = true;
			ddlbox.Enabled = true;
			EditBox uriEditBox = (EditBox)FindControl("EBURIPath");
			uriEditBox.Enabled = true;
			EditBox catalogField	= (EditBox)FindControl("EBCatalogID");
			catalogField.Enabled = true;

			ddlbox.Items.Add(new DropDownItem("Fileserver Provider", "Fileserver Provider"));
			DocumentProvidersConfig configClone = Welririx.Core.ServerApplication.DocumentProviders.CreateWritableClone();
			foreach (Welririx.Core.ConfigurationNew.Derived.DocumentProviders.DocumentProviderElement element in configClone.Config.List.DocumentProviders)
			{
				if (element.Type == "EDMS")
				{
					ddlbox.Items.Add(new DropDownItem(element.Name, element.Name));
				}
			}
			if (ddlbox.Items.Count > 0)
			{
				ddlbox.SelectedIndex = 0;
				r += UpdateScreenBasedOnProvider(true);
			}
			return r;
		}
		/// <summary>
		/// Deletes the file from the folder that "/" + catpath + "/" maps to; catpath "docs" and
		/// file "a.pdf" give the mapped /docs/ path plus "a.pdf". Returns the exception message on
		/// failure and an empty string otherwise.
		/// </summary>
		public string FileDelete(string file, string catpath)
		{
			string msg = "";
			try
			{
				string temp = Page.MapPath("/" + catpath + "/");
				temp += file;
				File.Delete(temp);
			}
			catch(Exception e)
			{
				msg = e.Message;
			}
			return msg;
		}

		/// <summary>
		/// Builds a URI relative to "/" from the catalog's URIPath when bGetThumbnail is true and
		/// from ThumbnailPath otherwise. SaveRule copies URIPath into ThumbnailPath, so both agree
		/// for catalogs it saved with a path.
		/// </summary>
		private string BuildURLFileName(IAttachment oAttachment, bool bGetThumbnail)
		{
			string pureURL = null;
			
			if (bGetThumbnail)
			{
				pureURL = Page.CreateRelativeUri("/", oAttachment.Catalog.URIPath);
			}
			else
			{
				pureURL = Page.CreateRelativeUri("/", oAttachment.Catalog.ThumbnailPath);
			}
			return pureURL;
		}

		/// <summary>
		/// Deletes the attachment the grid marked for deletion, using only the first deleted key;
		/// with no deleted key nothing happens and success is returned. After a successful delete
		/// the catalog node is reloaded so its count updates. If the delete fails because other
		/// rows still refer to the attachment, those rows are listed in a message box.
		/// </summary>
		public Result DeleteFileAttachment()
		{
			Result r = Result.Success;
			string catalogParam = "";
			string attachmentId = "";
			string thumbNail = "";
			string orgNodeId ="";
			int attKey = 1;
			IAttachment attachment = null;
			GridState gState =(GridState)GetControlValue(GetDecoratedName("gAttachments"));
			if(gState != null && gState.DeletedKeys.Count > 0)
			{
				attKey = (int)gState.DeletedKeys[0];		// using keys is a little limiting since we cannot have another delete at the same time
				attachment = (IAttachment)NewComponent("Welririx.Core.Attachments.Attachment");
			    attachment.AttachmentKey = attKey;
			    r = attachment.LoadByKey();
			    ServerApplication.LogEntry("DeleteFileAttachment", ResultSeverity.Info, 0, "Finished Loading Attachment");
			}
			if (!r.IsSuccess)
			{
				return r;
			}

			IAttachmentsCatalog catalog = attachment != null ? attachment.Catalog : null;

			if (attachment != null)
			{
				try
				{
					int key = attachment.AttachmentKey;
					attachmentId = attachment.AttachmentID;
					catalogParam = attachment.Catalog.URIPath;
					thumbNail = attachment.ThumbFile;
					catalogParam = attachment.Catalog.ThumbnailPath;
					orgNodeId = attachment.Catalog.CatalogID + "_" + attachment.Catalog.AttachmentsCatalogKey.ToString() + "_CAT";
					ServerApplication.LogEntry("DeleteFileAttachment", ResultSeverity.Info, 0, "Node ID = " + orgNodeId);
											
					// The delete runs only when the attachment has both an AttachmentID and a
					// ThumbFile; otherwise the result stays that of the load.
					if (attachmentId.Length > 0 && thumbNail.Length > 0)
					{
						r = attachment.DeleteAttachment(catalog, attachment);
						ServerApplication.LogEntry("DeleteFileAttachment", ResultSeverity.Info, 0, "Finished Delete Attachment");
						if (r.IsSuccess)
						{
							LoadChildNodes(orgNodeId);
							ServerApplication.LogEntry("DeleteFileAttachment", ResultSeverity.Info, 0, "Finished Reloading Child Nodes");
						}
						else
						{
							ArrayList oList = null;
							// Only a row that other rows still refer to has its referencing rows
							// looked up and listed.
							if (r.Code == Db.ReferencedRowCode)
							{
								Result rLinks = GetReferencedTables(out oList, key);
								string sAllMessages = "";
								string sColumnMessage = "";
								string sIndividualMessage = "";
								ServerApplication.Strings.LoadLocalString(ref sAllMessages, null, "LinkedAttachments", attachment.AttachmentID);
								ServerApplication.Strings.LoadLocalString(ref sIndividualMessage, "AttachmentLinkage");
								// The message starts with "LinkedAttachments" for the AttachmentID
								// and adds one line per row, formatting "AttachmentLinkage" with
								// the table, primary column and key. When no rows are found no box
								// opens, and the failed result is returned.
								if (rLinks.IsSuccess && oList.Count > 0)
								{
									foreach (TableInfo info in oList)
									{
										sColumnMessage = string.Format(sIndividualMessage, info.Table, info.PrimaryColumn, info.PrimaryKey);
										sAllMessages = sAllMessages + "\r\n" + sColumnMessage;
									}
									r = OpenMessageBox(sAllMessages);
								}
							}
						}
					}

				}
				catch (Exception e)
				{
					OpenErrorBox(e);
				}
			}
			return r;
		}

		/// <summary>
		/// After the base validation passes, rejects a CatalogID already used by another catalog. A
		/// new catalog (key 1 or less) fails if any catalog has the ID, and an existing one fails
		/// only when the ID belongs to a different key, so saving a catalog under its own ID
		/// passes. A failure sets a validation message on the CatalogID box.
		/// </summary>
		protected bool ValidatePageControls()
		{
			bool returnVal = base.ValidatePageControls();
			Result result = Result.Success;
			if (returnVal)
			{	
				IAttachmentsCatalog catalog = (IAttachmentsCatalog)this.CompList.GetByID("AttachmentsCatalog");
				if (catalog != null)
				{
					IAttachmentsCatalog tempCatalog = (IAttachmentsCatalog)this.NewComponent("Welririx.Core.Attachments.AttachmentsCatalog");
					if (tempCatalog != null)
					{
						tempCatalog.CatalogID = catalog.CatalogID;
						result = tempCatalog.LoadByID();
						if (result.IsNoDataFound)
						{
							returnVal = true;		// saving is OK if a record isn't found with CatalogID
						}
						else
						{	
							if (catalog.AttachmentsCatalogKey <= 1)		// new record
							{
								returnVal = false;	// record was found with same catalog ID so can't save
							}
							else if (catalog.AttachmentsCatalogKey != tempCatalog.AttachmentsCatalogKey)
							{
								returnVal = false;	// cat key can't match!
							}
							if (!returnVal)
							{
								string sErrorMessage = "Duplicate Catalog Found";
								// The English text is the starting value passed by reference to
								// LoadLocalString for the localized message.
								ServerApplication.Strings.LoadLocalString(ref sErrorMessage, "DuplicateAttachmentCatalog");
								this.SetValidationMessage(this.GetDecoratedName("EBCatalogID"), sErrorMessage);
							}
						}
					}
				}
			}
			return returnVal;
		}

		/// <summary>
		/// Tree expand handler: loads the action node's children and sets _NodesLoaded, which
		/// SaveRule reads.
		/// </summary>
		public void LoadChildrenRule()
		{
			try
			{
				TreeSelectionState tss = GetControlValue(IDC_CATALOG_TREE) as TreeSelectionState;

				if(tss != null)
				{
					LoadChildNodes(tss.ActionNodeId);
					_NodesLoaded = true;
				}

			}
			catch (Exception e)
			{
				OpenErrorBox(e);
			}
		}

		/// <summary>
		/// The node ID takes the form CatalogID_Key_CAT, as in LoadChildNodes, so clicking and
		/// deleting this node follow the catalog branch.
		/// </summary>
		public Result AddNewNode (string nodeId, int catalogKey)
		{
			Result r = Result.Success;

			string uniqueNodeId = nodeId + "_" + catalogKey.ToString() + "_CAT";
			MenuCommandCollection ctxMenuCommands	= new MenuCommandCollection();
			TreeNodeWeb catalogNode					= new TreeNodeWeb(uniqueNodeId, nodeId);
			catalogNode.IconUrl = "page";
			r += Page.AddCommand(new CmdAddTreeNode(IDC_CATALOG_TREE, "Root", catalogNode));
			// Unlike the catalog nodes from a Root load, this node is marked as having no further
			// children when it is added.
			Page.AddCommand(new CmdNoMoreTreeNodes(IDC_CATALOG_TREE, uniqueNodeId));
			if (CurrentUser.HasAccess(_DeleteCatAccId) &&
				CurrentUser.HaveAccRight("Resource/Attachments Catalog/" + nodeId + "/Delete Attachment", "Resource/Attachments Catalog/" + nodeId + "/Delete Attachment"))
			{
				ctxMenuCommands.Add(new MenuCommand(IDS_DELETE_ATTACHMENT_CATALOG, "DeleteCatalogRule"));
				CmdAddTreeContextMenuCommands cmd = new CmdAddTreeContextMenuCommands(IDC_CATALOG_TREE, uniqueNodeId, true, ctxMenuCommands);
				Page.AddCommand(cmd);
			}
			return r;
		}

		/// <summary>
		/// Runs the attachment search for the catalog held by the "Attachment" component. It works
		/// with the grid control or, when the control isn't built, with the grid state from the
		/// request, and does nothing if neither exists. Grid permissions come from the catalog's
		/// Add, Update and Delete Attachment rights. The search itself goes through the applet
		/// stored in state, which receives the grid collection, the grid state and the file name,
		/// description and attachment name boxes.
		/// </summary>
		public Result OnSearch()
		{
			Result r = Result.Success;
			GridState gstate = null;
			Grid pGrid = (Grid)FindControl("gAttachments");
			if (pGrid == null)
			{	
				gstate = (GridState)GetControlValue(GetDecoratedName("gAttachments"));
			}

			if (pGrid != null || gstate != null)
			{
				EditBox textControl	= (EditBox)FindControl(GetDecoratedName("ebSearchParameters"));
				CheckBox checkControl = (CheckBox)FindControl(GetDecoratedName("chkWildcardSearch"));
				// When the plain decorated name finds nothing, the search box is looked up again
				// with the decorator prefix.
				if (textControl == null)
				{
					textControl = (EditBox)FindControl(GetDecoratedName(ControlDecorator + "ebSearchParameters"));
				}
				IAttachment pAttachment				= (IAttachment)CompList.GetByID("Attachment");

				bool hasAccessToAdd = CurrentUser.HaveAccRight("Resource/Attachments Catalog/" + pAttachment.Catalog.CatalogID + "/Add Attachment", "Resource/Attachments Catalog/" + pAttachment.Catalog.CatalogID + "/Add Attachment");				
				bool hasAccessToUpdate = CurrentUser.HaveAccRight("Resource/Attachments Catalog/" + pAttachment.Catalog.CatalogID + "/Update Attachment", "Resource/Attachments Catalog/" + pAttachment.Catalog.CatalogID + "/Update Attachment");				
				bool hasAccessToDelete = CurrentUser.HaveAccRight("Resource/Attachments Catalog/" + pAttachment.Catalog.CatalogID + "/Delete Attachment", "Resource/Attachments Catalog/" + pAttachment.Catalog.CatalogID + "/Delete Attachment");				
				if (pGrid != null)
				{
					pGrid.CanAdd		= hasAccessToAdd;
					pGrid.CanDelete		= hasAccessToDelete;
					pGrid.CanEdit		= hasAccessToUpdate;
				}
				if (gstate != null)
				{
					gstate.CanAdd		= hasAccessToAdd;
					gstate.CanEdit		= hasAccessToUpdate;
					gstate.CanDelete	= hasAccessToDelete;
				}

				IAttachmentCatalogApplet compAppl = GetStateValue<IAttachmentCatalogApplet>(_AttachmentCatalogCommonCompStateId);
				if (compAppl != null)
				{
					IAttachment comp			= CompList.GetById<IAttachment>(_Attachment);
                    IAttachmentCollection gridComp = CompList.GetById<IAttachmentCollection>(GridAttachmentsCompKey);
					Grid gridCtrl		= base.FindControl<Grid>("gAttachments");
					GridState state =  gridCtrl == null ? GetControlValue<GridState>(base.GetDecoratedName("gAttachments")) : gridCtrl.State;
					string ebFileName	= GetControlValue<string>(base.GetDecoratedName("ebFileName"));
					string ebFileDesc	= GetControlValue<string>(base.GetDecoratedName("ebFileDesc"));
					string ebAttName	= GetControlValue<string>(base.GetDecoratedName("ebAttachmentName"));

					r = compAppl.SearchAttachmentsInformation(comp, gridComp, state, ebFileName, ebFileDesc, ebAttName);
				}

				// After a successful search, the search parameter box and the wildcard check box
				// are hidden.
				if (r.IsSuccess && textControl!=null && checkControl!=null)
				{
					if (textControl.Visible)
					{
						textControl.Visible = false;
						checkControl.Visible = false;
					}
				}

				// Refresh the catalog tree so it matches the grid contents
				string orgNodeId = pAttachment.Catalog.CatalogID + "_" + pAttachment.Catalog.AttachmentsCatalogKey.ToString() + "_CAT";
				LoadChildNodes(orgNodeId);	
			}
			return r;
		}
	}
}
