namespace FenreTor.Apps.LoggingServiceConsumer {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="BasicHttpBinding_ILoggingService", Namespace="http://tempuri.org/")]
    public class LoggingService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback SubmitLogFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback SubmitCrashReportOperationCompleted;
        
        private System.Threading.SendOrPostCallback CheckAwaitingLogFileRequestOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public LoggingService() {
            this.Url = "https://logging.example/QALoggingService/LoggingService.svc";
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
        
        /// <remarks/>
        public event SubmitLogFileCompletedEventHandler SubmitLogFileCompleted;
        
        /// <remarks/>
        public event SubmitCrashReportCompletedEventHandler SubmitCrashReportCompleted;
        
        /// <remarks/>
        public event CheckAwaitingLogFileRequestCompletedEventHandler CheckAwaitingLogFileRequestCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ILoggingService/SubmitLogFile", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ResponseStatus SubmitLogFile([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] LogFileSubmission logFileSubmission) {
            object[] results = this.Invoke("SubmitLogFile", new object[] {
                        logFileSubmission});
            return ((ResponseStatus)(results[0]));
        }
        
        /// <remarks/>
        public void SubmitLogFileAsync(LogFileSubmission logFileSubmission) {
            this.SubmitLogFileAsync(logFileSubmission, null);
        }
        
        /// <remarks/>
        public void SubmitLogFileAsync(LogFileSubmission logFileSubmission, object userState) {
            if ((this.SubmitLogFileOperationCompleted == null)) {
                this.SubmitLogFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSubmitLogFileOperationCompleted);
            }
            this.InvokeAsync("SubmitLogFile", new object[] {
                        logFileSubmission}, this.SubmitLogFileOperationCompleted, userState);
        }
        
        private void OnSubmitLogFileOperationCompleted(object arg) {
            if ((this.SubmitLogFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SubmitLogFileCompleted(this, new SubmitLogFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ILoggingService/SubmitCrashReport", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ResponseStatus SubmitCrashReport([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] CrashReportSubmission crashReportSubmission) {
            object[] results = this.Invoke("SubmitCrashReport", new object[] {
                        crashReportSubmission});
            return ((ResponseStatus)(results[0]));
        }
        
        /// <remarks/>
        public void SubmitCrashReportAsync(CrashReportSubmission crashReportSubmission) {
            this.SubmitCrashReportAsync(crashReportSubmission, null);
        }
        
        /// <remarks/>
        public void SubmitCrashReportAsync(CrashReportSubmission crashReportSubmission, object userState) {
            if ((this.SubmitCrashReportOperationCompleted == null)) {
                this.SubmitCrashReportOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSubmitCrashReportOperationCompleted);
            }
            this.InvokeAsync("SubmitCrashReport", new object[] {
                        crashReportSubmission}, this.SubmitCrashReportOperationCompleted, userState);
        }
        
        private void OnSubmitCrashReportOperationCompleted(object arg) {
            if ((this.SubmitCrashReportCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SubmitCrashReportCompleted(this, new SubmitCrashReportCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ILoggingService/CheckAwaitingLogFileRequest", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public LogFileRequestResponse CheckAwaitingLogFileRequest([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strUser) {
            object[] results = this.Invoke("CheckAwaitingLogFileRequest", new object[] {
                        strCustomerCode,
                        strUser});
            return ((LogFileRequestResponse)(results[0]));
        }
        
        /// <remarks/>
        public void CheckAwaitingLogFileRequestAsync(string strCustomerCode, string strUser) {
            this.CheckAwaitingLogFileRequestAsync(strCustomerCode, strUser, null);
        }
        
        /// <remarks/>
        public void CheckAwaitingLogFileRequestAsync(string strCustomerCode, string strUser, object userState) {
            if ((this.CheckAwaitingLogFileRequestOperationCompleted == null)) {
                this.CheckAwaitingLogFileRequestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckAwaitingLogFileRequestOperationCompleted);
            }
            this.InvokeAsync("CheckAwaitingLogFileRequest", new object[] {
                        strCustomerCode,
                        strUser}, this.CheckAwaitingLogFileRequestOperationCompleted, userState);
        }
        
        private void OnCheckAwaitingLogFileRequestOperationCompleted(object arg) {
            if ((this.CheckAwaitingLogFileRequestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CheckAwaitingLogFileRequestCompleted(this, new CheckAwaitingLogFileRequestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/FenreTor.LoggingService")]
    public class LogFileSubmission {
        
        private string appField;
        
        private string appVersionField;
        
        private string customerCodeField;
        
        private string deviceField;
        
        private byte[] fileDataField;
        
        private System.DateTime fileDateField;
        
        private bool fileDateFieldSpecified;
        
        private string fileNameField;
        
        private string osField;
        
        private string userField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string App {
            get {
                return this.appField;
            }
            set {
                this.appField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AppVersion {
            get {
                return this.appVersionField;
            }
            set {
                this.appVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string CustomerCode {
            get {
                return this.customerCodeField;
            }
            set {
                this.customerCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Device {
            get {
                return this.deviceField;
            }
            set {
                this.deviceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
        public byte[] FileData {
            get {
                return this.fileDataField;
            }
            set {
                this.fileDataField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime FileDate {
            get {
                return this.fileDateField;
            }
            set {
                this.fileDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FileDateSpecified {
            get {
                return this.fileDateFieldSpecified;
            }
            set {
                this.fileDateFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string FileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string OS {
            get {
                return this.osField;
            }
            set {
                this.osField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string User {
            get {
                return this.userField;
            }
            set {
                this.userField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/FenreTor.LoggingService")]
    public class LogFileRequestResponse {
        
        private bool hasExistingReqeustField;
        
        private bool hasExistingReqeustFieldSpecified;
        
        private int pollingFrequencyMinutesField;
        
        private bool pollingFrequencyMinutesFieldSpecified;
        
        private ResponseStatus statusField;
        
        /// <remarks/>
        public bool HasExistingReqeust {
            get {
                return this.hasExistingReqeustField;
            }
            set {
                this.hasExistingReqeustField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasExistingReqeustSpecified {
            get {
                return this.hasExistingReqeustFieldSpecified;
            }
            set {
                this.hasExistingReqeustFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int PollingFrequencyMinutes {
            get {
                return this.pollingFrequencyMinutesField;
            }
            set {
                this.pollingFrequencyMinutesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PollingFrequencyMinutesSpecified {
            get {
                return this.pollingFrequencyMinutesFieldSpecified;
            }
            set {
                this.pollingFrequencyMinutesFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ResponseStatus Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/FenreTor.LoggingService")]
    public class CrashReportSubmission {
        
        private string appField;
        
        private string appVersionField;
        
        private string customerCodeField;
        
        private string deviceField;
        
        private string osField;
        
        private string stackTraceField;
        
        private System.DateTime timestampUtcField;
        
        private bool timestampUtcFieldSpecified;
        
        private string userField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string App {
            get {
                return this.appField;
            }
            set {
                this.appField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AppVersion {
            get {
                return this.appVersionField;
            }
            set {
                this.appVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string CustomerCode {
            get {
                return this.customerCodeField;
            }
            set {
                this.customerCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Device {
            get {
                return this.deviceField;
            }
            set {
                this.deviceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string OS {
            get {
                return this.osField;
            }
            set {
                this.osField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string StackTrace {
            get {
                return this.stackTraceField;
            }
            set {
                this.stackTraceField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime TimestampUtc {
            get {
                return this.timestampUtcField;
            }
            set {
                this.timestampUtcField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimestampUtcSpecified {
            get {
                return this.timestampUtcFieldSpecified;
            }
            set {
                this.timestampUtcFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string User {
            get {
                return this.userField;
            }
            set {
                this.userField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/FenreTor.LoggingService")]
    public class ResponseStatus {
        
        private _Code codeField;
        
        private string textField;
        
        /// <remarks/>
        public _Code Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
        
        /// <remarks/>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
        [System.SerializableAttribute()]
        [System.Xml.Serialization.XmlTypeAttribute(TypeName="ResponseStatus._Code", Namespace="http://schemas.datacontract.org/2004/07/FenreTor.LoggingService")]
        public enum _Code {
            
            /// <remarks/>
            OK,
            
            /// <remarks/>
            Error,
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    public delegate void SubmitLogFileCompletedEventHandler(object sender, SubmitLogFileCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SubmitLogFileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SubmitLogFileCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public ResponseStatus Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ResponseStatus)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    public delegate void SubmitCrashReportCompletedEventHandler(object sender, SubmitCrashReportCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SubmitCrashReportCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SubmitCrashReportCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public ResponseStatus Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ResponseStatus)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    public delegate void CheckAwaitingLogFileRequestCompletedEventHandler(object sender, CheckAwaitingLogFileRequestCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CheckAwaitingLogFileRequestCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal CheckAwaitingLogFileRequestCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public LogFileRequestResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((LogFileRequestResponse)(this.results[0]));
            }
        }
    }
}
