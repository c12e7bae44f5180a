/*
 * Drives a popup screen that edits one EDMS document provider entry: its name, assembly file,
 * provider class and three event formulas (search, add and container search). InitView stores the
 * provider list and the name of the entry to edit in applet state and opens the page, and
 * InitialLoad reads them back to fill the edit boxes, the class dropdown and the three formula
 * keys from the matching entry. While the user works, the Select/PopupClosed pairs and the Changed
 * handlers keep each formula's numeric key in state, with 0 meaning that the key must still be
 * found from the typed name. OnSave reconciles those keys with the edit boxes and runs Validate.
 * It then writes the values into a fresh writable clone of the server's provider configuration,
 * saves it and closes the view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Welririx.Core;
using Welririx.Core.Attachments;
using Welririx.Core.ConfigurationNew;
using Welririx.Core.ConfigurationNew.Derived;
using Welririx.Core.ConfigurationNew.Derived.DocumentProviders;
using Welririx.Core.DocumentManagement;
using Welririx.Core.Security;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Core.Attachments
{
    # region Applet

    /// <summary>
    /// The setup applet for configuring an EDMS provider
    /// </summary>
    public class EDMSProvider_InfoViewerApplet : InfoViewerApplet
    {
        #region Constants
        /// <summary>
        /// Control IDs on the page. They pass through GetDecoratedName before GetControlValue or a
        /// command uses them, while the popup-closed handlers give the bare ID to SetControlValue.
        /// </summary>
        private const string _CONTROL_DROPDOWN_CLASS_NAME = "DDClassName";
        private const string _CONTROL_EDITBOX_ASSEMBLY_PATH = "EBAssemblyPath";
        private const string _CONTROL_EDITBOX_SEARCH_FORMULA = "EBSearchFormula";
        private const string _CONTROL_EDITBOX_ADD_FORMULA = "EBAddFormula";
        private const string _CONTROL_EDITBOX_CONTAINER_SEARCH_FORMULA = "EBContainerSearchFormula";
        private const string _CONTROL_EDITBOX_PROVIDER_NAME = "EBName";
        private const string _CONTROL_BUTTON_CHANGE = "ChangeNameButton";

        /// <summary>
        /// Page opened by InitView, appended to PageUrl and PagePath.
        /// </summary>
        private const string _PAGE_INFOVIEWER = "EDMSProvider_InfoViewer.aspx";

        /// <summary>
        /// Keys of the values this applet keeps in state between requests. CleanUpStateSettings
        /// clears every one of them. The three formula keys hold int event handler keys, where 0
        /// stands for no resolved handler.
        /// </summary>
        private const string _STATE_VALUE_PROVIDERS = "Providers";
        private const string _STATE_VALUE_PROVIDER = "Provider";
        private const string _STATE_VALUE_PROVIDER_KEY = "ProviderKey";
        private const string _STATE_ADD_FORMULA_KEY = "AddFormulaKey";
        private const string _STATE_SEARCH_FORMULA_KEY = "SearchFormulaKey";
        private const string _STATE_CONTAINER_SEARCH_FORMULA_KEY = "ContainerSearchFormulaKey";
        #endregion Constants

        #region protected overrides
        /// <summary>
        /// Cleanup temporary state settings
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            // Base cleanup runs first. Then this applet's six keys are removed, so a later
            // InitView does not start with a previous provider or formula key.
            base.CleanUpStateSettings();
            ClearStateValue(_STATE_VALUE_PROVIDER_KEY);
            ClearStateValue(_STATE_VALUE_PROVIDERS);
            ClearStateValue(_STATE_VALUE_PROVIDER);
            ClearStateValue(_STATE_ADD_FORMULA_KEY);
            ClearStateValue(_STATE_SEARCH_FORMULA_KEY);
            ClearStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY);
        }
        #endregion protected over rides

        #region public methods
        /// <summary>
        /// Initialize without a provider key
        /// </summary>
        /// <returns></returns>
        public override Result InitView()
        {
            // A null key means InitialLoad finds no entry to load. The screen then opens with
            // empty fields and all three formula keys at 0, as for a new provider.
            return InitView(null);
        }

        /// <summary>
        /// InitView called from Start applet, gets the list of providers
        /// </summary>
		/// <param name="sProviderKey"></param>
        /// <returns></returns>
        public Result InitView(string sProviderKey)
        {
            // Get list of providers
            DocumentProvidersConfig providers = ServerApplication.DocumentProviders.CreateWritableClone();
            // The clone is only kept in state for the lookup in InitialLoad and the name checks in
            // Validate. OnSave takes its own new clone to write to, so edits never go through this
            // copy.
            return InitView(providers, sProviderKey);
        }
        /// <summary>
        /// InitView called from Provider Maintenance search applet
        /// </summary>
		/// <param name="sProviderKey"></param>
        /// <param name="Providers"></param>
        /// <returns></returns>
        public Result InitView(object Providers, string sProviderKey)
        {
            Result rslt = Result.Success;
            // Results are accumulated with +=. The state values and the window are still set up
            // even if the base InitView reports a problem.
            rslt += base.InitView();
            // Stored as object. InitialLoad and Validate read it back with "as
            // DocumentProvidersConfig", so a value of any other type arrives there as null.
            SaveStateValue(_STATE_VALUE_PROVIDERS, Providers);
            SaveStateValue(_STATE_VALUE_PROVIDER_KEY, sProviderKey);
            // Opens the info viewer page in a 590 by 356 window. InitialLoad later reads the two
            // values saved just above.
            rslt += OpenWindow(PageUrl + PagePath + "/" + _PAGE_INFOVIEWER, 590, 356);
            return rslt;
        }

        /// <summary>
        /// Loads initial info into screen
        /// </summary>
        /// <returns></returns>
        protected override Result InitialLoad()
        {
            // Fills the screen from the entry whose name was saved by InitView, and seeds the
            // state keys that OnSave unboxes.
            Result rslt = Result.Success;
            // we need a list to do lookup and get key
            DocumentProvidersConfig providers = GetStateValue(_STATE_VALUE_PROVIDERS) as DocumentProvidersConfig;
            string providerKey = GetStateValue(_STATE_VALUE_PROVIDER_KEY) as string;
            // Without a provider the formula keys start at 0, as on the create screen.
            SaveStateValue(_STATE_SEARCH_FORMULA_KEY, 0);
            SaveStateValue(_STATE_ADD_FORMULA_KEY, 0);
            SaveStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY, 0);
            // A list and a key are both needed. If either is missing, the fields stay blank and
            // the formula keys stay at 0. That 0 matters because OnSave unboxes each key with
            // (int), which would throw on a missing state value.
            if (providers != null && providerKey != null)
            {


                // Load details into screen
                foreach (DocumentProviderElement provider in providers.Config.List.DocumentProviders)
                {
                    // Matches on Name alone, not Type, and the break below stops at the first hit.
                    // Validate refuses a changed name that is already in the list, so names are
                    // meant to be distinct.
                    if (provider.Name == providerKey)
                    {
                        // FindControl may return null, so each box is checked before use. A
                        // missing box just leaves that field unset.
                        EditBox nameEditBox = (EditBox)FindControl(_CONTROL_EDITBOX_PROVIDER_NAME);
                        if (nameEditBox != null)
                        {
                            nameEditBox.Text = provider.Name;
                        }
                        EditBox assemblyEditBox = (EditBox)FindControl(_CONTROL_EDITBOX_ASSEMBLY_PATH);
                        if (assemblyEditBox != null)
                        {
                            assemblyEditBox.Text = provider.AssemblyLocation;
                        }
                        // Loads the class dropdown from the stored assembly and selects the
                        // entry's saved class, if that assembly still contains it.
                        rslt += LoadClassNames(provider.AssemblyLocation, true, provider);

                        // Set Search Formula
                        SaveStateValue(_STATE_SEARCH_FORMULA_KEY,provider.SearchFormulaKey);
                        // For each formula, the stored key goes into state and the box shows the
                        // handler's display name. The name is null when the handler cannot be
                        // loaded.
                        EditBox eventEditBox = (EditBox)FindControl(_CONTROL_EDITBOX_SEARCH_FORMULA);
                        if (eventEditBox != null)
                        {
                            eventEditBox.Text = this.GetEventHandlerNameByKey(provider.SearchFormulaKey);
                        }
                        // Set Add Formula
                        SaveStateValue(_STATE_ADD_FORMULA_KEY, provider.AddFormulaKey);
                        EditBox eventaddEditBox = (EditBox)FindControl(_CONTROL_EDITBOX_ADD_FORMULA);
                        if (eventaddEditBox != null)
                        {
                            eventaddEditBox.Text = this.GetEventHandlerNameByKey(provider.AddFormulaKey);
                        }
                        // Set Container Search Formula
                        SaveStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY, provider.AddContainerSearchFormulaKey);
                        EditBox eventcsEditBox = (EditBox)FindControl(_CONTROL_EDITBOX_CONTAINER_SEARCH_FORMULA);
                        if (eventcsEditBox != null)
                        {
                            eventcsEditBox.Text = this.GetEventHandlerNameByKey(provider.AddContainerSearchFormulaKey);
                        }

                        // Keeps the matched element so that OnAssemblyPathChanged, LoadClassNames
                        // and OnClassNameSelected can update its AssemblyLocation and
                        // ProviderFullClassName. OnSave, however, takes its values from the
                        // controls and the state keys, not from this element.
                        SaveStateValue(_STATE_VALUE_PROVIDER, provider);
                        break;
                    }
                }

            }
            // Any failure from LoadClassNames is carried in the returned result. The rest of the
            // fields are still filled.
            return rslt;
        }

        /// <summary>
        /// Called when assembly path changed and user tabbed out of field
        /// Load all available classes
        /// </summary>
        /// <returns></returns>
        public Result OnAssemblyPathChanged()
        {
            // Runs when the user leaves the assembly path box. It refreshes the class dropdown and
            // keeps the stored element's location in step.
            Result rslt = Result.Success;
            try
            {
                string assemblyPath = null;
                // This is null when no entry was loaded, as for a new provider. In that case only
                // the dropdown is refreshed.
                DocumentProviderElement provider = (DocumentProviderElement)GetStateValue(_STATE_VALUE_PROVIDER);
                String ebAssemblyName = GetDecoratedName(_CONTROL_EDITBOX_ASSEMBLY_PATH);
                if (ebAssemblyName != null)
                {
                    assemblyPath = (string)GetControlValue(ebAssemblyName);
                }
                if (assemblyPath != null)
                {
                    // The dropdown is reloaded before the element changes, so if reading the
                    // assembly throws, AssemblyLocation keeps its old value. An empty string still
                    // gets here: File.Exists("") is false, so the dropdown is only cleared and the
                    // element's location becomes "".
                    rslt += LoadClassNames(assemblyPath, false, provider);
                    if (provider != null)
                    {
                        provider.AssemblyLocation = assemblyPath;
                    }
                }
                else
                {
                    if (provider != null)
                    {
                        // A null value clears the stored location but does not touch the dropdown,
                        // since LoadClassNames is not called on this path.
                        provider.AssemblyLocation = null;
                    }
                }
            }
            catch (FileNotFoundException fx)
            {
                // Both catches replace the accumulated result instead of adding to it. A
                // FileNotFoundException becomes an Error and anything else becomes Critical.
                rslt = new Result(0, ResultSeverity.Error, fx.Message);
            }
            catch (Exception ex)
            {
                rslt = new Result(0, ResultSeverity.Critical, ex.Message);
            }
            return rslt;
        }
        /// <summary>
        /// Load dropdown listbox with Classnames who implement IEDMSProvider interface
        /// </summary>
        /// <param name="assemblyLocation"></param>
        /// <param name="IsInitialLoad"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        public Result LoadClassNames(string assemblyLocation, bool IsInitialLoad, DocumentProviderElement provider)
        {
            // Rebuilds the class dropdown by queuing page commands: clear, one add per class, then
            // an optional selection. The IsInitialLoad argument is not read.
            Result rslt = Result.Success;
            // first clear item list
            String ddClassNameName = GetDecoratedName(_CONTROL_DROPDOWN_CLASS_NAME);
            // The clear command is queued before any add, so the list never keeps classes from an
            // earlier assembly. If the file does not exist, this is the only command queued.
            rslt += this.Page.AddCommand(new CmdClearDropDownBox(ddClassNameName));
            // if an assembly has been found
            if (File.Exists(assemblyLocation))
            {
                // get all types of classes
                SortedDictionary<string, Type> availableClasses = GetAvailableClasses(assemblyLocation);
                // Holds the last class added. The dictionary is ordered by full name, so this is
                // the last one in that order, and when Count is 1 it is the only class.
                String lastClassname = null;

                // Each class is added with its full name as both text and value. That full name is
                // what OnClassNameSelected and OnSave read back from the control.
                foreach (Type cls in availableClasses.Values)
                {
                    // add the clas
                    CmdAddDropDownSelection cmd = new CmdAddDropDownSelection(ddClassNameName, cls.FullName, cls.FullName);
                    rslt += this.Page.AddCommand(cmd);
                    lastClassname = cls.FullName;
                }
                // if no value, select one or first
                if (provider == null || provider.ProviderFullClassName == null)
                {
                    // if only one item, select it
                    if (availableClasses.Count == 1)
                    {
                        // A sole class is picked automatically and also written into the element
                        // when one exists. Two or more classes leave nothing selected. For
                        // example, a file whose classes are N.B and N.A adds N.A then N.B, and
                        // neither is selected.
                        if (provider != null)
                        {
                            provider.ProviderFullClassName = lastClassname;
                        }
                        rslt += this.Page.AddCommand(new CmdSetDropDownBoxSelectedValue(ddClassNameName, lastClassname));
                    }
                }
                else
                {
                    // select current value if it's in list for selected assembly
                    if (availableClasses.ContainsKey(provider.ProviderFullClassName))
                    {
                        // A saved class that the newly chosen assembly does not contain is left
                        // unselected. It is not added, and the element keeps its old class name.
                        rslt += this.Page.AddCommand(new CmdSetDropDownBoxSelectedValue(ddClassNameName, provider.ProviderFullClassName));
                    }
                }
            }
            return rslt;
        }

        /// <summary>
        /// Change selected class in state provider object
        /// </summary>
        /// <returns></returns>
        public Result OnClassNameSelected()
        {
            // Copies the dropdown choice into the state element. An exception is turned into a
            // Critical result.
            Result rslt = Result.Success;
            try
            {
                // Get control values
                String ddClassNameName = GetDecoratedName(_CONTROL_DROPDOWN_CLASS_NAME);
                string selectedClassName = (string)GetControlValue(ddClassNameName);
                // Notify selected value
                DocumentProviderElement provider = (DocumentProviderElement)GetStateValue(_STATE_VALUE_PROVIDER);
                if (provider != null)
                {
                    // With no loaded element, as for a new provider, nothing is recorded here.
                    // OnSave still reads the selection directly from the dropdown.
                    provider.ProviderFullClassName = selectedClassName;
                }


            }
            catch (Exception ex)
            {
                rslt = new Result(0, ResultSeverity.Critical, ex.Message);
            }
            return rslt;
        }

        /// <summary>
        /// Select an Event Handler from dialog for the Search Formula
        /// </summary>
        /// <returns></returns>
        public Result OnSearchFormulaSelect()
        {
            Result rslt = Result.Success;
            try
            {
                // Opens the formula popup for the Attachment object's DocumentSearch signature.
                // When the popup closes, SearchFormulaPopupClosed is called with the choice.
                rslt = SelectEventKey("Welririx.Core.Attachments.Attachment", "DocumentSearch", "Document Search Formula", new Welririx.UI.Web.Events.EventDelegate(this.SearchFormulaPopupClosed));
            }
            catch (Exception x)
            {
                rslt += new Result(0, ResultSeverity.Critical, x.Message, x);
            }
            return rslt;
        }

        /// <summary>
        /// Event Handler selected from dialog for the Search Formula, save this
        /// </summary>
        public Result SearchFormulaPopupClosed(params object[] val)
        {
            // Receives the popup result. val[0] is the handler key and val[1] is its display name.
            Result rslt = Result.Success;
            // No value selected from popup
            try
            {
                // An empty argument array means the popup closed without a choice. State and the
                // edit box are then left as they were.
                if (val.Length > 0)
                {
                    // The key must arrive boxed as an int and the name as a string. Any cast or
                    // index exception ends in the catch as a Critical result.
                    int iEventHandlerKey = (int)val[0];
                    this.SaveStateValue(_STATE_SEARCH_FORMULA_KEY,iEventHandlerKey);
                    string handlerDisplayName = (string)val[1];
                    // Showing the name keeps the box and the state key in agreement, so OnSave's
                    // reconciliation leaves this key alone.
                    this.SetControlValue(_CONTROL_EDITBOX_SEARCH_FORMULA , handlerDisplayName);
                }
            }
            catch (Exception x)
            {
                rslt += new Result(0, ResultSeverity.Critical, x.Message, x);
            }
            return rslt;
        }

        /// <summary>
        /// Event Handler was entered manually, remember this
        /// </summary>
        public Result OnSearchFormulaChanged()
        {
            Result rslt = Result.Success;
            // Typing into the box discards the popup key. OnSave and Validate then look the key up
            // from the typed name. For example, if the user picks X (key 42) and then types Y, the
            // key becomes 0, and on save either a handler named Y supplies the key or Validate
            // reports that the formula does not exist.
            SaveStateValue(_STATE_SEARCH_FORMULA_KEY, 0);
            return rslt;
        }



        /// <summary>
        /// Select an Event Handler from dialog for the Add Formula
        /// </summary>
        /// <returns></returns>
        public Result OnAddFormulaSelect()
        {
            Result rslt = Result.Success;
            try
            {
                // Same flow as the search formula, for the DocumentAdd signature.
                // AddFormulaPopupClosed receives the choice.
                rslt += SelectEventKey("Welririx.Core.Attachments.Attachment", "DocumentAdd", "Document Add Formula", new Welririx.UI.Web.Events.EventDelegate(this.AddFormulaPopupClosed));
            }
            catch (Exception x)
            {
                rslt += new Result(0, ResultSeverity.Critical, x.Message, x);
            }
            return rslt;
        }

        /// <summary>
        /// Event Handler selected from dialog for the Add Formula, save this
        /// </summary>
        public Result AddFormulaPopupClosed(params object[] val)
        {
            Result rslt = Result.Success;
            // No value selected from popup
            try
            {
                // No arguments means no choice was made, so the current add formula stays.
                if (val.Length > 0)
                {
                    // Same key and name layout as in SearchFormulaPopupClosed, saved under the add
                    // formula key.
                    int iEventHandlerKey = (int)val[0];
                    this.SaveStateValue(_STATE_ADD_FORMULA_KEY, iEventHandlerKey);
                    string handlerDisplayName = (string)val[1];
                    this.SetControlValue(_CONTROL_EDITBOX_ADD_FORMULA, handlerDisplayName);
                }
            }
            catch (Exception x)
            {
                rslt += new Result(0, ResultSeverity.Critical, x.Message, x);
            }
            return rslt;
        }

        /// <summary>
        /// Event Handler was entered manually, remember this
        /// </summary>
        public Result OnAddFormulaChanged()
        {
            Result rslt = Result.Success;
            // Sets the add formula key back to 0, so the typed name is resolved when the user
            // saves.
            SaveStateValue(_STATE_ADD_FORMULA_KEY, 0);
            return rslt;

        }

        /// <summary>
        /// Select an Event Handler from dialog for the Container Search Formula
        /// </summary>
        /// <returns></returns>
        public Result OnContainerSearchFormulaSelect()
        {
            Result rslt = Result.Success;
            try
            {
                // Same flow for the DocumentAddContainerSearch signature.
                // ContainerSearchFormulaSelectClosed receives the choice.
                rslt += SelectEventKey("Welririx.Core.Attachments.Attachment", "DocumentAddContainerSearch", "Container Search Formula", new Welririx.UI.Web.Events.EventDelegate(this.ContainerSearchFormulaSelectClosed));
            }
            catch (Exception x)
            {
                rslt += new Result(0, ResultSeverity.Critical, x.Message, x);
            }
            return rslt;
        }

        /// <summary>
        /// Event Handler selected from dialog for the Container Search Formula, save this
        /// </summary>
        public Result ContainerSearchFormulaSelectClosed(params object[] val)
        {
            Result rslt = Result.Success;
            // No value selected from popup
            try
            {
                // No arguments means no choice was made, so the current container search formula
                // stays.
                if (val.Length > 0)
                {
                    int iEventHandlerKey = (int)val[0];
                    // Same key and name layout, saved under the container search formula key.
                    this.SaveStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY, iEventHandlerKey);
                    string handlerDisplayName = (string)val[1];
                    this.SetControlValue(_CONTROL_EDITBOX_CONTAINER_SEARCH_FORMULA, handlerDisplayName);
                }
            }
            catch (Exception x)
            {
                rslt += new Result(0, ResultSeverity.Critical, x.Message, x);
            }
            return rslt;
        }

        /// <summary>
        /// Event Handler was entered manually, remember this
        /// </summary>
        public Result OnContainerSearchFormulaChanged()
        {
            Result rslt = Result.Success;
            // Sets the container search key back to 0, so the typed name is resolved when the user
            // saves.
            SaveStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY, 0);
            return rslt;
        }

        /// <summary>
        /// Save configuration
        /// </summary>
        /// <returns></returns>
        public Result OnSave()
        {
            // Order matters here: read the controls, reconcile the keys in state, validate,
            // re-read the keys, then write and close. Nothing is written unless Validate succeeds.
            Result rslt = Result.Success;
            try
            {
                // Get control values
                String ebName = GetDecoratedName(_CONTROL_EDITBOX_PROVIDER_NAME);
                string providerName = (string)GetControlValue(ebName);
                String ebAssemblyName = GetDecoratedName(_CONTROL_EDITBOX_ASSEMBLY_PATH);
                string assemblyPath = (string)GetControlValue(ebAssemblyName);
                String ddClassNameName = GetDecoratedName(_CONTROL_DROPDOWN_CLASS_NAME);
                string selectedClassName = (string)GetControlValue(ddClassNameName);
                // Search Event handler
                String ebSearchFormulaName = GetDecoratedName(_CONTROL_EDITBOX_SEARCH_FORMULA);
                // String.Concat of one object returns an empty string for null. The Length checks
                // below therefore need no null test.
                string handlerSearchDisplayName = String.Concat(GetControlValue(ebSearchFormulaName));
                // Unboxing needs an int in state for each key. InitialLoad provides one by saving
                // 0 before anything else.
                int handlerSearchKey = (int)GetStateValue(_STATE_SEARCH_FORMULA_KEY);
                // Add Event handler
                String ebAddFormulaName = GetDecoratedName(_CONTROL_EDITBOX_ADD_FORMULA);
                string handlerAddDisplayName = String.Concat(GetControlValue(ebAddFormulaName));
                int handlerAddKey = (int)GetStateValue(_STATE_ADD_FORMULA_KEY);
                // Container Search Event handler
                String ebContainerSearchFormulaName = GetDecoratedName(_CONTROL_EDITBOX_CONTAINER_SEARCH_FORMULA);
                string handlerContainerSearchDisplayName = String.Concat(GetControlValue(ebContainerSearchFormulaName));
                int handlerContainerSearchKey = (int)GetStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY);
                // check if no key and values
                if (handlerSearchKey == 0 && handlerSearchDisplayName.Length > 0)
                {
                    // A typed name without a key is resolved now. If the lookup fails it stores 0
                    // again, and Validate then reports the name as unknown.
                    SaveStateValue(_STATE_SEARCH_FORMULA_KEY, GetEventHandlerKeyByName(handlerSearchDisplayName));
                }
                // check if key and no values
                if (handlerSearchKey != 0 && handlerSearchDisplayName.Length == 0)
                {
                    // A key whose box was emptied is dropped, so clearing the text removes the
                    // formula. For example, key 42 with a blank box is saved as 0.
                    SaveStateValue(_STATE_SEARCH_FORMULA_KEY,0);
                }
                // check if no key and values
                if (handlerAddKey == 0 && handlerAddDisplayName.Length > 0)
                {
                    SaveStateValue(_STATE_ADD_FORMULA_KEY, GetEventHandlerKeyByName(handlerAddDisplayName));
                }
                // check if key and no values
                if (handlerAddKey != 0 && handlerAddDisplayName.Length == 0)
                {
                    // Same rule for the add formula: an emptied box stores 0.
                    SaveStateValue(_STATE_ADD_FORMULA_KEY, 0);
                }
                // check if no key and values
                if (handlerContainerSearchKey == 0 && handlerContainerSearchDisplayName.Length > 0)
                {
                    // Same lookup for the container search formula.
                    SaveStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY, GetEventHandlerKeyByName(handlerContainerSearchDisplayName));
                }
                // check if key and no values
                if (handlerContainerSearchKey != 0 && handlerContainerSearchDisplayName.Length == 0)
                {
                    SaveStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY, 0);
                }
                // Validate against business rules
                rslt = Validate();
                // Validate's result replaces the earlier Success. The configuration is written
                // only when that result is a success.
                if (rslt.IsSuccess)
                {
                    // The name the screen was opened with identifies the entry to update, even
                    // after the user renames it. For a screen opened without a key this is null.
                    string oldProviderName = (string)GetStateValue(_STATE_VALUE_PROVIDER_KEY);
                    // re-read our values from state (added with new id's)
                    handlerSearchKey = (int)GetStateValue(_STATE_SEARCH_FORMULA_KEY);
                    handlerAddKey = (int)GetStateValue(_STATE_ADD_FORMULA_KEY);
                    handlerContainerSearchKey = (int)GetStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY);

                    // When key value is present should update this object
                    DocumentProvidersConfig _DocumentProviders = ServerApplication.DocumentProviders.CreateWritableClone();

                    // get the item from list, and set new values to commit
                    foreach (DocumentProviderElement documentProvider in _DocumentProviders.Config.List.DocumentProviders)
                    {
                        // Only entries of Type "EDMS" with the original name are updated. Every
                        // such entry gets the same values, and if none matches, the clone is saved
                        // as it was.
                        if (documentProvider.Type=="EDMS" && documentProvider.Name==oldProviderName)
                        {
                            documentProvider.Name = providerName;
                            documentProvider.AssemblyLocation = assemblyPath;
                            documentProvider.ProviderFullClassName = selectedClassName;
                            documentProvider.SearchFormulaKey = handlerSearchKey;
                            documentProvider.AddFormulaKey = handlerAddKey;
                            documentProvider.AddContainerSearchFormulaKey = handlerContainerSearchKey;
                        }
                    }

                    // Persists the clone with a fixed note. The list kept in state is not
                    // refreshed by this.
                    _DocumentProviders.Save(String.Format("Saved using the EDMS Configuration Editor"));

                    // Close this window
                    rslt += CloseView();
                }
            }
            catch (FileNotFoundException fx)
            {
                // Here exceptions are added to the result with +=, unlike OnAssemblyPathChanged,
                // which replaces it. A FileNotFoundException becomes an Error.
                rslt += new Result(0, ResultSeverity.Error, fx.Message);
            }
            catch (Exception ex)
            {
                // Any other exception, including one raised while loading types in Validate,
                // becomes a Critical result. The view is then left open.
                rslt += new Result(0, ResultSeverity.Critical, ex.Message);
            }
            return rslt;
        }




        #region selectEvents
        /// <summary>
        /// Select from the Event Formula Popup Manager
        /// </summary>
        /// <param name="BusinessObjectMoniker"></param>
        /// <param name="MethodSignature"></param>
        /// <param name="ScreenTitle"></param>
        /// <param name="oDelegate"></param>
        /// <returns></returns>
        public Result SelectEventKey(string BusinessObjectMoniker, string MethodSignature, string ScreenTitle, Welririx.UI.Web.Events.EventDelegate oDelegate)
        {
            // our arguments :
            //	(1)  bool - IsComponentContextKey
            //	(2)	 string - BusinessObjectMoniker or ComponentContextKey(id)
            //	(3)  string - Method Signature
            //  (4)	 	int - EventType enum Parameter Key
            //  (5)	 string - Screen Title
            //	(6)  int -	Left
            //	(7)  int -	Top
            //	(8)  int - Height
            return CallChildApplet("Welririx.EventMaintenance.FormulaPopupApplet",
                                                        oDelegate,
                                                        true,
                                                        BusinessObjectMoniker,
                                                        MethodSignature,
                                                        -1,                         // Event Type Key not selectable
                                                        ScreenTitle,
                                                        0,
                                                        0,
                                                        0);
        }
        #endregion selectEvents

        #endregion public methods

        #region private methods
        /// <summary>
        /// Check we have unique names etc
        /// </summary>
        /// <returns></returns>
        private Result Validate()
        {
            // The checks run in a fixed order, and each one runs only while the result is still a
            // success. Only the first failure is reported.
            Result result = Result.Success;
            // Names are checked against the snapshot saved by InitView, not against a fresh read
            // of the server configuration.
            DocumentProvidersConfig providers = GetStateValue(_STATE_VALUE_PROVIDERS) as DocumentProvidersConfig;
            string assemblyPath = null;
            // Run field validators first
            if (!ValidatePageControls())
            {
                // Control validators are checked first. If they fail, no later check runs.
                result += new Result(0, ResultSeverity.Error, String.Format("Enter control data"));
            }

            // Validate Provider Name (unique) 
            if (result.IsSuccess)
            {
                String ebProviderName = GetDecoratedName(_CONTROL_EDITBOX_PROVIDER_NAME);
                if (ebProviderName == null)
                {
                    // A missing name control stops the remaining checks.
                    result += new Result(0, ResultSeverity.Error, String.Format("Cannot find Provider Name editbox control."));
                }
                if (result.IsSuccess)
                {
                    // Get value from control
                    string providerName = (string)GetControlValue(ebProviderName);
                    string oldProviderName = (string)GetStateValue(_STATE_VALUE_PROVIDER_KEY);
                    // Uniqueness is checked only when the name differs from the one the screen
                    // opened with, so an unchanged name never clashes with itself. A screen opened
                    // with a null key checks every entered name.
                    if (providerName != oldProviderName)
                    {
                        // check the name isn't already used by another provider
                        foreach (DocumentProviderElement Provider in providers.Config.List.DocumentProviders)
                        {
                            // Provider already exists
                            if (Provider.Name == providerName)
                            {
                                // The message depends on the Type of the clashing entry, but both
                                // cases are errors. The break stops at the first clash.
                                if (Provider.Type == "EDMS")
                                {
                                    result += new Result(0, ResultSeverity.Error, String.Format("An EDMS Provider with the name '{0}' already exists. Use another Provider Name.", providerName));
                                }
                                else
                                {
                                    result += new Result(0, ResultSeverity.Error, String.Format("A non-EDMS Provider with the name '{0}' already exists. Use another Provider Name.", providerName));
                                }
                                break;
                            }
                        }
                        if (result.IsSuccess)
                        {
                            // also check not our special file attachment provider
                            if (providerName == "Fileserver Provider")
                            {
                                // This reserved name is refused, but only when the name was
                                // changed.
                                result += new Result(0, ResultSeverity.Error, String.Format("Provider Name cannot be 'Fileserver Provider' as this is provider used for file attachments. Use another Provider Name."));
                            }
                        }
                    }
                }
            }
            // Validate Assembly path and Class sections
            if (result.IsSuccess)
            {
                // get Assembly Path control
                String ebAssemblyName = GetDecoratedName(_CONTROL_EDITBOX_ASSEMBLY_PATH);
                if (ebAssemblyName == null)
                {
                    // A missing assembly control stops the remaining checks.
                    result += new Result(0, ResultSeverity.Error, String.Format("Cannot find Assembly Path editbox control."));
                }
                // Validate file exists,
                if (result.IsSuccess)
                {
                    assemblyPath = (string)GetControlValue(ebAssemblyName);
                    // An empty path passes. A non-empty path must name an existing file.
                    if (assemblyPath != null && assemblyPath.Length > 0 && !File.Exists(assemblyPath))
                    {
                        result += new Result(0, ResultSeverity.Error, String.Format("Assembly File '{0}' does not exist. Make sure the path and filename is correct.", assemblyPath));
                    }
                }

                // Validate file has classes who support interface
                if (result.IsSuccess)
                {
                    // With no path, the class checks are skipped, so a provider may be saved
                    // without an assembly.
                    if (assemblyPath != null && assemblyPath.Length > 0)
                    {
                        SortedDictionary<string, Type> availableClasses = GetAvailableClasses(assemblyPath);
                        if (availableClasses == null || availableClasses.Count == 0)
                        {
                            // A file is rejected when none of its types implements an interface
                            // named IEDMSProvider.
                            result += new Result(0, ResultSeverity.Error, String.Format("Assembly File '{0}' does not contain any usable Classes to utilise EDMS functions. Select a valid Assembly Path.", assemblyPath));
                        }

                        // Selected class does not exist, should have been selected on valid path
                        if (result.IsSuccess)
                        {
                            // Get our class name
                            bool foundClassName = false;
                            // The assembly is loaded again and all of its types are searched, not
                            // only the provider ones. Any type whose full name equals the
                            // selection passes this check.
                            Assembly asm = Assembly.LoadFile(assemblyPath);
                            // Get control values
                            String ddClassNameName = GetDecoratedName(_CONTROL_DROPDOWN_CLASS_NAME);
                            if (ddClassNameName == null)
                            {
                                result += new Result(0, ResultSeverity.Error, String.Format("Cannot find Class Name dropdownbox control."));
                            }
                            if (result.IsSuccess)
                            {
                                string selectedClassName = (string)GetControlValue(ddClassNameName);
                                // An empty class selection is not reported as an error here.
                                if (selectedClassName != null && selectedClassName.Length > 0)
                                {
                                    foreach (Type type in asm.GetTypes())
                                    {
                                        if (type.FullName == selectedClassName)
                                        {
                                            foundClassName = true;
                                            break;
                                        }
                                    }
                                    if (!foundClassName)
                                    {
                                        // For example, if the dropdown value was kept while the
                                        // assembly changed, a name not found in the new file fails
                                        // here.
                                        result += new Result(0, ResultSeverity.Error, String.Format("The class name {0} does not exist in the Assembly {1}", selectedClassName, assemblyPath));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Validate Add Event Handler against Real Event
            if (result.IsSuccess)
            {
                // The three formula checks follow in order: add, search, container search. A
                // non-zero key in state is trusted without a lookup.
                String ebAddFormulaName = GetDecoratedName(_CONTROL_EDITBOX_ADD_FORMULA);
                if (ebAddFormulaName == null)
                {
                    result += new Result(0, ResultSeverity.Error, String.Format("Cannot find Add Formula editbox control."));
                }
                if (result.IsSuccess)
                {
                    string handlerDisplayName = (string)GetControlValue(ebAddFormulaName);
                    if (handlerDisplayName != null && handlerDisplayName.Length > 0)
                    {
                        int handlerKey = (int)GetStateValue(_STATE_ADD_FORMULA_KEY);
                        // A typed name with key 0 is looked up. A result of 0 means no handler has
                        // that name.
                        if (handlerKey == 0)
                        {
                            handlerKey = GetEventHandlerKeyByName(handlerDisplayName);
                            if (handlerKey == 0)
                            {
                                result += new Result(0, ResultSeverity.Error, String.Format("Add Formula '{0}' does not exist. Use popup button to select valid formula.", handlerDisplayName));
                            }
                            else
                            {
                                // The key that was found is saved in state, where OnSave re-reads
                                // it after validation.
                                this.SaveStateValue(_STATE_ADD_FORMULA_KEY, handlerKey);
                            }
                        }
                    }
                }
            }
            // Validate Search Event Handler against Real Event
            if (result.IsSuccess)
            {
                String ebSearchFormulaName = GetDecoratedName(_CONTROL_EDITBOX_SEARCH_FORMULA);
                if (ebSearchFormulaName == null)
                {
                    result += new Result(0, ResultSeverity.Error, String.Format("Cannot find Search Formula editbox control."));
                }
                if (result.IsSuccess)
                {
                    string handlerDisplayName = (string)GetControlValue(ebSearchFormulaName);
                    if (handlerDisplayName != null && handlerDisplayName.Length > 0)
                    {
                        // Same rule as for the add formula: only a zero key triggers a lookup by
                        // name.
                        int handlerKey = (int)GetStateValue(_STATE_SEARCH_FORMULA_KEY);
                        if (handlerKey == 0)
                        {
                            handlerKey = GetEventHandlerKeyByName(handlerDisplayName);
                            if (handlerKey == 0)
                            {
                                result += new Result(0, ResultSeverity.Error, String.Format("Search Formula '{0}' does not exist. Use popup button to select valid formula.", handlerDisplayName));
                            }
                            else
                            {
                                // Stored for OnSave to re-read.
                                this.SaveStateValue(_STATE_SEARCH_FORMULA_KEY, handlerKey);
                            }
                        }
                    }
                }
            }
            // Validate Container Search Event Handler against Real Event
            if (result.IsSuccess)
            {
                String ebContainerSearchFormulaName = GetDecoratedName(_CONTROL_EDITBOX_CONTAINER_SEARCH_FORMULA);
                if (ebContainerSearchFormulaName == null)
                {
                    result += new Result(0, ResultSeverity.Error, String.Format("Cannot find ContainerSearch Formula editbox control."));
                }
                if (result.IsSuccess)
                {
                    string handlerDisplayName = (string)GetControlValue(ebContainerSearchFormulaName);
                    if (handlerDisplayName != null && handlerDisplayName.Length > 0)
                    {
                        // Same rule for the container search formula.
                        int handlerKey = (int)GetStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY);
                        if (handlerKey == 0)
                        {
                            handlerKey = GetEventHandlerKeyByName(handlerDisplayName);
                            if (handlerKey == 0)
                            {
                                result += new Result(0, ResultSeverity.Error, String.Format("Container Search Formula '{0}' does not exist. Use popup button to select valid formula.", handlerDisplayName));
                            }
                            else
                            {
                                // Stored for OnSave to re-read.
                                this.SaveStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY, handlerKey);
                            }
                        }
                    }
                }
            }
            // Errors are added only while the result is a success, so the returned result holds at
            // most one error.
            return result;
        }

        /// <summary>
        /// GEt Name from a Key
        /// </summary>
        /// <param name="EventKey"></param>
        /// <returns></returns>
        private string  GetEventHandlerNameByKey(int EventKey)
        {
            // Maps a handler key to its display name for InitialLoad. The result is null when the
            // component cannot be created or the load fails.
            Result rslt  = Result.Success;
            string handlerDisplayName = null;
            // A new EventHandler component is created for the current user on every call. Nothing
            // is cached between lookups.
            IEventHandler _eventHandler = (IEventHandler)ServerApplication.NewComponent("Welririx.Core.EventHandler", CurrentUser);
            
            if (_eventHandler != null)
            {
                // Loads by primary key. A key of 0, as for an unset formula, only yields a name if
                // such a record loads.
                _eventHandler.PrimaryKey = EventKey;
                rslt = _eventHandler.LoadByKey();
                if (rslt.IsSuccess)
                {
                    handlerDisplayName = _eventHandler.HandlerDisplayName;
                }
            }
            return handlerDisplayName;
        }

        /// <summary>
        /// Get Key from Name
        /// </summary>
        /// <param name="EventName"></param>
        /// <returns></returns>
        private int GetEventHandlerKeyByName(string EventName)
        {
            // Maps a typed display name to a handler key. 0 is returned when the component is
            // missing or the load fails, matching the 0 used in state for no key.
            Result rslt = Result.Success;
            int iKey = 0;
            IEventHandler _eventHandler = (IEventHandler)ServerApplication.NewComponent("Welririx.Core.EventHandler", CurrentUser);
            if (_eventHandler != null)
            {
                // The display name is set and LoadByID is called. The HandlerKey of the loaded
                // record is returned.
                _eventHandler.HandlerDisplayName = EventName;
                rslt = _eventHandler.LoadByID();
                if (rslt.IsSuccess)
                {
                    iKey = _eventHandler.HandlerKey;
                }
            }
            return iKey;
        }

        /// <summary>
        /// Use refection to get all possible Classes in an assembly (DLL) and return any that
        /// are an EDMSProvider type
        /// </summary>
        /// <param name="assemblyLocation"></param>
        /// <returns></returns>
        private SortedDictionary<string, Type> GetAvailableClasses(string assemblyLocation)
        {
            // Ordered by full name. LoadClassNames relies on this order for its list and its
            // sole-class selection.
            SortedDictionary<string, Type> result = new SortedDictionary<string, Type>();
            // Get our class name
            Assembly asm = Assembly.LoadFile(assemblyLocation);
            // GetTypes lists every type in the assembly and can throw when some of them cannot be
            // loaded. The callers' catch blocks turn such an exception into a result.
            Type[] types = asm.GetTypes();
            foreach (Type type in types)
            {
                // GetInterface with a plain name compares against the names of the interfaces a
                // type implements, including inherited ones, so the namespace of IEDMSProvider
                // plays no part.
                if (type.GetInterface("IEDMSProvider") != null)
                {
                    result.Add(type.FullName, type);
                }
            }
            // An assembly with no matching types gives an empty dictionary, never null.
            return result;
        }
        #endregion private methods
    }

    #endregion Applet
}
