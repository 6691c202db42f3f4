namespace Medusa.se.garrotix.medusa {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="wsTestProtocolSoap", Namespace="http://tempuri.org/")]
    public class wsTestProtocol : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback AddTestProtocolOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;

        public wsTestProtocol() {
            this.Url = global::Medusa.Properties.Settings.Default.Medusa_se_garrotix_medusa_wsTestProtocol;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event AddTestProtocolCompletedEventHandler AddTestProtocolCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/AddTestProtocol", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool AddTestProtocol(string p_strEquipmentNo, System.DateTime p_datTestDate, string p_strTestEquipmentNo, string p_strComment, string p_strStatus, string p_strTestPerformedBy, string p_strWorkOrderNo, ref string p_strReturnMessage, string p_strWSCallerID, string p_strUserName, string p_strPassword, System.Data.DataTable p_DT_FILES) {
            object[] results = this.Invoke("AddTestProtocol", new object[] {
                        p_strEquipmentNo,
                        p_datTestDate,
                        p_strTestEquipmentNo,
                        p_strComment,
                        p_strStatus,
                        p_strTestPerformedBy,
                        p_strWorkOrderNo,
                        p_strReturnMessage,
                        p_strWSCallerID,
                        p_strUserName,
                        p_strPassword,
                        p_DT_FILES});
            p_strReturnMessage = ((string)(results[1]));
            return ((bool)(results[0]));
        }
        
        public void AddTestProtocolAsync(string p_strEquipmentNo, System.DateTime p_datTestDate, string p_strTestEquipmentNo, string p_strComment, string p_strStatus, string p_strTestPerformedBy, string p_strWorkOrderNo, string p_strReturnMessage, string p_strWSCallerID, string p_strUserName, string p_strPassword, System.Data.DataTable p_DT_FILES) {
            this.AddTestProtocolAsync(p_strEquipmentNo, p_datTestDate, p_strTestEquipmentNo, p_strComment, p_strStatus, p_strTestPerformedBy, p_strWorkOrderNo, p_strReturnMessage, p_strWSCallerID, p_strUserName, p_strPassword, p_DT_FILES, null);
        }
        
        public void AddTestProtocolAsync(string p_strEquipmentNo, System.DateTime p_datTestDate, string p_strTestEquipmentNo, string p_strComment, string p_strStatus, string p_strTestPerformedBy, string p_strWorkOrderNo, string p_strReturnMessage, string p_strWSCallerID, string p_strUserName, string p_strPassword, System.Data.DataTable p_DT_FILES, object userState) {
            if ((this.AddTestProtocolOperationCompleted == null)) {
                this.AddTestProtocolOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddTestProtocolOperationCompleted);
            }
            this.InvokeAsync("AddTestProtocol", new object[] {
                        p_strEquipmentNo,
                        p_datTestDate,
                        p_strTestEquipmentNo,
                        p_strComment,
                        p_strStatus,
                        p_strTestPerformedBy,
                        p_strWorkOrderNo,
                        p_strReturnMessage,
                        p_strWSCallerID,
                        p_strUserName,
                        p_strPassword,
                        p_DT_FILES}, this.AddTestProtocolOperationCompleted, userState);
        }
        
        private void OnAddTestProtocolOperationCompleted(object arg) {
            if ((this.AddTestProtocolCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AddTestProtocolCompleted(this, new AddTestProtocolCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void AddTestProtocolCompletedEventHandler(object sender, AddTestProtocolCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class AddTestProtocolCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal AddTestProtocolCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
        
        public string p_strReturnMessage {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[1]));
            }
        }
    }
}
