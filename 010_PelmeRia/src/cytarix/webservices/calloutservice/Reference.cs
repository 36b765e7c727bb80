namespace PelmeRia.cytarix.webservices.calloutservice {
    
    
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
