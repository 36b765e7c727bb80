namespace PelmeRia.cytarix.webservices.calloutservice {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="BasicHttpBinding_ICalloutService", Namespace="http://tempuri.org/")]
    public partial class CalloutService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/GetDriverGroups", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public DriverGroupsResponse GetDriverGroups([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode) {
            object[] results = this.Invoke("GetDriverGroups", new object[] {
                        strCustomerCode});
            return ((DriverGroupsResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/ValidateDriver", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ValidateDriverResponse ValidateDriver([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strDriverName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strMobilePhoneNo, int iDriverGroupId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverGroupIdSpecified, bool bUpdateName, [System.Xml.Serialization.XmlIgnoreAttribute()] bool bUpdateNameSpecified) {
            object[] results = this.Invoke("ValidateDriver", new object[] {
                        strCustomerCode,
                        strDriverName,
                        strMobilePhoneNo,
                        iDriverGroupId,
                        iDriverGroupIdSpecified,
                        bUpdateName,
                        bUpdateNameSpecified});
            return ((ValidateDriverResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/RegisterPushNotificationDeviceId", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ResponseStatus RegisterPushNotificationDeviceId([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strDeviceId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strApplicationId, int iPlatform, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iPlatformSpecified) {
            object[] results = this.Invoke("RegisterPushNotificationDeviceId", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified,
                        strDeviceId,
                        strApplicationId,
                        iPlatform,
                        iPlatformSpecified});
            return ((ResponseStatus)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/UpdateUserSoundPreference", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ResponseStatus UpdateUserSoundPreference([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strSoundFile) {
            object[] results = this.Invoke("UpdateUserSoundPreference", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified,
                        strSoundFile});
            return ((ResponseStatus)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/GetAssignment", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public AssignmentResponse GetAssignment([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iAssignmentId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iAssignmentIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strResponseCode) {
            object[] results = this.Invoke("GetAssignment", new object[] {
                        strCustomerCode,
                        iAssignmentId,
                        iAssignmentIdSpecified,
                        strResponseCode});
            return ((AssignmentResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/GetCalledOutOrAbortedAssignmentForDriver", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public AssignmentResponse GetCalledOutOrAbortedAssignmentForDriver([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified, bool bIncludeCalledOut, [System.Xml.Serialization.XmlIgnoreAttribute()] bool bIncludeCalledOutSpecified, bool bIncludeAborted, [System.Xml.Serialization.XmlIgnoreAttribute()] bool bIncludeAbortedSpecified) {
            object[] results = this.Invoke("GetCalledOutOrAbortedAssignmentForDriver", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified,
                        bIncludeCalledOut,
                        bIncludeCalledOutSpecified,
                        bIncludeAborted,
                        bIncludeAbortedSpecified});
            return ((AssignmentResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/GetActiveAssignmentForDriver", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public AssignmentResponse GetActiveAssignmentForDriver([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified) {
            object[] results = this.Invoke("GetActiveAssignmentForDriver", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified});
            return ((AssignmentResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/GetAcceptedAssignmentForDriver", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public AssignmentResponse GetAcceptedAssignmentForDriver([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified) {
            object[] results = this.Invoke("GetAcceptedAssignmentForDriver", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified});
            return ((AssignmentResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/GetHistoricalAssignmentsForDriver", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public AssignmentsResponse GetHistoricalAssignmentsForDriver([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified, int iCount, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iCountSpecified) {
            object[] results = this.Invoke("GetHistoricalAssignmentsForDriver", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified,
                        iCount,
                        iCountSpecified});
            return ((AssignmentsResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/GetQueuedAssignmentsForDriver", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public AssignmentsResponse GetQueuedAssignmentsForDriver([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified) {
            object[] results = this.Invoke("GetQueuedAssignmentsForDriver", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified});
            return ((AssignmentsResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/AcceptAssignment", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ResponseStatus AcceptAssignment([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified, int iAssignmentId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iAssignmentIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strResponseCode) {
            object[] results = this.Invoke("AcceptAssignment", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified,
                        iAssignmentId,
                        iAssignmentIdSpecified,
                        strResponseCode});
            return ((ResponseStatus)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/AcceptAndEnqueueAssignment", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ResponseStatus AcceptAndEnqueueAssignment([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified, int iAssignmentId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iAssignmentIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strResponseCode) {
            object[] results = this.Invoke("AcceptAndEnqueueAssignment", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified,
                        iAssignmentId,
                        iAssignmentIdSpecified,
                        strResponseCode});
            return ((ResponseStatus)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/RejectAssignment", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ResponseStatus RejectAssignment([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified, int iAssignmentId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iAssignmentIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strResponseCode) {
            object[] results = this.Invoke("RejectAssignment", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified,
                        iAssignmentId,
                        iAssignmentIdSpecified,
                        strResponseCode});
            return ((ResponseStatus)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/StartAssignment", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ResponseStatus StartAssignment([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified, int iAssignmentId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iAssignmentIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strResponseCode) {
            object[] results = this.Invoke("StartAssignment", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified,
                        iAssignmentId,
                        iAssignmentIdSpecified,
                        strResponseCode});
            return ((ResponseStatus)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/StartQueuedAssignment", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ResponseStatus StartQueuedAssignment([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified, int iAssignmentId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iAssignmentIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strResponseCode) {
            object[] results = this.Invoke("StartQueuedAssignment", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified,
                        iAssignmentId,
                        iAssignmentIdSpecified,
                        strResponseCode});
            return ((ResponseStatus)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/FinishAssignment", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ResponseStatus FinishAssignment([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified, int iAssignmentId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iAssignmentIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strResponseCode) {
            object[] results = this.Invoke("FinishAssignment", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified,
                        iAssignmentId,
                        iAssignmentIdSpecified,
                        strResponseCode});
            return ((ResponseStatus)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/AcceptAndFinishAssignment", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ResponseStatus AcceptAndFinishAssignment([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified, int iAssignmentId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iAssignmentIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strResponseCode) {
            object[] results = this.Invoke("AcceptAndFinishAssignment", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified,
                        iAssignmentId,
                        iAssignmentIdSpecified,
                        strResponseCode});
            return ((ResponseStatus)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/PutDriverOnCall", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public VehicleResponse PutDriverOnCall([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strVehicleRegNr, bool bForceTakeOverAssignment, [System.Xml.Serialization.XmlIgnoreAttribute()] bool bForceTakeOverAssignmentSpecified) {
            object[] results = this.Invoke("PutDriverOnCall", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified,
                        strVehicleRegNr,
                        bForceTakeOverAssignment,
                        bForceTakeOverAssignmentSpecified});
            return ((VehicleResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/RemoveDriverOnCall", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ResponseStatus RemoveDriverOnCall([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified, int iVehicleId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iVehicleIdSpecified) {
            object[] results = this.Invoke("RemoveDriverOnCall", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified,
                        iVehicleId,
                        iVehicleIdSpecified});
            return ((ResponseStatus)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/GetOnCallVehicleForDriver", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public VehicleResponse GetOnCallVehicleForDriver([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified) {
            object[] results = this.Invoke("GetOnCallVehicleForDriver", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified});
            return ((VehicleResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ICalloutService/GetVehicleByRegistrationNr", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public VehicleResponse GetVehicleByRegistrationNr([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strCustomerCode, int iDriverId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool iDriverIdSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string strVehicleRegNr) {
            object[] results = this.Invoke("GetVehicleByRegistrationNr", new object[] {
                        strCustomerCode,
                        iDriverId,
                        iDriverIdSpecified,
                        strVehicleRegNr});
            return ((VehicleResponse)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/QAAppService")]
    public partial class AssignmentResponse {
        
        private CallOutAssignment assignmentField;
        
        private ResponseStatus statusField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public CallOutAssignment Assignment {
            get {
                return this.assignmentField;
            }
            set {
                this.assignmentField = value;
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/QAAppService")]
    public partial class AssignmentsResponse {
        
        private CallOutAssignment[] assignmentsField;
        
        private ResponseStatus statusField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/FenreTor.EFDataModel")]
        public CallOutAssignment[] Assignments {
            get {
                return this.assignmentsField;
            }
            set {
                this.assignmentsField = value;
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/FenreTor.EFDataModel")]
    public partial class CallOutAssignment {
        
        private string actionField;
        
        private System.DateTime assignedTimeField;
        
        private int assignmentIdField;
        
        private int[] maintenanceObjectIdsField;
        
        private string noteField;
        
        private string responseCodeField;
        
        private string routeNameField;
        
        private string scenarioNameField;
        
        private bool selfCallOutField;
        
        private CallOutAssignmentAssignmentStatus statusField;
        
        private System.Nullable<System.DateTime> statusUpdateTimeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime AssignedTime {
            get {
                return this.assignedTimeField;
            }
            set {
                this.assignedTimeField = value;
            }
        }
        
        /// <remarks/>
        public int AssignmentId {
            get {
                return this.assignmentIdField;
            }
            set {
                this.assignmentIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public int[] MaintenanceObjectIds {
            get {
                return this.maintenanceObjectIdsField;
            }
            set {
                this.maintenanceObjectIdsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ResponseCode {
            get {
                return this.responseCodeField;
            }
            set {
                this.responseCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string RouteName {
            get {
                return this.routeNameField;
            }
            set {
                this.routeNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ScenarioName {
            get {
                return this.scenarioNameField;
            }
            set {
                this.scenarioNameField = value;
            }
        }
        
        /// <remarks/>
        public bool SelfCallOut {
            get {
                return this.selfCallOutField;
            }
            set {
                this.selfCallOutField = value;
            }
        }
        
        /// <remarks/>
        public CallOutAssignmentAssignmentStatus Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> StatusUpdateTime {
            get {
                return this.statusUpdateTimeField;
            }
            set {
                this.statusUpdateTimeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/QAAppService")]
    public partial class CallOutDriverGroup {
        
        private int idField;
        
        private string nameField;
        
        /// <remarks/>
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/QAAppService")]
    public partial class CallOutVehicle {
        
        private int iVehicleIdField;
        
        private string strVehicleNameField;
        
        private string strVehicleNumberField;
        
        private string strVehicleRegistrationNrField;
        
        /// <remarks/>
        public int iVehicleId {
            get {
                return this.iVehicleIdField;
            }
            set {
                this.iVehicleIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string strVehicleName {
            get {
                return this.strVehicleNameField;
            }
            set {
                this.strVehicleNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string strVehicleNumber {
            get {
                return this.strVehicleNumberField;
            }
            set {
                this.strVehicleNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string strVehicleRegistrationNr {
            get {
                return this.strVehicleRegistrationNrField;
            }
            set {
                this.strVehicleRegistrationNrField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/QAAppService")]
    public partial class DriverGroupsResponse {
        
        private CallOutDriverGroup[] driverGroupsField;
        
        private ResponseStatus statusField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/QAAppService")]
        public CallOutDriverGroup[] DriverGroups {
            get {
                return this.driverGroupsField;
            }
            set {
                this.driverGroupsField = value;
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/QAAppService")]
    public partial class ResponseStatus {
        
        private ServiceResponseCode codeField;
        
        private string messageField;
        
        /// <remarks/>
        public ServiceResponseCode Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/QAAppService")]
    public partial class ValidateDriverResponse {
        
        private int driverIdField;
        
        private ResponseStatus statusField;
        
        /// <remarks/>
        public int DriverId {
            get {
                return this.driverIdField;
            }
            set {
                this.driverIdField = value;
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/QAAppService")]
    public partial class VehicleResponse {
        
        private ResponseStatus statusField;
        
        private CallOutVehicle vehicleField;
        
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public CallOutVehicle Vehicle {
            get {
                return this.vehicleField;
            }
            set {
                this.vehicleField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="CallOutAssignment.AssignmentStatus", Namespace="http://schemas.datacontract.org/2004/07/FenreTor.EFDataModel")]
    public enum CallOutAssignmentAssignmentStatus {
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        Ready,
        
        /// <remarks/>
        Calling,
        
        /// <remarks/>
        Called,
        
        /// <remarks/>
        CallingFailed,
        
        /// <remarks/>
        Accepted,
        
        /// <remarks/>
        Denied,
        
        /// <remarks/>
        Timeout,
        
        /// <remarks/>
        Started,
        
        /// <remarks/>
        Expired,
        
        /// <remarks/>
        Done,
        
        /// <remarks/>
        CouldNotAssign,
        
        /// <remarks/>
        Aborted,
        
        /// <remarks/>
        New,
        
        /// <remarks/>
        Cancelled,
        
        /// <remarks/>
        AcceptedQueued,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/QAAppService")]
    public enum ServiceResponseCode {
        
        /// <remarks/>
        Ok,
        
        /// <remarks/>
        Denied,
        
        /// <remarks/>
        Unauthorized,
        
        /// <remarks/>
        InvalidRequest,
        
        /// <remarks/>
        NotFound,
        
        /// <remarks/>
        InternalError,
    }
}
