/*
 * Drives a page for adding an EDMS document provider: InitView takes a document-provider
 * configuration, keeps it in applet state with name-keyed tables of its providers, and opens the
 * create page. Page events fill the class dropdown with the types in the chosen assembly that
 * implement IEDMSProvider. They also pick search, add and container-search formulas through a
 * popup applet whose callbacks store each formula key in state. OnSave reads the controls,
 * reconciles those keys with the typed formula names and runs ValidateAdd; only on success does it
 * add the provider to the stored configuration, save it and close the view with it.
 * CleanUpStateSettings drops the stored state.
 */
using Welririx.Core.ConfigurationNew;
using Welririx.Core.ConfigurationNew.Derived.DocumentProviders;
using Welririx.UI.Web.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Welririx.Core.Attachments
{
    /// <summary>
    /// EDMS Provider Create Applet
    /// </summary>
    public class EDMSProvider_CreateApplet : Welririx.UI.Web.ChildVisualApplet
    {
        #region default constructor
        //===========================================================================
        //
        public EDMSProvider_CreateApplet()
        {
        }
        #endregion

        #region defined constants
        //===========================================================================
        //
        private const string _CONTROL_DROPDOWN_CLASS_NAME = "DDClassName";
        /// <summary>
        /// Base names of the create page's controls; every read of a control value goes through
        /// GetDecoratedName to get the name the page actually uses.
        /// </summary>
        private const string _CONTROL_EDITBOX_ASSEMBLY_PATH = "EBAssemblyPath";
        private const string _CONTROL_EDITBOX_SEARCH_FORMULA = "EBSearchFormula";
        private const string _CONTROL_EDITBOX_ADD_FORMULA = "EBAddFormula";
        private const string _CONTROL_EDITBOX_CONTAINER_SEARCH_FORMULA = "EBContainerSearchFormula";
        private const string _CONTROL_EDITBOX_PROVIDER_NAME = "EBName";

        private const string _CONTROL_BUTTON_CHANGE = "ChangeNameButton";

        /// <summary>
        /// Page opened by InitView; its name is appended to the applet's PageUrl and PagePath.
        /// </summary>
        private const string _PAGE_CREATE = "EDMSProvider_Create.aspx";

        /// <summary>
        /// Keys of the applet state shared by InitView, the event handlers, ValidateAdd and OnSave;
        /// CleanUpStateSettings clears each of these six entries.
        /// </summary>
        private const string _STATE_ALL_PROVIDERS = "AllProviders";
        private const string _STATE_EDMS_PROVIDERS = "EDMSProviders";
        private const string _STATE_EDMS_CONFIG = "Config";
        private const string _STATE_ADD_FORMULA_KEY = "AddFormulaKey";
        private const string _STATE_SEARCH_FORMULA_KEY = "SearchFormulaKey";
        private const string _STATE_CONTAINER_SEARCH_FORMULA_KEY = "ContainerSearchFormulaKey";
        #endregion

        #region overrides and base methods
        //===========================================================================
        //
        protected override void CleanUpStateSettings()
        {
            // The base class cleans up first. The entries cleared below are exactly the ones
            // InitView stores, so a new state key added there must also be cleared here.
            base.CleanUpStateSettings();

            this.ClearStateValue(_STATE_ALL_PROVIDERS);
            this.ClearStateValue(_STATE_EDMS_CONFIG);
            this.ClearStateValue(_STATE_EDMS_PROVIDERS);
            this.ClearStateValue(_STATE_ADD_FORMULA_KEY);
            this.ClearStateValue(_STATE_SEARCH_FORMULA_KEY);
            this.ClearStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY);
        }

        /// <summary>
        /// Init default view of this applet
        /// </summary>
        /// <returns></returns>
        public override Result InitView()
        {
            Result _result = Result.Success;
            Hashtable configs = null;
            _result = base.InitView();
            // Passing a null configuration makes the overload take a writable clone from
            // ServerApplication.DocumentProviders; its Result is combined with the base one
            // through +=.
            _result += this.InitView(configs);
            return _result;
        }
        #endregion

        #region InitView methods
        //===========================================================================
        //
        public override Result InitView(object configs)
        {
            Result result = Result.Success;
            result = base.InitView();

            // A caller may hand in a DocumentProvidersConfig it already holds; any other non-null
            // type fails the cast with InvalidCastException. Null means start from a writable
            // clone of the server's provider configuration, and that object is the one OnSave
            // later adds to and saves.
            DocumentProvidersConfig Configs = null;
            if (configs == null)
            {
                Configs = ServerApplication.DocumentProviders.CreateWritableClone();
            }
            else
            {
                Configs = (DocumentProvidersConfig)configs;
            }
            // OnSave and ValidateAdd take the configuration back out of state under this key, so
            // it must be stored before either can run.
            this.SaveStateValue(_STATE_EDMS_CONFIG, Configs);

            Hashtable edmsProviders = new Hashtable();

            // Provider names become Hashtable keys, so two providers with the same name make Add
            // throw ArgumentException here and in the loop below.
            foreach (DocumentProviderElement Provider in Configs.Config.List.DocumentProviders)
            {
                if (Provider.Type == "EDMS")
                {
                    edmsProviders.Add(Provider.Name, Provider);
                }
            }
            // The EDMS-only table is stored beside the full table; OnSave adds the new provider to
            // both.
            this.SaveStateValue(_STATE_EDMS_PROVIDERS, edmsProviders);
            // Zero in a formula-key entry means no formula has been picked through the popup;
            // OnSave and ValidateAdd then try to resolve the typed name instead.
            this.SaveStateValue(_STATE_ADD_FORMULA_KEY,0);
            this.SaveStateValue(_STATE_SEARCH_FORMULA_KEY, 0);
            this.SaveStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY, 0);

            // Unlike the EDMS table, this one holds every provider whatever its Type.
            Hashtable allProviders = new Hashtable();

            foreach (DocumentProviderElement Provider in Configs.Config.List.DocumentProviders)
            {
                allProviders.Add(Provider.Name, Provider);
            }
            this.SaveStateValue(_STATE_ALL_PROVIDERS, allProviders);

            // The create page opens in a new window under this applet's page path; the remaining
            // methods react to events raised from that page.
            result = this.OpenWindow(this.PageUrl + this.PagePath + "/" + _PAGE_CREATE, 640, 366);
            return result;
        }
        #endregion

        #region loading
        //===========================================================================
        //
        protected override Result InitialLoad()
        {
            return base.InitialLoad();
        }
        #endregion

        /// <summary>
        /// Handles an edit of the assembly path box by re-running the dropdown refresh with the
        /// typed path. A FileNotFoundException raised while loading the assembly becomes an Error
        /// result; anything else, such as a file that is not a valid assembly, becomes Fatal.
        /// </summary>
        public Result OnAssemblyPathChanged()
        {
            Result result = Result.Success;
            try
            {
                string ctrlName = GetDecoratedName(_CONTROL_EDITBOX_ASSEMBLY_PATH);
                string assemblyPath = (string)this.GetControlValue(ctrlName);
                this.OnAssemblyPathChanged(assemblyPath,false,null);
               }
            catch (System.IO.FileNotFoundException ex)
            {
                 result = new Result(0, ResultSeverity.Error, ex.Message);
            }
            catch (Exception ex)
            {
                result = new Result(0, ResultSeverity.Fatal, ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Rebuilds the class dropdown for the given path by queuing page commands. A clear is
        /// queued first, so classes from a previously entered assembly never remain, then one entry
        /// per matching type. When the path does not name an existing file, only the clear is sent
        /// and the dropdown stays empty.
        /// </summary>
        public void OnAssemblyPathChanged(string assemblyPath,bool IsInitialLoad,DocumentProviderElement selectedProvider)
        {

            //Clear existing Class Names and the current Class
            string ctrlName = GetDecoratedName(_CONTROL_DROPDOWN_CLASS_NAME);
            this.Page.AddCommand(new Welririx.UI.Web.Controls.CmdClearDropDownBox(ctrlName));

             if(IsInitialLoad)
            {
                Welririx.UI.Web.Controls.DropDownBox ddBox = (Welririx.UI.Web.Controls.DropDownBox)this.FindControl(ctrlName);
            }

            if (File.Exists(assemblyPath))
            {

                // Get available classes
                SortedDictionary<string, Type> availableClasses = GetAvailableClasses(assemblyPath);

                Welririx.UI.Web.Controls.CmdAddDropDownSelection addDocumentOption;
                foreach (Type t in availableClasses.Values)
                {
                    // Value and text are both the type's FullName. OnSave stores the selected
                    // value as ProviderFullClassName, and ValidateAdd compares it with
                    // Type.FullName, so both must use the same form.
                    addDocumentOption = new Welririx.UI.Web.Controls.CmdAddDropDownSelection(ctrlName, t.FullName,t.FullName);
                    this.Page.AddCommand(addDocumentOption);
                }

            }

        }

        /// <summary>
        /// Reads the current class selection. Any exception while reading it is returned as a Fatal
        /// result; otherwise the result is Success.
        /// </summary>
        public Result OnClassNameSelected()
        {
            Result result = Result.Success;
            try
            {
                string ctrlName = GetDecoratedName(_CONTROL_DROPDOWN_CLASS_NAME);
                string className = (string)this.GetControlValue(ctrlName);
            }
            catch (Exception ex)
            {
                result = new Result(0, ResultSeverity.Fatal, ex.Message);
            }
            return result;
        }


        /// <summary>
        /// Opens the formula popup for Attachment's DocumentSearch signature; when the popup
        /// closes, SearchFormulaPopupClosed receives the picked key and display name. Only failures
        /// while opening the popup are caught here.
        /// </summary>
        public Result OnSearchFormulaSelect()
        {
            Result _result = Result.Success;

            try
            {
                _result += this.SelectEventKey("Welririx.Core.Attachments.Attachment", "DocumentSearch", "Document Search Formula", new EventDelegate(this.SearchFormulaPopupClosed));
            }
            catch (System.Exception ex)
            {
                _result += new Result(0, ResultSeverity.Fatal, ex.Message, ex);
            }
            return _result;
        }


        /// <summary>
        /// Callback from the formula popup: val[0] must be the integer handler key and val[1] its
        /// display name. An empty array leaves state and the edit box unchanged. A single value, or
        /// values of other types, throw and come back as Fatal. The stored key lets OnSave and
        /// ValidateAdd skip looking the name up.
        /// </summary>
        public Result SearchFormulaPopupClosed(params object[] val)
        {
            Result _result = Result.Success;

            try
            {
                if (val.Length > 0)
                {
                    int key = (int)val[0];
                    this.SaveStateValue(_STATE_SEARCH_FORMULA_KEY, key);

                    string name = (string)val[1];
                    this.SetControlValue(_CONTROL_EDITBOX_SEARCH_FORMULA, name);
                }
            }
            catch (System.Exception ex)
            {
                _result += new Result(0, ResultSeverity.Fatal, ex.Message, ex);
            }
            return _result;
        }

        /// <summary>
        /// Raised when the user types in the search formula box. Resetting the key to 0 marks the
        /// text as unverified, so OnSave and ValidateAdd look the typed name up rather than keep a
        /// key picked earlier for a different name.
        /// </summary>
        public Result OnSearchFormulaChanged()
        {
            Result _result = Result.Success;
            this.SaveStateValue(_STATE_SEARCH_FORMULA_KEY, 0);
            return _result;
        }

        /// <summary>
        /// Same flow as the search formula, for Attachment's DocumentAdd signature;
        /// AddFormulaPopupClosed receives the result.
        /// </summary>
        public Result OnAddFormulaSelect()
        {
            Result _result = Result.Success;

            try
            {
                _result += this.SelectEventKey("Welririx.Core.Attachments.Attachment", "DocumentAdd", "Document Add Formula", new EventDelegate(this.AddFormulaPopupClosed));
            }
            catch (System.Exception ex)
            {
                _result += new Result(0, ResultSeverity.Fatal, ex.Message, ex);
            }
            return _result;
        }


        /// <summary>
        /// Stores the add formula key from val[0] and shows val[1] in its edit box; the same array
        /// rules as SearchFormulaPopupClosed apply.
        /// </summary>
        public Result AddFormulaPopupClosed(params object[] val)
        {
            Result _result = Result.Success;

            try
            {
                if (val.Length > 0)
                {
                    int key = (int)val[0];
                    this.SaveStateValue(_STATE_ADD_FORMULA_KEY, key);

                    string name = (string)val[1];
                    this.SetControlValue(_CONTROL_EDITBOX_ADD_FORMULA, name);
                }
            }
            catch (System.Exception ex)
            {
                _result += new Result(0, ResultSeverity.Fatal, ex.Message, ex);
            }
            return _result;
        }

        /// <summary>
        /// Typing in the add formula box clears its key for the same reason as
        /// OnSearchFormulaChanged.
        /// </summary>
        public Result OnAddFormulaChanged()
        {
            Result _result = Result.Success;
            this.SaveStateValue(_STATE_ADD_FORMULA_KEY, 0);
            return _result;
        }


        /// <summary>
        /// Uses the DocumentAddContainerSearch signature; ContainerSearchFormulaSelectClosed stores
        /// the outcome under the container-search key.
        /// </summary>
        public Result OnContainerSearchFormulaSelect()
        {
            Result _result = Result.Success;

            try
            {
                _result += this.SelectEventKey("Welririx.Core.Attachments.Attachment", "DocumentAddContainerSearch", "Container Search Formula", new EventDelegate(this.ContainerSearchFormulaSelectClosed));
            }
            catch (System.Exception ex)
            {
                _result += new Result(0, ResultSeverity.Fatal, ex.Message, ex);
            }
            return _result;
        }


        /// <summary>
        /// Same array rules as the other popup callbacks, writing the container-search key and edit
        /// box.
        /// </summary>
        public Result ContainerSearchFormulaSelectClosed(params object[] val)
        {
            Result _result = Result.Success;

            try
            {
                if (val.Length > 0)
                {
                    int key = (int)val[0];
                    this.SaveStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY, key);

                    string name = (string)val[1];
                    this.SetControlValue(_CONTROL_EDITBOX_CONTAINER_SEARCH_FORMULA, name);
                }
            }
            catch (System.Exception ex)
            {
                _result += new Result(0, ResultSeverity.Fatal, ex.Message, ex);
            }
            return _result;
        }

        /// <summary>
        /// Typing invalidates any container-search key picked earlier through the popup.
        /// </summary>
        public Result OnContainerSearchFormulaChanged()
        {
            Result _result = Result.Success;
            this.SaveStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY, 0);
            return _result;
        }

        


        #region Save methods
        //===========================================================================
        // Save EDMS Provider
        //
        public Result OnSave()
        {
            Result result = Result.Success;

            try
            {
                // Control values are read first. The three formula boxes go through
                // Convert.ToString, so a null value becomes an empty string and the Length checks
                // below cannot meet null.
                string ctrlName = GetDecoratedName(_CONTROL_EDITBOX_PROVIDER_NAME);
                string providerName = (string)this.GetControlValue(ctrlName);

                ctrlName = GetDecoratedName(_CONTROL_EDITBOX_ASSEMBLY_PATH);
                string assemblyPath = (string)this.GetControlValue(ctrlName);


                ctrlName = GetDecoratedName(_CONTROL_DROPDOWN_CLASS_NAME);
                string className = (string)this.GetControlValue(ctrlName);


                ctrlName = GetDecoratedName(_CONTROL_EDITBOX_SEARCH_FORMULA);
                string searchFormula = Convert.ToString(this.GetControlValue(ctrlName));
                // The unboxing casts expect the int that InitView or a popup callback stored; a
                // missing entry would throw and be reported as Fatal.
                int searchFormulaKey = (int)this.GetStateValue(_STATE_SEARCH_FORMULA_KEY);

                ctrlName = GetDecoratedName(_CONTROL_EDITBOX_ADD_FORMULA);
                string addFormula = Convert.ToString(this.GetControlValue(ctrlName));
                int addFormulaKey = (int)this.GetStateValue(_STATE_ADD_FORMULA_KEY);


                ctrlName = GetDecoratedName(_CONTROL_EDITBOX_CONTAINER_SEARCH_FORMULA);
                string ContainerSearchFormula = Convert.ToString(this.GetControlValue(ctrlName));
                int ContainerSearchFormulaKey = (int)this.GetStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY);

                // Reconciles each key with its text. Example: 'Doc Search' typed by hand leaves
                // the key at 0, so the key is looked up by display name and stored, and it stays 0
                // if no handler has that name. A key of 57 with the box emptied is reset to 0, so
                // no formula is saved. A set key with non-empty text is kept as picked.
                if (searchFormulaKey == 0 && searchFormula.Length > 0)
                {
                    this.SaveStateValue(_STATE_SEARCH_FORMULA_KEY, this.GetEventHandlerKeyByName(searchFormula));
                }
                if (searchFormulaKey != 0 && searchFormula.Length == 0)
                {
                    this.SaveStateValue(_STATE_SEARCH_FORMULA_KEY, 0);
                }
                if (addFormulaKey == 0 && addFormula.Length > 0)
                {
                    this.SaveStateValue(_STATE_ADD_FORMULA_KEY, this.GetEventHandlerKeyByName(addFormula));
                }
                if (addFormulaKey != 0 && addFormula.Length == 0)
                {
                    this.SaveStateValue(_STATE_ADD_FORMULA_KEY, 0);
                }
                if (ContainerSearchFormulaKey == 0 && ContainerSearchFormula.Length > 0)
                {
                    this.SaveStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY, this.GetEventHandlerKeyByName(ContainerSearchFormula));
                }
                if (ContainerSearchFormulaKey != 0 && ContainerSearchFormula.Length == 0)
                {
                    this.SaveStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY, 0);
                }

                //Validate provider
                result = this.ValidateAdd();
                // ValidateAdd stops at its first failure and leaves the configuration untouched,
                // so nothing is added or saved unless every check passes.
                if (result.IsSuccess)
                {
                    Hashtable allProviders = this.GetStateValue(_STATE_ALL_PROVIDERS) as Hashtable;
                    Hashtable edmsProviders = this.GetStateValue(_STATE_EDMS_PROVIDERS) as Hashtable;

                    // ValidateAdd may store newly resolved formula keys, so the keys are read
                    // again from state rather than reused from the locals above.
                    searchFormulaKey = (int)this.GetStateValue(_STATE_SEARCH_FORMULA_KEY);
                    addFormulaKey = (int)this.GetStateValue(_STATE_ADD_FORMULA_KEY);
                    ContainerSearchFormulaKey = (int)this.GetStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY);

                    DocumentProvidersConfig Configs = (DocumentProvidersConfig)this.GetStateValue(_STATE_EDMS_CONFIG);
                    // The provider element is created in the stored configuration under the typed
                    // name. If Add returns null, nothing is saved and the view stays open with the
                    // Success result from validation.
                    DocumentProviderElement Provider = Configs.Config.List.Add(providerName);

                    if (Provider != null)
                    {
                        Provider.Type = "EDMS";
                        Provider.Name = providerName;
                        Provider.AssemblyLocation = assemblyPath;
                        Provider.ProviderFullClassName = className;
                        Provider.SearchFormulaKey = searchFormulaKey;
                        Provider.AddFormulaKey = addFormulaKey;
                        Provider.AddContainerSearchFormulaKey = ContainerSearchFormulaKey;

                        // The state tables are kept in step with the configuration. ValidateAdd
                        // has already rejected a name present in the configuration, which keeps
                        // these Adds clear of keys loaded in InitView.
                        allProviders.Add(Provider.Name, Provider);
                        edmsProviders.Add(Provider.Name, Provider);

                        // save configs
                        Configs.Save(string.Format("Saved using the EDMS Configuration Editor"));

                        // close this view with success
                        result += this.CloseView(Configs);
                    }
                }
            }
            catch (System.IO.FileNotFoundException ex)
            {
                // Exceptions from reading controls, loading the assembly during validation, or
                // saving end up in these handlers; only a missing file is reported as Error rather
                // than Fatal.
                result = new Result(0, ResultSeverity.Error, ex.Message);
            }
            catch (Exception ex)
            {
                result = new Result(0, ResultSeverity.Fatal, ex.Message);
            }
            return result;
        }

        #endregion

        #region validation
        //===========================================================================
        // Validate to add a new provider
        //
        public Result SelectEventKey(string BusinessObjectMoniker,string MethodSignature,string ScreenTitle, EventDelegate oDelegate)
        {
            // Launches the formula popup as a child applet, and the delegate is called back when
            // it closes with the picked formula. The moniker, method signature and title vary per
            // formula kind; the remaining arguments are the same for all three callers.
            return this.CallChildApplet("Welririx.EventMaintenance.FormulaPopupApplet", oDelegate, true, BusinessObjectMoniker, MethodSignature, -1, ScreenTitle, 0, 0, 0);
        }
        /// <summary>
        /// Checks the entered data in a fixed order: page controls, provider name uniqueness, the
        /// reserved name, the assembly file, its provider classes and the chosen class, then the
        /// add, search and container-search formulas. Each later stage runs only while the result
        /// is still a success, so at most one error is reported. An empty assembly path, class name
        /// or formula passes.
        /// </summary>
        private Result ValidateAdd()
        {
            Result result = Result.Success;
            DocumentProvidersConfig Configs = this.GetStateValue(_STATE_EDMS_CONFIG) as DocumentProvidersConfig;
            string assemblyPath = null;
            string className;


            if (!this.ValidatePageControls())
            {
                result += new Result(0, ResultSeverity.Error, string.Format("Enter control data"));
            }
            if (result.IsSuccess)
            {
                string ctrlName = GetDecoratedName(_CONTROL_EDITBOX_PROVIDER_NAME);
                // A null from GetDecoratedName is treated as a missing control; the same guard
                // repeats for each control below.
                if (ctrlName == null)
                {
                    result += new Result(0, ResultSeverity.Error, string.Format("Cannot find Provider Name editbox control."));
                }
                if (result.IsSuccess)
                {

                    string providerName = (string)this.GetControlValue(ctrlName);

                    // check if it already exists
                    foreach (DocumentProviderElement Provider in Configs.Config.List.DocumentProviders)
                    {
                        if (Provider.Name == providerName)
                        {
                            if (Provider.Type == "EDMS")
                            {
                                result += new Result(0, ResultSeverity.Error, string.Format("An EDMS Provider with the name '{0}' already exists. Use another Provider Name.", providerName));
                                break;
                            }
                            else
                            {
                                result += new Result(0, ResultSeverity.Error, string.Format("A non-EDMS Provider with the name '{0}' already exists. Use another Provider Name.", providerName));
                                break;
                            }
                        }
                    }

                    // check that its is not named 'Fileserver Provider'
                    if (result.IsSuccess)
                    {
                        // The reserved name is checked only after uniqueness passes, so it is
                        // rejected even when no provider with that name is configured.
                        if (providerName == "Fileserver Provider")
                        {
                            result += new Result(0, ResultSeverity.Error, string.Format("Provider Name cannot be 'Fileserver Provider' as this is provider used for file attachments. Use another Provider Name."));
                        }
                    }
                }
            }

            if (result.IsSuccess)
            {
                string ctrlName = GetDecoratedName(_CONTROL_EDITBOX_ASSEMBLY_PATH);
                if (ctrlName == null)
                {
                    result += new Result(0, ResultSeverity.Error, string.Format("Cannot find Assembly Path editbox control."));
                }
                if (result.IsSuccess)
                {
                    assemblyPath = (string)this.GetControlValue(ctrlName);
                    // A null or empty path skips the existence check and also the class checks
                    // that follow.
                    if (assemblyPath != null && assemblyPath.Length > 0)
                    {
                        if (!File.Exists(assemblyPath))
                        {
                            result += new Result(0, ResultSeverity.Error, string.Format("Assembly File '{0}' does not exist. Make sure the path and filename is correct.", assemblyPath));
                        }
                    }
                }
            }

            if (result.IsSuccess && assemblyPath != null && assemblyPath.Length > 0)
            {
                // The assembly must contain at least one IEDMSProvider type; otherwise no class
                // could be chosen from it.
                SortedDictionary<string, Type> availableClasses = GetAvailableClasses(assemblyPath);
                if (availableClasses == null || availableClasses.Count == 0)
                {
                    result += new Result(0, ResultSeverity.Error, string.Format("Assembly File '{0}' does not contain any usable Classes to utilise EDMS functions. Select a valid Assembly Path.", assemblyPath));
                }
                if (result.IsSuccess)
                {
                    bool foundClassName = false;
                    // The chosen class is matched against every type in the assembly, not only
                    // those offered in the dropdown, so any type whose full name matches passes
                    // this check.
                    Assembly TheAssembly = Assembly.LoadFile(assemblyPath);
                    string ctrlName = GetDecoratedName(_CONTROL_DROPDOWN_CLASS_NAME);
                    if (ctrlName == null)
                    {
                        result += new Result(0, ResultSeverity.Error, string.Format("Cannot find Class Name dropdownbox control."));
                    }
                    if (result.IsSuccess)
                    {
                        className = (string)this.GetControlValue(ctrlName);

                        // An empty class name skips the match and passes.
                        if (className != null && className.Length > 0)
                        {
                            foreach (Type t in TheAssembly.GetTypes())
                            {
                                if (t.FullName == className)
                                {
                                    foundClassName = true;
                                    break;
                                }
                            }

                            if (!foundClassName)
                            {
                                result += new Result(0, ResultSeverity.Error, string.Format("The class name {0} does not exist in the Assembly {1}", className, assemblyPath));
                            }
                        }
                    }
                }
            }


            if (result.IsSuccess)
            {
                string ctrlName = GetDecoratedName(_CONTROL_EDITBOX_ADD_FORMULA);
                if (ctrlName == null)
                {
                    result += new Result(0, ResultSeverity.Error, string.Format("Cannot find Add Formula editbox control."));
                }
                if (result.IsSuccess)
                {
                    string addFormula = (string)this.GetControlValue(ctrlName);

                    // if its not empty see if it exists
                    if (addFormula != null && addFormula.Length > 0)
                    {
                        // A non-zero key means the formula came from the popup and is accepted
                        // without a lookup. Only a hand-typed name with key 0 is looked up, and
                        // the key found is stored so OnSave writes it. Example: 'Add Doc'
                        // resolving to 12 stores 12; resolving to 0 fails validation.
                        int AddFormulaKey = (int)this.GetStateValue(_STATE_ADD_FORMULA_KEY);
                        if (AddFormulaKey == 0)
                        {
                            AddFormulaKey = GetEventHandlerKeyByName(addFormula);
                            if (AddFormulaKey == 0)
                            {
                                result += new Result(0, ResultSeverity.Error, string.Format("Add Formula '{0}' does not exist. Use popup button to select valid formula.", addFormula));
                            }
                            else
                            {
                                this.SaveStateValue(_STATE_ADD_FORMULA_KEY, AddFormulaKey);
                            }
                        }
                    }
                }
            }

            if (result.IsSuccess)
            {
                string ctrlName = GetDecoratedName(_CONTROL_EDITBOX_SEARCH_FORMULA);
                if (ctrlName == null)
                {
                    result += new Result(0, ResultSeverity.Error, string.Format("Cannot find Search Formula editbox control."));
                }
                if (result.IsSuccess)
                {
                    string searchFormula = (string)this.GetControlValue(ctrlName);

                    // if its not empty see if it exists
                    if (searchFormula != null && searchFormula.Length > 0)
                    {
                        // Same resolution rule as the add formula, using the search formula key.
                        int SearchFormulaKey = (int)this.GetStateValue(_STATE_SEARCH_FORMULA_KEY);
                            if (SearchFormulaKey == 0)
                            {
                            SearchFormulaKey = GetEventHandlerKeyByName(searchFormula);
                            if ( SearchFormulaKey == 0)
                                {
                                result += new Result(0, ResultSeverity.Error, string.Format("Search Formula '{0}' does not exist. Use popup button to select valid formula.", searchFormula));
                                }
                            else
                                {
                                this.SaveStateValue(_STATE_SEARCH_FORMULA_KEY, SearchFormulaKey);
                                }
                        }
                    }
                }
            }

            if (result.IsSuccess)
            {
                string ctrlName = GetDecoratedName(_CONTROL_EDITBOX_CONTAINER_SEARCH_FORMULA);
                if (ctrlName == null)
                {
                    result += new Result(0, ResultSeverity.Error, string.Format("Cannot find ContainerSearch Formula editbox control."));
                }
                if (result.IsSuccess)
                {
                    string ContainerSearchFormula = (string)this.GetControlValue(ctrlName);

                    // if its not empty see if it exists
                    if (ContainerSearchFormula != null && ContainerSearchFormula.Length > 0)
                    {

                        // Same resolution rule again, for the container-search formula key.
                        int ContainerSearchFormulaKey = (int)this.GetStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY);
                        if (ContainerSearchFormulaKey == 0)
                        {
                            ContainerSearchFormulaKey = GetEventHandlerKeyByName(ContainerSearchFormula);
                            if (ContainerSearchFormulaKey == 0)
                            {
                                result += new Result(0, ResultSeverity.Error, string.Format("Container Search Formula '{0}' does not exist. Use popup button to select valid formula.", ContainerSearchFormula));
                            }
                            else
                            {
                                this.SaveStateValue(_STATE_CONTAINER_SEARCH_FORMULA_KEY, ContainerSearchFormulaKey);
                            }
                        }

                    }
                }
            }

            return result;
        }
        #endregion

        #region helper methods
        //===========================================================================
        //
        private string GetEventHandlerNameByKey(int EventKey)
        {
            Result oResult = Result.Success;
            string eventName = null;

            IEventHandler eventHandler = (IEventHandler)ServerApplication.NewComponent("Welririx.Core.EventHandler", this.CurrentUser);

            if (eventHandler != null)
            {
                eventHandler.PrimaryKey = EventKey;
                oResult = eventHandler.LoadByKey();

                if (oResult.IsSuccess)
                {
                    eventName = eventHandler.HandlerDisplayName;
                }
            }

            return eventName;
        }

        /// <summary>
        /// Loads a handler by its display name through LoadByID and returns its HandlerKey. It
        /// returns 0 when the component is not created or no handler loads, and callers read that 0
        /// as no formula.
        /// </summary>
        private int GetEventHandlerKeyByName(string EventName)
        {
            Result oResult = Result.Success;
            int eventKey = 0;

            IEventHandler eventHandler = (IEventHandler)ServerApplication.NewComponent("Welririx.Core.EventHandler", this.CurrentUser);

            if (eventHandler != null)
            {
                eventHandler.HandlerDisplayName = EventName;
                oResult = eventHandler.LoadByID();

                if (oResult.IsSuccess)
                {
                    eventKey = eventHandler.HandlerKey;
                }
            }

            return eventKey;
        }

        /// <summary>
        /// Loads the assembly from the path and collects each type that implements an interface
        /// named IEDMSProvider, matched by simple name through GetInterface. LoadFile throws for a
        /// missing or invalid file, and GetTypes throws ReflectionTypeLoadException when some types
        /// cannot load. OnAssemblyPathChanged() and OnSave catch these and return them as error
        /// results.
        /// </summary>
        private SortedDictionary<string, Type> GetAvailableClasses(string assemblyPath)
        {
            SortedDictionary<string, Type> availableClasses = new SortedDictionary<string, Type>();

            Assembly TheAssembly = Assembly.LoadFile(assemblyPath);
            Type[] assemblyTypes = TheAssembly.GetTypes();
            // Walk through each type in the assembly looking for our class
            foreach (Type type in assemblyTypes)
            {
                if (type.GetInterface("IEDMSProvider") != null)
                {
                    // Keys are full names, which are unique within one assembly, so Add does not
                    // meet duplicates.
                    availableClasses.Add(type.FullName, type);
                }
            }

            return availableClasses;
        }
        #endregion
    }
}
