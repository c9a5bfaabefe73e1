namespace GaldaLin.TouchApp.Viewer.Android.Webservice {
    
    public partial class AppInfoRoot {
        
        [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
        public enum BuildType {
            
            Normal,
            
            Preview,
        }
    }
}
