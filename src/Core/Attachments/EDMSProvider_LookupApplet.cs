/*
 * Lists the document providers of type EDMS from a writable clone of the server's document
 * provider configuration, and lets the user add, edit or delete them. InitialLoad calls
 * LoadProviders, which stores the clone and a name-keyed table of its EDMS entries in screen
 * state, then ReLoadProvidersGrid, which rebuilds the grid rows from the stored clone. Add and
 * edit hand the stored clone to child applets, whose completion callbacks reload both from a fresh
 * clone. Deleting takes two steps: OnProviderDelete saves the chosen name in state and asks for
 * confirmation, and DeleteEDMSProvider removes and saves the provider only on Yes.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

using Welririx.Core.Data;
using Welririx.Core.ConfigurationNew.Derived.DocumentProviders;
using Welririx.Search;

namespace Welririx.Core.Attachments {
    /// <summary>
    /// This applet is the lookup page for EDMS Document Providers.
    /// </summary>
    public class EDMSProvider_LookupApplet : SearchApplet {
        /// <summary>
        /// The fully qualified class name of this screen.
        /// </summary>
        protected const string _COMPONENT_EDMS_PROVIDER = "Welririx.Core.Attachments.EDMSProvider_LookupApplet";
        protected const string _COMPLIST_CONFIGS = "EDMSConfig";
        protected const string _PAGE_LOOKUP = "/EDMSProvider_Lookup.ascx";

        protected const string _APPLET_CREATE = "Welririx.Core.Attachments.EDMSProvider_CreateApplet";
        protected const string _APPLET_INFOVIEWER = "Welririx.Core.Attachments.EDMSProvider_InfoViewerApplet";

        /// <summary>
        /// State keys for the writable config clone, the name-to-element table of EDMS providers,
        /// and the name awaiting delete confirmation.
        /// </summary>
        protected const string _STATE_EDMS_CONFIG = "EDMS_Config";
        protected const string _STATE_EDMS_PROVIDERS = "EDMS_Providers";
        protected const string _STATE_DELETED_PROVIDER_NAME = "DeletedEDMSProvider";
        protected const string _GRID_EDMS_PROVIDERS = "gEDMSProviders";

        protected override Result SetDefaultValues() {
            Result result = base.SetDefaultValues();
            if (CompList != null) {
                DocumentProvidersConfig EDMSConfig = ServerApplication.DocumentProviders.CreateWritableClone();
            }
            return result;
        }

        /// <summary>
        /// This method cleans up any state settings that may be left over from a previous instance of this screen
        /// </summary>
        protected override void CleanUpStateSettings() {
            // Clearing these keys stops a config or a pending delete name from an earlier instance
            // from being picked up by this one.
            base.CleanUpStateSettings();
            ClearStateValue(_STATE_EDMS_CONFIG);
            ClearStateValue(_STATE_EDMS_PROVIDERS);
            ClearStateValue(_STATE_DELETED_PROVIDER_NAME);
        }

        /// <summary>
        /// Initialises the view of the screen based on the path for the lookup page.
        /// </summary>
        /// <returns>Whether or not the operation succeeded.</returns>
        public override Result InitView() {
            return InitView(false, PagePath + _PAGE_LOOKUP);
        }

        /// <summary>
        /// This method performs the initial load of the screen.
        /// </summary>
        /// <returns><see cref="Result.Success"/>if successful.</returns>
        protected override Result InitialLoad() {
            Result result = Result.Success;
            // Providers must be in state before the grid is filled, since ReLoadProvidersGrid
            // reads only from state; each step's Result is added to the total, so a failing step
            // does not stop the later ones.
            result = base.InitialLoad();
            result += LoadProviders();
            result += ReLoadProvidersGrid();
            return result;
        }

        /// <summary>
        /// Takes a fresh writable clone, so changes held in any earlier clone in state are dropped.
        /// Hashtable.Add throws on a duplicate key, so two EDMS providers with the same name make
        /// this method throw rather than return a failed Result.
        /// </summary>
        private Result LoadProviders() {
            Result result = Result.Success;
            Hashtable htEDMSProviders = new Hashtable();
            DocumentProvidersConfig config = ServerApplication.DocumentProviders.CreateWritableClone();
            SaveStateValue(_STATE_EDMS_CONFIG, config);
            foreach (DocumentProviderElement provider in config.Config.List.DocumentProviders) {
                // Only the exact, case-sensitive type string "EDMS" is taken, and
                // ReLoadProvidersGrid applies the same test, so the grid and the table agree on
                // which providers count.
                if (provider.Type == "EDMS") {
                    htEDMSProviders.Add(provider.Name, provider);
                }
            }
            SaveStateValue(_STATE_EDMS_PROVIDERS, htEDMSProviders);

            return result;
        }

        /// <summary>
        /// Builds rows from the config held in state, not from the server, so it shows whatever
        /// LoadProviders last stored; with no config in state the grid still receives an empty
        /// table with the seven columns.
        /// </summary>
        private Result ReLoadProvidersGrid() {
            Result result = Result.Success;

            // declare a DataTable variable for providers
            DataTable tblData = new DataTable();

            // define columns
            tblData.Columns.Add("gcEDMSConfigKey", typeof(string));
            tblData.Columns.Add("gcName", typeof(string));
            tblData.Columns.Add("gcAssemblyPath", typeof(string));
            tblData.Columns.Add("gcClassName", typeof(string));
            tblData.Columns.Add("gcSearchFormula", typeof(string));
            tblData.Columns.Add("gcAddFormula", typeof(string));
            tblData.Columns.Add("gcContainerFormula", typeof(string));

            DocumentProvidersConfig config = null;
            config = (DocumentProvidersConfig) GetStateValue(_STATE_EDMS_CONFIG);

            if (config != null) {
                foreach (DocumentProviderElement provider in config.Config.List.DocumentProviders) {
                    if (provider.Type == "EDMS") {
                        // The provider name fills both the key column and the name column, so rows
                        // are identified by name; each of the three formula columns needs its own
                        // handler lookup.
                        tblData.Rows.Add(new object[] {
                            provider.Name,
                            provider.Name,
                            provider.AssemblyLocation,
                            provider.ProviderFullClassName,
                            GetEventHandlerNameByKey(provider.SearchFormulaKey),
                            GetEventHandlerNameByKey(provider.AddFormulaKey),
                            GetEventHandlerNameByKey(provider.AddContainerSearchFormulaKey)
                        });
                    }
                }
            }

            Grid gridEDMSProviders = (Grid)FindControl(_GRID_EDMS_PROVIDERS);

            // When the grid control is not in the current control tree, the data goes into the
            // grid's stored state instead; if neither is found, the table is dropped and the
            // result stays Success.
            if (gridEDMSProviders != null) {
                result += gridEDMSProviders.AddData(tblData, false);
            }
            else {
                GridState gridState = GetControlValueContaining(_GRID_EDMS_PROVIDERS) as GridState;
                if (gridState != null) {
                    result += gridState.AddData(tblData);
                }
            }
            return result;
        }

        /// <summary>
        /// This method is called when the Perform Search button is clicked.  It reloads the providers grid.
        /// </summary>
        /// <returns>The result of reloading the grid.</returns>

        public override Result PerformSearch() {
            return ReLoadProvidersGrid();
        }

        /// <summary>
        /// This method is called when the Search button is clicked
        /// </summary>
        public Result OnSearch() {
            // Same as PerformSearch: there are no search criteria, so the full EDMS list is
            // rebuilt from state.
            return ReLoadProvidersGrid();
        }

        public Result OnProviderAdd() {
            Result result = Result.Success;

            DocumentProvidersConfig config = (DocumentProvidersConfig)GetStateValue(_STATE_EDMS_CONFIG);

            if (config != null) {
                // The child applet receives the stored config and calls AddProvider back when it
                // completes; with no config in state, nothing opens and Success is returned.
                result = CallChildApplet(_APPLET_CREATE, AddProvider, config);
            }
            return result;
        }

        public Result AddProvider(params object[] vals) {
            Result result = Result.Success;

            // Reloads from a fresh server clone rather than the one passed to the child, and
            // rebuilds the grid only if that load succeeded; a failed load result is returned as
            // is.
            result = LoadProviders();
            // Reload grid
            if (result.IsSuccess) {
                result = ReLoadProvidersGrid();
            }
            
            return result;
        }

        public Result OnProviderEdit() {
            Result result = Result.Success;
            string strProviderName = null;
            DocumentProvidersConfig config = (DocumentProvidersConfig)GetStateValue(_STATE_EDMS_CONFIG);
            GridState gridState = (GridState) GetControlValueContaining(_GRID_EDMS_PROVIDERS);
            // With no row selected, nothing opens and Success is returned; with several selected,
            // the grid state's SelectedKey decides which provider opens.
            if (gridState != null && gridState.SelectedRows.Count > 0) {
                strProviderName = gridState.SelectedKey.ToString();
            }

            if (config != null && strProviderName != null) {
                result = CallChildApplet(_APPLET_INFOVIEWER, EditProvider, config, strProviderName);
            }
            return result;
        }

        public Result EditProvider(params object[] vals) {
            Result result = Result.Success;

            // Follows the same reload-then-rebuild order as AddProvider.
            result = LoadProviders();
            // Reload grid
            if (result.IsSuccess) {
                result = ReLoadProvidersGrid();
            }

            return result;
        }

        public Result OnProviderDelete() {
            Result result = Result.Success;

            GridState gridState = (GridState)GetControlValueContaining(_GRID_EDMS_PROVIDERS);
            if (gridState != null) {
                // Deletion is driven by the grid's DeletedKeys: none gives a prompt, exactly one
                // asks for confirmation, and two or more fall through to return Success with
                // nothing done.
                if (gridState.DeletedKeys.Count == 0) {
                    result = OpenMessageBox(String.Format("Select an EDMS Provider to delete"));
                }
                else if (gridState.DeletedKeys.Count == 1) {
                    // DeleteEDMSProvider reads the name back from this state key and uses its own
                    // arguments only for the button pressed.
                    SaveStateValue(_STATE_DELETED_PROVIDER_NAME, gridState.DeletedKeys[0].ToString());
                    // No is the default button, so a plain dismissal does not delete.
                    result = OpenMessageBox(String.Format("Are you sure you wish to delete this EDMS Provider?"), CmdShowMessageBox.MessageBoxType.YesNo, DeleteEDMSProvider, CmdShowMessageBox.MessageBoxButton.No);
                }
            }

            return result;
        }

        public Result DeleteEDMSProvider(params object[] vals) {
            Result result = Result.Success;

            try {
                // The answer is matched by comparing string forms with the Yes button; any other
                // answer, or no arguments, skips straight to the grid reload.
                if (vals.Length > 0 && vals[0].ToString() == CmdShowMessageBox.MessageBoxButton.Yes.ToString()) {
                    GridState stateEDMSProviders = (GridState)GetControlValueContaining(_GRID_EDMS_PROVIDERS);
                    if (stateEDMSProviders != null) {
                        string strName = (string)GetStateValue(_STATE_DELETED_PROVIDER_NAME);
                        if (strName != null) {
                            DocumentProvidersConfig config = (DocumentProvidersConfig)GetStateValue(_STATE_EDMS_CONFIG);
                            Hashtable htEDMSProviders = (Hashtable)GetStateValue(_STATE_EDMS_PROVIDERS);
                            if (htEDMSProviders != null) {
                                DocumentProviderElement provider = (DocumentProviderElement)htEDMSProviders[strName];
                                if (provider != null) {
                                    // Removes the element from the stored config and saves the
                                    // whole configuration with a fixed description.
                                    config.Config.List.Remove(provider);
                                    config.Save(String.Format("Saved using the EDMS Configuration Editor"));
                                }
                                // The name is dropped from the table even when no provider was
                                // found under it.
                                htEDMSProviders.Remove(strName); 
                            }
                        }
                    }
                }
                // The grid is rebuilt whether or not anything was deleted.
                result = ReLoadProvidersGrid();
            }
            catch (Exception ex) {
                // Any exception, including one from Save, becomes an error Result that carries
                // only the message, and the grid is then not reloaded.
                result = new Result(0, ResultSeverity.Error, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// This method takes an event handler key as input and outputs the display name of that event handler.
        /// </summary>
        private string GetEventHandlerNameByKey(int EventKey) {
            Result result;
            // A new event handler component is created and loaded on every call, so each EDMS grid
            // row costs three separate loads.
            IEventHandler handler = (IEventHandler)ServerApplication.NewComponent("Welririx.Core.EventHandler", CurrentUser);
            handler.PrimaryKey = EventKey;
            result = handler.LoadByKey();
            // A failed load leaves the name empty, so one bad formula key does not stop the grid.
            if (!result.IsSuccess)
                return null;

            return handler.HandlerDisplayName;
        }

    }
}
