/*
 * Receives attachment uploads for an attachment applet, either from a form post of the XferFile
 * control or from an AJAX request carrying files. Both paths call createEntries with a delegate
 * that writes the bytes, after createEntries has found the applet instance by its ID and asked it
 * for the catalog's provider type. The file-server provider stores the file under the catalog's
 * mapped folder and registers it through AddNewDocument; any other provider saves it to the
 * temporary EDMS upload folder and calls AddNewEDMSDocument. Failures go to an applet rule through
 * OutputMessage and are then thrown, so AJAX callers get either the stored name or a 400 status.
 * Metadata comes from request cookies, and scripts queued by AddCommand are written after the page
 * markup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Services;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Core;
using Welririx.Core.SysConfig;
using System.Linq;
using Welririx.Core.Attachments;
using Welririx.Core.Web;
using System.Text.RegularExpressions;

namespace Welririx.Core.Attachments
{
    [ToolboxItem(false)]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.Web.Script.Services.ScriptService]
    [WebService(Namespace = "http://schemas.example/Schemas/Suite8/SubmitFrameService.xsd")]
    public class SubmitFrame : Welririx.UI.Web.Controls.Page
    {
        #region Global Variables
        /// <summary>
        /// Reported by createEntries when the applet returns an empty or null catalog path for the
        /// file-server provider.
        /// </summary>
        private string noFolderSpecifiedMessage = "Path of the Catalog is invalid";
        private string noFileMessage = "No File Selected";

        #region Private constants
        /// <summary>
        /// createEntries compares the applet's provider type against this exact text; any other
        /// value takes the EDMS branch.
        /// </summary>
        private const string _PROVIDER_TYPE_FILE = "Fileserver Provider";
        private const string _PROVIDER_TYPE_EDMS = "EDMS";        
        #endregion
        #endregion

        /// <summary>
        /// Each call appends one complete script element, so several commands run in the order they
        /// were added once Render writes them out.
        /// </summary>
        public void AddCommand(string cmd)
        {
            m_Cmd += "<script>" + cmd + "</script>\r\n";
        }

        /// <summary>
        /// Holds the queued script blocks; an empty string means Render adds nothing.
        /// </summary>
        private string m_Cmd = "";

        #region Protected members
        protected HtmlInputFile XferFile;
        protected System.Web.UI.WebControls.TextBox ApID;
        protected System.Web.UI.HtmlControls.HtmlInputButton Submit1;
        protected System.Web.UI.HtmlControls.HtmlInputButton CloseForm;
        protected System.Web.UI.HtmlControls.HtmlInputButton bSelectFile;
        protected System.Web.UI.WebControls.Label lblNewUniqueFileName;
        protected System.Web.UI.WebControls.CheckBox HasDroppedFiles;
        protected Welririx.UI.Web.Controls.GroupBox gbMetadata;
        protected System.Web.UI.HtmlControls.HtmlInputText Catpath;
        protected System.Web.UI.WebControls.TextBox Description;
        protected System.Web.UI.WebControls.TextBox ebAttachmentName;
        protected System.Web.UI.WebControls.TextBox ebFileName;
        protected System.Web.UI.WebControls.TextBox CatalogID;
        #endregion

        public string GetApID()
        {
            return ApID.Text;                
        }

        public bool HasDroppedFilesFlag()
        {
            return HasDroppedFiles.Checked;
        }

        /// <summary>
        /// The queued scripts are written after the normal page output, so they come after the
        /// page's own markup.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (m_Cmd != "")
                writer.Write(m_Cmd);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // remove any DoPostBack calls on the form to prevent
            // any change event from firing this event multiple extra times
            this.Form.Attributes.Remove("onsubmit");
        }

        /// <summary>
        /// Files in the request with no posted file on XferFile mean the request did not come from
        /// the form control, so it is handled as an AJAX upload. On success the stored file name is
        /// returned in the status description; any exception becomes status 400 with its message.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {            
            //if the control is loaded due to an ajax request
            if (HttpContext.Current.Request.Files != null && HttpContext.Current.Request.Files.Count > 0 && XferFile.PostedFile == null)
            {
                try
                {
                    //call the function for the upload from ajax                        
                    string FileName = AjaxUpLoad();
                    HttpContext.Current.Response.StatusDescription = FileName;
                }
                catch (Exception ex)
                {
                    //send the error code in the response
                    HttpContext.Current.Response.StatusCode = 400;
                    HttpContext.Current.Response.StatusDescription = ex.Message;
                }
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Event handlers are wired here, before base.OnInit, so the click and Load handlers
            // are attached before the page raises those events.
            InitializeComponent();

            foreach (Control control in this.Page.Controls)
            {
                string content = control.ToString();
            }

            base.OnInit(e);

        }

        private void InitializeComponent()
        {
            this.Submit1.ServerClick += new System.EventHandler(this.Submit1_ServerClick);
            this.CloseForm.ServerClick += new System.EventHandler(this.CloseForm_ServerClick);
            this.Load += new System.EventHandler(this.Page_Load);
        }

        /// <summary>
        /// Fills the caller's dictionary with every cookie whose name contains "meta_" anywhere,
        /// not only at the start, keyed by the full cookie name and holding the URL-decoded value.
        /// </summary>
        public void GetCookies(Dictionary<string, string> metadataKeysValues)
        {
            HttpCookieCollection cookies = base.Request.Cookies;
            string[] metadataKeys = cookies.AllKeys;

            foreach (string str in metadataKeys)
            {
                if (str.IndexOf("meta_") > -1)
                {
                    metadataKeysValues.Add(str, base.Server.UrlDecode(cookies[str].Value));
                }
            }

        }

        #region AddEntrytoDB
        /// <summary>
        /// Registers a file already written to filePath. Only the "AddNewDocument" rule does any
        /// work; any other rule returns Success without touching the applet.
        /// </summary>
        private Result AddAttachmentToDB(String filePath, String rule, String CatalogID, VisualApplet applet, bool bClose)
        {
            Result ret = Result.Success;

            string Description = this.Description.Text;
    
            string attachmentName = ebAttachmentName.Text;

            // A blank name falls back to the stored file name, which after renaming is the unique
            // name (for example "a_1.txt"), not the name the user picked.
            if (string.IsNullOrWhiteSpace(attachmentName))
            {
                attachmentName = System.IO.Path.GetFileName(filePath);
            }

            //Get Key Values from cookies here
            Dictionary<string, string> metadata = new Dictionary<string, string>();
            GetCookies(metadata);

            if (rule == "AddNewDocument")
            {
                ret = ((AttachmentApplet)applet).AddNewDocument(attachmentName, filePath, Description, metadata, bClose);
            }

            return ret;
        }
        #endregion

        #region Message Dialog

        /// <summary>
        /// For AJAX uploads there is no posted file, so the message is thrown at once and Page_Load
        /// turns it into the 400 status text. Otherwise the file name is prefixed with "::", for
        /// example "a.txt::A file with this name already exists", and passed as the single
        /// parameter to the named rule on AttachmentApplet. An empty name becomes a single space.
        /// </summary>
        private void OutputMessage(string originalFileName, string msg, string rule, string apID)
        {
            Result res = null;

            if (XferFile.PostedFile == null)
            {
                throw new Exception(msg);
            }

            if (string.IsNullOrEmpty(originalFileName))
                originalFileName = " ";

            msg = originalFileName + "::" + msg;
            
            object[] rgParams = new object[] { msg };
            res += VisualApplet.CallEventProc(apID,
                "Welririx.Core.Attachments.AttachmentApplet",
                rule, null, null, this, null, rgParams);
        }

        #endregion

        #region Events
        private void Submit1_ServerClick(object sender, System.EventArgs e)
        {
            string FileName = XferFile.PostedFile.FileName;
            // Keeps only the part after the last backslash or slash, so "C:\docs\a.txt" becomes
            // "a.txt". With no separator, LastIndexOfAny gives -1, the start index is 0, and the
            // name stays whole.
            FileName = FileName.Substring(FileName.LastIndexOfAny(new[] { '\\', '/' }) + 1);

            //no file selected but files were dropped: close the submit frame
            if (string.IsNullOrWhiteSpace(FileName) && HasDroppedFiles.Checked)
            {
                VisualContext context = new VisualContext("", this, null, ApID.Text, "Welririx.Core.Attachments.AttachmentApplet", "");
                VisualApplet appletInstance;
                VisualApplet.GetAppletInstance(out appletInstance, context);
                ((AttachmentApplet)appletInstance).CloseAttachmentView();
                return;
            }

            try
            {
                // The form path writes through WebUtils.UploadFile, which creates the target
                // directory if needed. Exceptions are caught here, so the user learns of a failure
                // only from the rule call that createEntries makes before it throws.
                createEntries(sender, e, FileName, CatalogID.Text, ApID.Text, (string filePath) =>
                {
                    Utils.WebUtils.UploadFile(XferFile, filePath);
                    return true;
                });
            }
            catch (Exception)
            {
            }
        }

        #region ajax
        //call this function remotely using ajax
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public string AjaxUpLoad()
        {
            string uniqueFileName = "";
            //only the first file posted in the request is handled
            //currently there are no extra params passed with request, but anytime we need we can add it to url
            var uploadedFile = HttpContext.Current.Request.Files[0];
            if (uploadedFile != null && uploadedFile.ContentLength > 0)
            {
                //read the params from the url
                string cID = HttpContext.Current.Request["catalogID"];
                string apID = HttpContext.Current.Request["apID"];
                // getting filename sent by ajax request
                string fileName = Path.GetFileName(uploadedFile.FileName);
                //removing garbage characters from the filename especially whitespaces (maybe it requires more thought)
                fileName = Regex.Replace(fileName, @"\s|\$|\#|\%", "");
                //setting AppletId of the applet
                ApID.Text = apID;
                //write the file to disk & create attachment entry
                uniqueFileName = createEntries(null, null, fileName, cID, apID, (string filePath) =>
                {
                    uploadedFile.SaveAs(filePath);
                    return true;
                }, /* ajax call*/ true);
            }
            else
            {
                throw new Exception("File is empty");                    
            }
            return uniqueFileName;
        }
        #endregion

        /// <summary>
        /// Returns the name the file was stored under, which can differ from FileName when a unique
        /// name was generated. On failure it reports through OutputMessage and throws, so callers
        /// get either a name or an exception.
        /// </summary>
        private string createEntries(System.Object sender, System.EventArgs e, string FileName, string CatalogID, string apID, Func<string, bool> upload, bool FromDnD = false)
        {
            Result res = Result.Success;
            string FilePath = "";
            string uniqueFileName = FileName;
            string providerType = "";
            string errorMessage = "";
            bool doRulePostProc = true;

            #region Do validations on the parameters posted to the aspx page
            // Instantiate our applet
            VisualApplet applet;
            VisualContext context = new VisualContext("", this, null, apID, "Welririx.Core.Attachments.AttachmentApplet", "");
            VisualApplet.GetAppletInstance(out applet, context);
            
            // The provider type picks the storage branch below. Only an exact match with the
            // file-server constant takes the file-server route.
            providerType = ((AttachmentApplet)applet).LoadCatalogProviderType(CatalogID);
            HttpCookie cookie = new HttpCookie("2", "1");
            #endregion

            #region If the default File Catalog Provider is active
            if (providerType == _PROVIDER_TYPE_FILE)
            {
                //--check to see if the folder you want to save the file in exists otherwise create it
                string catPath = Catpath.Value;
                // The catalog path from the applet replaces the posted field value. Empty or null
                // leads to noFolderSpecifiedMessage.
                catPath = ((AttachmentApplet)applet).LoadCatalogPath(CatalogID);
                if (catPath != "" && catPath != null)
                {
                    if (FileName.Trim() != "")
                    {
                        if (!ValidateFileType(FileName, applet))
                        {
                            errorMessage = "File type " + System.IO.Path.GetExtension(FileName) + " is not supported.";
                        }
                        else
                        {
                            try
                            {
                                // The catalog path is mapped relative to the site root, and the
                                // folder is created if it is missing before anything is written
                                // into it.
                                string fileServerPath = MapPath("/" + catPath + "/");

                                if (!System.IO.Directory.Exists(fileServerPath))
                                {
                                    System.IO.Directory.CreateDirectory(fileServerPath);
                                }

                                //if the file name already exists, then rename the file with already
                                //existing name.
                                if (System.IO.File.Exists(fileServerPath + FileName))
                                {
                                    // For an existing name, the applet's setting decides: either a
                                    // unique path is generated and used, or the upload is refused
                                    // with an error.
                                    bool IsEnsureUniqueFileName = ((AttachmentApplet)applet).IsEnsureUniqueFileName();
                                    if (IsEnsureUniqueFileName)
                                    {
                                        //Rename file here                                    
                                        FilePath = ((AttachmentApplet)applet).GetUniqueAttachmentFilePathName(fileServerPath + FileName);
                                        uniqueFileName = Path.GetFileName(FilePath);

                                        //upload
                                        upload(FilePath);

                                        // bClose is !FromDnD: form posts ask the applet to close
                                        // the view after adding, drag-and-drop uploads do not.
                                        res = AddAttachmentToDB(FilePath, "AddNewDocument", CatalogID, applet, !FromDnD);

                                        if (!(res.IsSuccess))
                                        {
                                            errorMessage = res.Message;
                                            // The file has already been written, so it is deleted
                                            // when registration fails, leaving no file without a
                                            // record.
                                            System.IO.File.Delete(FilePath);
                                        }
                                    }
                                    else
                                    {
                                        errorMessage = "A file with this name already exists";
                                    }
                                }
                                else
                                {
                                    FilePath = Path.Combine(fileServerPath, FileName);
                                    //upload
                                    upload(FilePath);

                                    res = AddAttachmentToDB(FilePath, "AddNewDocument", CatalogID, applet, !FromDnD);

                                    if (!(res.IsSuccess))
                                    {
                                        errorMessage = res.Message;
                                        System.IO.File.Delete(FilePath);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // The text is escaped with JSUtils.EscapeString before it is
                                // passed on to the rule.
                                errorMessage = "An unhandled exception has occurred." + ex.Message;
                                errorMessage = JSUtils.EscapeString(errorMessage);
                            }//try-catch
                        }//ValidateFileType
                    }//IfFileName.Trim() 
                    else
                    {
                        errorMessage = noFileMessage;
                    }//else
                }//file catalog
                else
                {
                    errorMessage = noFolderSpecifiedMessage;
                }//else Invalid Filecatalog

                //Print stuff
                if (!(string.IsNullOrWhiteSpace(errorMessage)))
                {
                    // On the AJAX path OutputMessage throws first, so the exception carries the
                    // same message either way.
                    if (doRulePostProc)
                        OutputMessage(FileName, errorMessage, "XferFailedRule", apID);

                    throw new Exception(errorMessage);
                }
                //End of File catalog provider

                #endregion
            }
            #region Else use EDMS
            else //uses EDMS
            {
                if (FileName.Trim() != "")
                {
                    if (!ValidateFileType(FileName, applet))
                    {
                        errorMessage = "File type " + System.IO.Path.GetExtension(FileName) + " is not supported.";
                    }
                    else
                    {

                        try
                        {
                            // If the default File Catalog Provider is disabled,
                            // Save attachment here in the temporary directory. The 
                            // Server will handle the actual uploading of the 
                            // file contents into the Welririx EDMS.
                            string directoryPath = "";
                            // The temporary folder is the configured TemporaryEDMSUploadUrl
                            // combined under the application path, then mapped to disk together
                            // with the file name.
                            directoryPath = Welririx.Core.Web.HttpUtility.UrlCombine( Request.ApplicationPath, ServerApplication.SysConfig.Config.Attachments.TemporaryEDMSUploadUrl);
                            FilePath = MapPath(Welririx.Core.Web.HttpUtility.UrlCombine(directoryPath, FileName));

                            //upload
                            upload(FilePath);

                            string description = this.Description.Text;
                            
                            //Get Key Values from cookies here
                            Dictionary<string, string> metadata = new Dictionary<string, string>();
                            GetCookies(metadata);

                            // This branch does not rename, so the stored name is the sent name,
                            // and an existing file at that path is simply overwritten by SaveAs.
                            uniqueFileName = System.IO.Path.GetFileName(FilePath);

                            string attachmentName = ebAttachmentName.Text;

                            if (string.IsNullOrWhiteSpace(ebAttachmentName.Text))
                            {
                                attachmentName = uniqueFileName;
                            }

                            res = ((AttachmentApplet)applet).AddNewEDMSDocument(attachmentName, FilePath, description, metadata, !FromDnD);

                            if (!res.IsSuccess)
                            {
                                // Uses the description of the first entry in the result as the
                                // message.
                                errorMessage = res[0].Description;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions during saving or registering are reported through
                            // XferFailedRule and then rethrown. Failures reported as results use
                            // SaveEDMSAttachmentFailedRule below instead.
                            string formattedException = "An unhandled exception has occurred." + ex.Message;
                            formattedException = JSUtils.EscapeString(formattedException);                            
                            OutputMessage(FileName, formattedException, "XferFailedRule", apID);                            
                            throw ex;
                        }//catch
                    }//ElseValidateFileType                    
                }

                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    OutputMessage(FileName, errorMessage, "SaveEDMSAttachmentFailedRule", apID);
                    throw new Exception(errorMessage);
                }
            }//end of else Use EDMS

            #endregion

            return uniqueFileName;
        }

        #region Validate file type
        public bool ValidateFileType(string fileName, VisualApplet applet)
        {
            // Trailing dots and spaces are trimmed before the extension is taken, so "report.EXE.
            // " yields "EXE". The check against the blocked list ignores case, and a null list
            // allows every file.
            string extension =  Path.GetExtension(fileName.TrimEnd('.', ' ')).TrimStart('.').Trim();

            List<string> blockedExtensions = ((AttachmentApplet)applet).GetBlockedExtensions();

            if (blockedExtensions != null && blockedExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        #endregion

        private void CloseForm_ServerClick(object sender, System.EventArgs e)
        {            
            _handleCloseAttachmentView();            
        }

        /// <summary>
        /// When files were dropped, the view is closed through CloseAttachmentView; otherwise the
        /// applet's DefaultCloseRule runs. Each path finds the applet instance by the ID in ApID.
        /// </summary>
        private void _handleCloseAttachmentView()
        {
            if (HasDroppedFiles.Checked)
            {
                VisualContext context = new VisualContext("", this, null, ApID.Text, "Welririx.Core.Attachments.AttachmentApplet", "");
                VisualApplet appletInstance;
                VisualApplet.GetAppletInstance(out appletInstance, context);
                ((AttachmentApplet)appletInstance).CloseAttachmentView();
                return;
            }

            VisualContext context1 = new VisualContext("", this, null, ApID.Text, "Welririx.Core.Attachments.AttachmentApplet", "");
            VisualApplet applet;
            VisualApplet.GetAppletInstance(out applet, context1);
            ((AttachmentApplet)applet).DefaultCloseRule();
        }

        #endregion

    }
}
