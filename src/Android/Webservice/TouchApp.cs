namespace GaldaLin.TouchApp.Viewer.Android.Webservice {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ApplicationView {
        
        private int idField;
        
        private int memberIdField;
        
        private bool isReadyField;
        
        private bool isConvertedField;
        
        private string nameField;
        
        private string webUrlField;
        
        private string rootPageField;
        
        private int appTypeField;
        
        private string aPIKeyField;
        
        private string passwordField;
        
        private string fileNameField;
        
        private bool galleryField;
        
        private bool isMultiTenantField;
        
        private bool showChooseTenantField;
        
        private string chooseTenantAliasField;
        
        private string masterAppAliasField;
        
        private string messagesAliasField;
        
        private bool showWalkthroughField;
        
        private bool showTourOnStartField;
        
        private string shareMessageAliasField;
        
        private string shareMessageContentField;
        
        private string walkThroughAliasField;
        
        private string tenantHeaderAliasField;
        
        private string tenantTitleField;
        
        private ApplicationPropertiesView propertiesField;
        
        private MixedPropertiesView mixedProperitesField;
        
        private NotificationHubView notificationHubField;
        
        private bool isActiveField;
        
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public int MemberId {
            get {
                return this.memberIdField;
            }
            set {
                this.memberIdField = value;
            }
        }
        
        public bool IsReady {
            get {
                return this.isReadyField;
            }
            set {
                this.isReadyField = value;
            }
        }
        
        public bool IsConverted {
            get {
                return this.isConvertedField;
            }
            set {
                this.isConvertedField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string WebUrl {
            get {
                return this.webUrlField;
            }
            set {
                this.webUrlField = value;
            }
        }
        
        public string RootPage {
            get {
                return this.rootPageField;
            }
            set {
                this.rootPageField = value;
            }
        }
        
        public int AppType {
            get {
                return this.appTypeField;
            }
            set {
                this.appTypeField = value;
            }
        }
        
        public string APIKey {
            get {
                return this.aPIKeyField;
            }
            set {
                this.aPIKeyField = value;
            }
        }
        
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
        
        public string FileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
        
        public bool Gallery {
            get {
                return this.galleryField;
            }
            set {
                this.galleryField = value;
            }
        }
        
        public bool IsMultiTenant {
            get {
                return this.isMultiTenantField;
            }
            set {
                this.isMultiTenantField = value;
            }
        }
        
        public bool ShowChooseTenant {
            get {
                return this.showChooseTenantField;
            }
            set {
                this.showChooseTenantField = value;
            }
        }
        
        public string ChooseTenantAlias {
            get {
                return this.chooseTenantAliasField;
            }
            set {
                this.chooseTenantAliasField = value;
            }
        }
        
        public string MasterAppAlias {
            get {
                return this.masterAppAliasField;
            }
            set {
                this.masterAppAliasField = value;
            }
        }
        
        public string MessagesAlias {
            get {
                return this.messagesAliasField;
            }
            set {
                this.messagesAliasField = value;
            }
        }
        
        public bool ShowWalkthrough {
            get {
                return this.showWalkthroughField;
            }
            set {
                this.showWalkthroughField = value;
            }
        }
        
        public bool ShowTourOnStart {
            get {
                return this.showTourOnStartField;
            }
            set {
                this.showTourOnStartField = value;
            }
        }
        
        public string ShareMessageAlias {
            get {
                return this.shareMessageAliasField;
            }
            set {
                this.shareMessageAliasField = value;
            }
        }
        
        public string ShareMessageContent {
            get {
                return this.shareMessageContentField;
            }
            set {
                this.shareMessageContentField = value;
            }
        }
        
        public string WalkThroughAlias {
            get {
                return this.walkThroughAliasField;
            }
            set {
                this.walkThroughAliasField = value;
            }
        }
        
        public string TenantHeaderAlias {
            get {
                return this.tenantHeaderAliasField;
            }
            set {
                this.tenantHeaderAliasField = value;
            }
        }
        
        public string TenantTitle {
            get {
                return this.tenantTitleField;
            }
            set {
                this.tenantTitleField = value;
            }
        }
        
        public ApplicationPropertiesView Properties {
            get {
                return this.propertiesField;
            }
            set {
                this.propertiesField = value;
            }
        }
        
        public MixedPropertiesView MixedProperites {
            get {
                return this.mixedProperitesField;
            }
            set {
                this.mixedProperitesField = value;
            }
        }
        
        public NotificationHubView NotificationHub {
            get {
                return this.notificationHubField;
            }
            set {
                this.notificationHubField = value;
            }
        }
        
        public bool IsActive {
            get {
                return this.isActiveField;
            }
            set {
                this.isActiveField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ApplicationPropertiesView {
        
        private int idField;
        
        private int applicationIdField;
        
        private BasePropertiesView basePropertiesField;
        
        private AndroidPropertiesView androidPropertiesField;
        
        private IOSPropertiesView iOSPropertiesField;
        
        private SimplifyView simplifyPropertiesField;
        
        private ApplicationFooterView footerField;
        
        private string[] countriesField;
        
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public int ApplicationId {
            get {
                return this.applicationIdField;
            }
            set {
                this.applicationIdField = value;
            }
        }
        
        public BasePropertiesView BaseProperties {
            get {
                return this.basePropertiesField;
            }
            set {
                this.basePropertiesField = value;
            }
        }
        
        public AndroidPropertiesView AndroidProperties {
            get {
                return this.androidPropertiesField;
            }
            set {
                this.androidPropertiesField = value;
            }
        }
        
        public IOSPropertiesView IOSProperties {
            get {
                return this.iOSPropertiesField;
            }
            set {
                this.iOSPropertiesField = value;
            }
        }
        
        public SimplifyView SimplifyProperties {
            get {
                return this.simplifyPropertiesField;
            }
            set {
                this.simplifyPropertiesField = value;
            }
        }
        
        public ApplicationFooterView Footer {
            get {
                return this.footerField;
            }
            set {
                this.footerField = value;
            }
        }
        
        public string[] Countries {
            get {
                return this.countriesField;
            }
            set {
                this.countriesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class BasePropertiesView {
        
        private string branchKeyField;
        
        private string branchDomainField;
        
        private string branchDomainAltField;
        
        private string webIconField;
        
        private string splashLoadingTextField;
        
        private string descriptionField;
        
        private string orientationField;
        
        private string userAgentField;
        
        private System.Nullable<bool> mobileViewField;
        
        private System.Nullable<bool> enableZoomField;
        
        private System.Nullable<bool> enableZoomUIField;
        
        private bool externalLinkOpenTypeField;
        
        private bool useZalveMexField;
        
        private int maxAppSizeField;
        
        private int lastStepField;
        
        private bool isPrivateField;
        
        private App47UpdateStatusType app47UpdateStatusField;
        
        private string app47IdField;
        
        private bool goodEnabledField;
        
        private string goodAppIdField;
        
        private string goodVersionField;
        
        private bool showShareField;
        
        private bool persistentHeaderField;
        
        private bool showFavoritesField;
        
        private bool sendTenantEmailField;
        
        private string favoritesTitleField;
        
        private string favoritesLabelField;
        
        private string webVersionField;
        
        private bool hasGeoPushField;
        
        private bool hasCategoryPushField;
        
        private bool enableGCSEField;
        
        public string BranchKey {
            get {
                return this.branchKeyField;
            }
            set {
                this.branchKeyField = value;
            }
        }
        
        public string BranchDomain {
            get {
                return this.branchDomainField;
            }
            set {
                this.branchDomainField = value;
            }
        }
        
        public string BranchDomainAlt {
            get {
                return this.branchDomainAltField;
            }
            set {
                this.branchDomainAltField = value;
            }
        }
        
        public string WebIcon {
            get {
                return this.webIconField;
            }
            set {
                this.webIconField = value;
            }
        }
        
        public string SplashLoadingText {
            get {
                return this.splashLoadingTextField;
            }
            set {
                this.splashLoadingTextField = value;
            }
        }
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        public string Orientation {
            get {
                return this.orientationField;
            }
            set {
                this.orientationField = value;
            }
        }
        
        public string UserAgent {
            get {
                return this.userAgentField;
            }
            set {
                this.userAgentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> MobileView {
            get {
                return this.mobileViewField;
            }
            set {
                this.mobileViewField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> EnableZoom {
            get {
                return this.enableZoomField;
            }
            set {
                this.enableZoomField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> EnableZoomUI {
            get {
                return this.enableZoomUIField;
            }
            set {
                this.enableZoomUIField = value;
            }
        }
        
        public bool ExternalLinkOpenType {
            get {
                return this.externalLinkOpenTypeField;
            }
            set {
                this.externalLinkOpenTypeField = value;
            }
        }
        
        public bool UseZalveMex {
            get {
                return this.useZalveMexField;
            }
            set {
                this.useZalveMexField = value;
            }
        }
        
        public int MaxAppSize {
            get {
                return this.maxAppSizeField;
            }
            set {
                this.maxAppSizeField = value;
            }
        }
        
        public int LastStep {
            get {
                return this.lastStepField;
            }
            set {
                this.lastStepField = value;
            }
        }
        
        public bool IsPrivate {
            get {
                return this.isPrivateField;
            }
            set {
                this.isPrivateField = value;
            }
        }
        
        public App47UpdateStatusType App47UpdateStatus {
            get {
                return this.app47UpdateStatusField;
            }
            set {
                this.app47UpdateStatusField = value;
            }
        }
        
        public string App47Id {
            get {
                return this.app47IdField;
            }
            set {
                this.app47IdField = value;
            }
        }
        
        public bool GoodEnabled {
            get {
                return this.goodEnabledField;
            }
            set {
                this.goodEnabledField = value;
            }
        }
        
        public string GoodAppId {
            get {
                return this.goodAppIdField;
            }
            set {
                this.goodAppIdField = value;
            }
        }
        
        public string GoodVersion {
            get {
                return this.goodVersionField;
            }
            set {
                this.goodVersionField = value;
            }
        }
        
        public bool ShowShare {
            get {
                return this.showShareField;
            }
            set {
                this.showShareField = value;
            }
        }
        
        public bool PersistentHeader {
            get {
                return this.persistentHeaderField;
            }
            set {
                this.persistentHeaderField = value;
            }
        }
        
        public bool ShowFavorites {
            get {
                return this.showFavoritesField;
            }
            set {
                this.showFavoritesField = value;
            }
        }
        
        public bool SendTenantEmail {
            get {
                return this.sendTenantEmailField;
            }
            set {
                this.sendTenantEmailField = value;
            }
        }
        
        public string FavoritesTitle {
            get {
                return this.favoritesTitleField;
            }
            set {
                this.favoritesTitleField = value;
            }
        }
        
        public string FavoritesLabel {
            get {
                return this.favoritesLabelField;
            }
            set {
                this.favoritesLabelField = value;
            }
        }
        
        public string WebVersion {
            get {
                return this.webVersionField;
            }
            set {
                this.webVersionField = value;
            }
        }
        
        public bool HasGeoPush {
            get {
                return this.hasGeoPushField;
            }
            set {
                this.hasGeoPushField = value;
            }
        }
        
        public bool HasCategoryPush {
            get {
                return this.hasCategoryPushField;
            }
            set {
                this.hasCategoryPushField = value;
            }
        }
        
        public bool EnableGCSE {
            get {
                return this.enableGCSEField;
            }
            set {
                this.enableGCSEField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class CertificateLogVm : BaseVm {
        
        private int appIdField;
        
        private int memberIdField;
        
        private System.DateTime logTimestampField;
        
        private string bundleIdField;
        
        private int logStatusField;
        
        private string logMessageField;
        
        private string appNameField;
        
        private bool customCredField;
        
        public int AppId {
            get {
                return this.appIdField;
            }
            set {
                this.appIdField = value;
            }
        }
        
        public int MemberId {
            get {
                return this.memberIdField;
            }
            set {
                this.memberIdField = value;
            }
        }
        
        public System.DateTime LogTimestamp {
            get {
                return this.logTimestampField;
            }
            set {
                this.logTimestampField = value;
            }
        }
        
        public string BundleId {
            get {
                return this.bundleIdField;
            }
            set {
                this.bundleIdField = value;
            }
        }
        
        public int LogStatus {
            get {
                return this.logStatusField;
            }
            set {
                this.logStatusField = value;
            }
        }
        
        public string LogMessage {
            get {
                return this.logMessageField;
            }
            set {
                this.logMessageField = value;
            }
        }
        
        public string AppName {
            get {
                return this.appNameField;
            }
            set {
                this.appNameField = value;
            }
        }
        
        public bool CustomCred {
            get {
                return this.customCredField;
            }
            set {
                this.customCredField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class AppInfoRoot {
        
        private string webUrlField;
        
        private BuildType buildField;
        
        private string orientationField;
        
        private string userAgentField;
        
        private bool mobileViewField;
        
        private bool isActiveField;
        
        private bool canPreviewField;
        
        private string disabledUriField;
        
        private bool enableZoomField;
        
        private bool enableZoomUIField;
        
        private string memberEmailField;
        
        private string splashImgNameField;
        
        private string gProjectNumberField;
        
        private string azureConnectionStringField;
        
        private string footerBaseUriField;
        
        private string azureHubPathField;
        
        private int memberIdField;
        
        private string gATrackingIDiOSField;
        
        private bool enableGATrackingIDiOSField;
        
        private string gATrackingIDAndroidField;
        
        private bool enableGATrackingIDAndroidField;
        
        private bool openInSafariAppField;
        
        private string[] windowBehaviorExceptionsField;
        
        private bool isMultiTenantField;
        
        private bool displayCustomTenantIconField;
        
        private bool showChooseTenantField;
        
        private string multiTenantTitleField;
        
        private string chooseTenantAliasField;
        
        private string masterAppAliasField;
        
        private string tenantHeaderAppAliasField;
        
        private string messagesAliasField;
        
        private bool showWalkThroughField;
        
        private bool showTourOnStartField;
        
        private string walkThroughAliasField;
        
        private string shareMessageAliasField;
        
        private bool persistentHeaderField;
        
        private bool showFavoritesField;
        
        private string favoritesTitleField;
        
        private string favoritesLabelField;
        
        private bool enableGCSEField;
        
        private string webVersionField;
        
        private string footerTypeField;
        
        private string pushCategoryInfoLabelField;
        
        private string contactPopupTextField;
        
        private bool enableWebKitWebViewField;
        
        private bool isLiveField;
        
        private bool enableRateField;
        
        private string androidStoreUrlField;
        
        private string appleStoreUrlField;
        
        private bool cacheEnablediOSField;
        
        private bool cacheEnabledAndroidField;
        
        private string shareContentField;
        
        private System.Xml.XmlElement[] anyField;
        
        private int appTypeField;
        
        private int idField;
        
        private int versionField;
        
        public AppInfoRoot() {
            this.buildField = BuildType.Normal;
            this.orientationField = "auto";
            this.mobileViewField = true;
            this.isActiveField = true;
            this.canPreviewField = true;
            this.enableZoomField = true;
            this.enableGATrackingIDiOSField = false;
            this.enableGATrackingIDAndroidField = false;
            this.openInSafariAppField = false;
            this.isMultiTenantField = false;
            this.displayCustomTenantIconField = true;
            this.showChooseTenantField = true;
            this.showWalkThroughField = true;
            this.showTourOnStartField = true;
            this.persistentHeaderField = false;
            this.showFavoritesField = true;
            this.favoritesTitleField = "Favorites";
            this.favoritesLabelField = "Favorites";
            this.enableGCSEField = false;
            this.webVersionField = "0";
            this.pushCategoryInfoLabelField = "Choose which categories you would like to receive notifications about.";
            this.contactPopupTextField = "Texting is available only for contacts that contain iPhone or Mobile phone numbers" +
                ". Any contacts that do not contain a phone number will be non-selectable.";
            this.enableWebKitWebViewField = true;
            this.isLiveField = true;
            this.enableRateField = true;
            this.androidStoreUrlField = "";
            this.appleStoreUrlField = "";
            this.cacheEnablediOSField = true;
            this.cacheEnabledAndroidField = true;
            this.appTypeField = 1;
            this.versionField = 1;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string WebUrl {
            get {
                return this.webUrlField;
            }
            set {
                this.webUrlField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(BuildType.Normal)]
        public BuildType Build {
            get {
                return this.buildField;
            }
            set {
                this.buildField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("auto")]
        public string Orientation {
            get {
                return this.orientationField;
            }
            set {
                this.orientationField = value;
            }
        }
        
        public string UserAgent {
            get {
                return this.userAgentField;
            }
            set {
                this.userAgentField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool MobileView {
            get {
                return this.mobileViewField;
            }
            set {
                this.mobileViewField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool IsActive {
            get {
                return this.isActiveField;
            }
            set {
                this.isActiveField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool CanPreview {
            get {
                return this.canPreviewField;
            }
            set {
                this.canPreviewField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string DisabledUri {
            get {
                return this.disabledUriField;
            }
            set {
                this.disabledUriField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool EnableZoom {
            get {
                return this.enableZoomField;
            }
            set {
                this.enableZoomField = value;
            }
        }
        
        public bool EnableZoomUI {
            get {
                return this.enableZoomUIField;
            }
            set {
                this.enableZoomUIField = value;
            }
        }
        
        public string MemberEmail {
            get {
                return this.memberEmailField;
            }
            set {
                this.memberEmailField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string SplashImgName {
            get {
                return this.splashImgNameField;
            }
            set {
                this.splashImgNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="positiveInteger")]
        public string GProjectNumber {
            get {
                return this.gProjectNumberField;
            }
            set {
                this.gProjectNumberField = value;
            }
        }
        
        public string AzureConnectionString {
            get {
                return this.azureConnectionStringField;
            }
            set {
                this.azureConnectionStringField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string FooterBaseUri {
            get {
                return this.footerBaseUriField;
            }
            set {
                this.footerBaseUriField = value;
            }
        }
        
        public string AzureHubPath {
            get {
                return this.azureHubPathField;
            }
            set {
                this.azureHubPathField = value;
            }
        }
        
        public int MemberId {
            get {
                return this.memberIdField;
            }
            set {
                this.memberIdField = value;
            }
        }
        
        public string GATrackingIDiOS {
            get {
                return this.gATrackingIDiOSField;
            }
            set {
                this.gATrackingIDiOSField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool EnableGATrackingIDiOS {
            get {
                return this.enableGATrackingIDiOSField;
            }
            set {
                this.enableGATrackingIDiOSField = value;
            }
        }
        
        public string GATrackingIDAndroid {
            get {
                return this.gATrackingIDAndroidField;
            }
            set {
                this.gATrackingIDAndroidField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool EnableGATrackingIDAndroid {
            get {
                return this.enableGATrackingIDAndroidField;
            }
            set {
                this.enableGATrackingIDAndroidField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool OpenInSafariApp {
            get {
                return this.openInSafariAppField;
            }
            set {
                this.openInSafariAppField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("WindowBehaviorExceptions")]
        public string[] WindowBehaviorExceptions {
            get {
                return this.windowBehaviorExceptionsField;
            }
            set {
                this.windowBehaviorExceptionsField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool IsMultiTenant {
            get {
                return this.isMultiTenantField;
            }
            set {
                this.isMultiTenantField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool DisplayCustomTenantIcon {
            get {
                return this.displayCustomTenantIconField;
            }
            set {
                this.displayCustomTenantIconField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ShowChooseTenant {
            get {
                return this.showChooseTenantField;
            }
            set {
                this.showChooseTenantField = value;
            }
        }
        
        public string MultiTenantTitle {
            get {
                return this.multiTenantTitleField;
            }
            set {
                this.multiTenantTitleField = value;
            }
        }
        
        public string ChooseTenantAlias {
            get {
                return this.chooseTenantAliasField;
            }
            set {
                this.chooseTenantAliasField = value;
            }
        }
        
        public string MasterAppAlias {
            get {
                return this.masterAppAliasField;
            }
            set {
                this.masterAppAliasField = value;
            }
        }
        
        public string TenantHeaderAppAlias {
            get {
                return this.tenantHeaderAppAliasField;
            }
            set {
                this.tenantHeaderAppAliasField = value;
            }
        }
        
        public string MessagesAlias {
            get {
                return this.messagesAliasField;
            }
            set {
                this.messagesAliasField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ShowWalkThrough {
            get {
                return this.showWalkThroughField;
            }
            set {
                this.showWalkThroughField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ShowTourOnStart {
            get {
                return this.showTourOnStartField;
            }
            set {
                this.showTourOnStartField = value;
            }
        }
        
        public string WalkThroughAlias {
            get {
                return this.walkThroughAliasField;
            }
            set {
                this.walkThroughAliasField = value;
            }
        }
        
        public string ShareMessageAlias {
            get {
                return this.shareMessageAliasField;
            }
            set {
                this.shareMessageAliasField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool PersistentHeader {
            get {
                return this.persistentHeaderField;
            }
            set {
                this.persistentHeaderField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ShowFavorites {
            get {
                return this.showFavoritesField;
            }
            set {
                this.showFavoritesField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("Favorites")]
        public string FavoritesTitle {
            get {
                return this.favoritesTitleField;
            }
            set {
                this.favoritesTitleField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("Favorites")]
        public string FavoritesLabel {
            get {
                return this.favoritesLabelField;
            }
            set {
                this.favoritesLabelField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool EnableGCSE {
            get {
                return this.enableGCSEField;
            }
            set {
                this.enableGCSEField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("0")]
        public string WebVersion {
            get {
                return this.webVersionField;
            }
            set {
                this.webVersionField = value;
            }
        }
        
        public string FooterType {
            get {
                return this.footerTypeField;
            }
            set {
                this.footerTypeField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("Choose which categories you would like to receive notifications about.")]
        public string PushCategoryInfoLabel {
            get {
                return this.pushCategoryInfoLabelField;
            }
            set {
                this.pushCategoryInfoLabelField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("Texting is available only for contacts that contain iPhone or Mobile phone numbers" +
            ". Any contacts that do not contain a phone number will be non-selectable.")]
        public string ContactPopupText {
            get {
                return this.contactPopupTextField;
            }
            set {
                this.contactPopupTextField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool EnableWebKitWebView {
            get {
                return this.enableWebKitWebViewField;
            }
            set {
                this.enableWebKitWebViewField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool IsLive {
            get {
                return this.isLiveField;
            }
            set {
                this.isLiveField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool EnableRate {
            get {
                return this.enableRateField;
            }
            set {
                this.enableRateField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("")]
        public string AndroidStoreUrl {
            get {
                return this.androidStoreUrlField;
            }
            set {
                this.androidStoreUrlField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("")]
        public string AppleStoreUrl {
            get {
                return this.appleStoreUrlField;
            }
            set {
                this.appleStoreUrlField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool CacheEnablediOS {
            get {
                return this.cacheEnablediOSField;
            }
            set {
                this.cacheEnablediOSField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool CacheEnabledAndroid {
            get {
                return this.cacheEnabledAndroidField;
            }
            set {
                this.cacheEnabledAndroidField = value;
            }
        }
        
        public string ShareContent {
            get {
                return this.shareContentField;
            }
            set {
                this.shareContentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int appType {
            get {
                return this.appTypeField;
            }
            set {
                this.appTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
}
