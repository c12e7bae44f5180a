namespace Welririx.AssetManagement.AssetAnalysis {
    
    
    /// <summary>
    /// Designer-Klasse für Lookup.
    /// </summary>
    public partial class EDMSConfig_Lookup {
        /// <summary>
        /// GroupBox1-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.GroupBox GroupBox1;
        
        /// <summary>
        /// ebDescription-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.EditBox ebDescription;
        
        /// <summary>
        /// gcContractKey-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.GridColumn gcContractKey;
        
        /// <summary>
        /// gcID-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.GridColumn gcID;
        
        /// <summary>
        /// gcDescription-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.GridColumn gcDescription;
        
        /// <summary>
        /// gcEffective-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.GridColumn gcEffective;
        
        /// <summary>
        /// gcExpire-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.GridColumn gcExpire;
        
        /// <summary>
        /// NavigationBar1-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
        
        /// <summary>
        /// button1-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.Button button1;
        
        /// <summary>
        /// button2-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.Button button2;
        
        /// <summary>
        /// button3-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.Button button3;
        
        /// <summary>
        /// button4-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.Button button4;
        
        /// <summary>
        /// button5-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.Button button5;
        
        /// <summary>
        /// cbEffOnly-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.CheckBox cbEffOnly;
        
        /// <summary>
        /// ebCurveID-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.EditBox ebCurveID;
        
        /// <summary>
        /// gCurves-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.Grid gCurves;
        
        /// <summary>
        /// SearchGridLayout1-Steuerelement.
        /// </summary>
        /// <remarks>
        /// Automatisch generiertes Feld.
        /// Um dies zu ändern, verschieben Sie die Felddeklaration aus der Designerdatei in eine Codedatei.
        /// </remarks>
        protected global::Welririx.UI.Web.Controls.SearchGridLayout SearchGridLayout1;
    }
}
