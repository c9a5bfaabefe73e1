namespace GaldaLin.TouchApp.Viewer.Android.Webservice {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="DataSoap", Namespace="http://tempuri.org/")]
    public class Data : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public Data() {
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/InfoObj", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ApplicationView InfoObj(string email, string appId) {
            object[] results = this.Invoke("InfoObj", new object[] {
                        email,
                        appId});
            return ((ApplicationView)(results[0]));
        }
    }
}
