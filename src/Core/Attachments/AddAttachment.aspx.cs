namespace Welririx.Core.Attachments
{
	using System;
	using System.Web;
	using System.Web.UI.HtmlControls;
	using Welririx.UI.Web.Controls;

	public class AddAttachment : Page
	{
		#region Web Form Designer generated code

		protected EditBox CatalogID;
		protected EditBox Editbox1;
		protected EditBox IsEnsureUniqueFileName;

		protected Button CancelBtn;

		protected NavigationBar NavigationBar1;
		protected System.Web.UI.WebControls.TextBox Description;
		protected EditBox eFile;
		protected EditBox Attachment;
		protected Button bSelectFile;
		protected EditBox Catpath;
		protected EditBox ApID;
		protected GroupBox GroupBox1;
        protected Label Label2;
        protected Label Label1;
        protected Label lblNewUniqueFileName;
        protected EditBox CatURIPath;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		protected override void OnInit(System.EventArgs e)
		{
			// fix title - cq57152
			this.HeaderTitle = "Add Attachments";

			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so the Load handler is attached before
			// the page's load phase.
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion

		protected override void OnPreRender(EventArgs e)
		{
			//add iFrame
			string frameName = "iFrameSubmit";
			string pageURL = this.Page.Request.Url.AbsolutePath;
			// Keeps the path up to and including the last slash, so the frame loads
			// SubmitFrame.aspx from the same folder. For example, "/app/Att/AddAttachment.aspx"
			// becomes "/app/Att/SubmitFrame.aspx".
			pageURL = pageURL.Substring(0, pageURL.LastIndexOf("/") + 1);
			pageURL += "SubmitFrame.aspx";
			// Built again on every render, so the public field always refers to the frame added in
			// the current request.
			frame = new HtmlGenericControl("iframe");
			frame.ID = frameName;
			frame.Attributes.Add("src", pageURL);
			frame.Style.Add("visibility", "hidden");

			// set the height if the number of fields changes from this prototype
			WindowHeight = 500;
			WindowWidth = 400;

			// set the name so the params can be set
			frame.Attributes.Add("name", frameName);

			// add the control....
			this.Page.Controls.Add(frame);
			base.OnPreRender(e);

			// ensure postback of catalogID control because the metadata item actions include a catalog id in the action call
			RegisterRequiresPostBack(CatalogID);
		}

		public HtmlGenericControl frame;
	}

	/// <summary>
	/// Same upload page as AddAttachment, plus a metadata group that depends on the storage
	/// provider chosen in the session.
	/// </summary>
	public class AddCatAttachment : Page
	{
		#region Web Form Designer generated code

		protected EditBox CatalogID;

		protected Button CancelBtn;

		protected NavigationBar NavigationBar1;
		protected System.Web.UI.WebControls.TextBox Description;
		protected EditBox eFile;
		protected EditBox Attachment;
		protected Button bSelectFile;
		protected EditBox Catpath;
		protected EditBox None;
		protected EditBox ApID;
		protected GroupBox GroupBox1;
		protected Label Label2;
		protected Label Label1;
		protected GroupBox gbMetadata;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		protected override void OnInit(System.EventArgs e)
		{
			// fix title - cq57152
			this.HeaderTitle = "Add Attachments";

			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Catpath.TextChanged += new System.EventHandler(this.Catpath_TextChanged);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion

		protected override void OnPreRender(EventArgs e)
		{
			//add iFrame
			addMetadataControlsToForm();

			string pageURL = this.Page.Request.Url.AbsolutePath;
			pageURL = pageURL.Substring(0, pageURL.LastIndexOf("/") + 1);
			pageURL += "SubmitFrame.aspx";
			frame = new HtmlGenericControl("iframe");
			frame.Attributes.Add("src", pageURL);
			frame.Style.Add("visibility", "hidden");

			// set the name so the params can be set
			frame.Attributes.Add("name", "iFrameSubmit");

			// add the control....
			this.Page.Controls.Add(frame);

			base.OnPreRender(e);
		}

		/// <summary>
		/// Picks the first session key whose name contains "SelectedProvider", not only an exact
		/// match. The value is cast to string, so a non-string value under such a key throws here.
		/// </summary>
		private void addMetadataControlsToForm()
		{
			// determine if this iframe should be resized
			System.Collections.Specialized.NameObjectCollectionBase.KeysCollection keys = Session.Keys;
			string selectedProvider = "";
			foreach (string key in keys)
			{
				if (key.IndexOf("SelectedProvider") != -1)
				{
					// get the type of provider
					selectedProvider = (string)Session[key];

					break;
				}
			}

			// There aren't any providers AV Enterprise is using for that catalog item. Fileserver is the default provider always available for AV Enterprise.
			if (selectedProvider == "")
			{
				gbMetadata.Visible = false;
				this.WindowHeight = 200;
				return;
			}

			if (selectedProvider == "Fileserver Provider")
			{
				gbMetadata.Visible = false;
				this.WindowHeight = 200;

				// Only the exact key "SelectedProvider" is removed. Removing it means the next
				// render of this page shows no metadata unless a provider is selected again.
				this.Session.Remove("SelectedProvider");
				return;
			}

			// it is a non fileserver - show meta data 
			gbMetadata.Visible = true;
			// Removed after use, as in the file server branch, so a later render does not reuse
			// this selection.
			this.Session.Remove("SelectedProvider");
		}

		private void gbMetadata_Disposed(object sender, System.EventArgs e)
		{
		}

		private void Catpath_TextChanged(object sender, System.EventArgs e)
		{
		}

		public HtmlGenericControl frame;
	}


	//
	// A comparable display item used for sorting
	//
	internal class DisplayItem : IComparable
	{
		public EditBox aBox;
		public int rank;

		public DisplayItem(EditBox newBox, int rank)
		{
			aBox = newBox;
			this.rank = rank;
		}

		/// <summary>
		/// Compares the other item's rank against this one, so sorting puts higher ranks first. For
		/// example, ranks 1, 3, 2 sort as 3, 2, 1.
		/// </summary>
		public int CompareTo(Object o)
		{
			if (o is DisplayItem)
			{
				DisplayItem oi = (DisplayItem)o;

				return oi.rank.CompareTo(rank);
			}
			// Any object that is not a DisplayItem, including null, compares as equal.
			return 0;
		}
	}

	/// <summary>
	/// Same upload frame without the metadata group. The window size is left unchanged here.
	/// </summary>
	public class AddCatAttachmentBasic : Page
	{
		#region Web Form Designer generated code

		protected EditBox CatalogID;

		protected Button CancelBtn;

		protected NavigationBar NavigationBar1;
		protected System.Web.UI.WebControls.TextBox Description;
		protected EditBox eFile;
		protected EditBox Attachment;
		protected Button bSelectFile;
		protected EditBox Catpath;
		protected EditBox None;
		protected EditBox ApID;
		protected GroupBox GroupBox1;
		protected Label Label2;
		protected Label Label1;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		protected override void OnInit(System.EventArgs e)
		{
			// fix title - cq57152
			this.HeaderTitle = "Add Attachments";

			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Catpath.TextChanged += new System.EventHandler(this.Catpath_TextChanged);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion

		protected override void OnPreRender(EventArgs e)
		{
			//add iFrame

			string pageURL = this.Page.Request.Url.AbsolutePath;
			pageURL = pageURL.Substring(0, pageURL.LastIndexOf("/") + 1);
			pageURL += "SubmitFrame.aspx";
			frame = new HtmlGenericControl("iframe");
			frame.Attributes.Add("src", pageURL);
			frame.Style.Add("visibility", "hidden");

			// set the name so the params can be set
			frame.Attributes.Add("name", "iFrameSubmit");

			// add the control....
			this.Page.Controls.Add(frame);

			base.OnPreRender(e);
		}

		private void gbMetadata_Disposed(object sender, System.EventArgs e)
		{
		}

		private void Catpath_TextChanged(object sender, System.EventArgs e)
		{
		}

		public HtmlGenericControl frame;
	}
}
