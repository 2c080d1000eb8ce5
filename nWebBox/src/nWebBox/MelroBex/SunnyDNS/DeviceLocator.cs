namespace nWebBox.MelroBex.SunnyDNS {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1432")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="DeviceLocatorWebServiceSoap", Namespace="device-locator.example/DeviceLocator")]
    public class DeviceLocatorWebService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public DeviceLocatorWebService() {
            this.Url = "http://device-locator.example/DNS/DeviceLocatorWebservice.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("device-locator.example/DeviceLocator/Register", RequestNamespace="device-locator.example/DeviceLocator", ResponseNamespace="device-locator.example/DeviceLocator", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DeviceLocatorResult Register(string serialNumber, int port, string information, string password, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] key) {
            object[] results = this.Invoke("Register", new object[] {
                        serialNumber,
                        port,
                        information,
                        password,
                        key});
            return ((DeviceLocatorResult)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRegister(string serialNumber, int port, string information, string password, byte[] key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Register", new object[] {
                        serialNumber,
                        port,
                        information,
                        password,
                        key}, callback, asyncState);
        }
        
        /// <remarks/>
        public DeviceLocatorResult EndRegister(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DeviceLocatorResult)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("device-locator.example/DeviceLocator/DeRegister", RequestNamespace="device-locator.example/DeviceLocator", ResponseNamespace="device-locator.example/DeviceLocator", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DeviceLocatorResult DeRegister(string serialNumber, string password, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] key) {
            object[] results = this.Invoke("DeRegister", new object[] {
                        serialNumber,
                        password,
                        key});
            return ((DeviceLocatorResult)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDeRegister(string serialNumber, string password, byte[] key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeRegister", new object[] {
                        serialNumber,
                        password,
                        key}, callback, asyncState);
        }
        
        /// <remarks/>
        public DeviceLocatorResult EndDeRegister(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DeviceLocatorResult)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="device-locator.example/DeviceLocator")]
    public class DeviceLocatorResult {
        
        /// <remarks/>
        public DeviceLocatorReturnCode returnCode;
        
        /// <remarks/>
        public string returnDescription;
    }
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="device-locator.example/DeviceLocator")]
public enum DeviceLocatorReturnCode {
    
    /// <remarks/>
    SuccessfullyRegistered,
    
    /// <remarks/>
    PasswordEqual,
    
    /// <remarks/>
    SuccessfullyDeRegistered,
    
    /// <remarks/>
    SuccessfullyDeletedRegistration,
    
    /// <remarks/>
    SerialNumberNotNeeded,
    
    /// <remarks/>
    PasswordIncorrect,
    
    /// <remarks/>
    DeviceNotRegistered,
    
    /// <remarks/>
    DeviceNotPresent,
    
    /// <remarks/>
    SerialNumberRequired,
    
    /// <remarks/>
    InternalError,
}
}
