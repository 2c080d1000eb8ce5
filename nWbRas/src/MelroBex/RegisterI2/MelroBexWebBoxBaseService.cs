/*
 * Acts as a client for a remote SOAP service: each public method packs its arguments into an
 * object array in declared order and hands that array to the inherited SoapHttpClientProtocol
 * machinery. That machinery serializes a document/literal, wrapped request, posts it to Url, and
 * returns the deserialized response parts, of which element 0 is cast to the expected result type.
 * Every remote operation appears as a trio: a blocking call, and a Begin/End pair for the
 * asynchronous pattern, where End must receive the IAsyncResult its matching Begin returned. The
 * only shared state is the inherited endpoint and connection settings. The constructor sets the
 * endpoint, and every call reads it.
 */
namespace nWebBox.MelroBex.RegisterI2 {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these wrapper methods instead of into them.
    /// The binding attribute names the SOAP binding and its XML namespace, so the messages built
    /// here must match that binding's definition on the service side. All wire behaviour (HTTP
    /// transport, serialization, fault handling) is inherited from SoapHttpClientProtocol, and this
    /// class adds only operation metadata and argument packing.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="MelroBexWebBoxBaseServiceSoap", Namespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService")]
    public class MelroBexWebBoxBaseService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Only the endpoint is configured here; timeouts, credentials, proxy and cookies keep the
        /// base class defaults unless the caller sets them. Url is an ordinary settable property,
        /// so a caller can point an instance at another host after construction and before the
        /// first call.
        /// </summary>
        public MelroBexWebBoxBaseService() {
            // The address is split into two literals joined at compile time, so it is one constant
            // string and nothing is built at run time.
            this.Url = "http://tst-com.solar-hub.example/MelroBexWebBoxBaseService/MelroBexWe" +
                "bBoxBaseService.asmx";
        }
        
        /// <summary>
        /// The SOAPAction string and request/response namespaces in this attribute must equal what
        /// the service expects, or the call is routed wrongly or rejected. With Wrapped style, the
        /// parameters become child elements of a single element named after the method. With
        /// Literal use, they are written by plain XML serialization rules. The base64Binary markers
        /// make each byte[] travel as base64 text rather than as a sequence of elements.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/RegisterWebBox" +
            "", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public WebBoxServiceResult RegisterWebBox(string deviceClass, string version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] macAdress, string serialNumber, string userIdentifier, string plantIdentifier, string language, int keyAlgorithm, string[] keyParameter, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] key) {
            // Invoke locates this method's metadata by the string name, serializes the array
            // against the declared parameter list position by position, and blocks until the
            // response arrives or fails. The array order therefore has to follow the signature
            // exactly: swapping two strings such as serialNumber and userIdentifier would compile
            // but send each value under the other's element name. A SOAP fault from the service
            // surfaces as an exception from Invoke, so nothing after it runs.
            object[] results = this.Invoke("RegisterWebBox", new object[] {
                        deviceClass,
                        version,
                        macAdress,
                        serialNumber,
                        userIdentifier,
                        plantIdentifier,
                        language,
                        keyAlgorithm,
                        keyParameter,
                        key});
            // Invoke returns the response's out values with the return value first, and this
            // operation has no out parameters, so the result is always at index 0.
            return ((WebBoxServiceResult)(results[0]));
        }
        
        /// <summary>
        /// Begin overloads carry no XML attributes of their own. BeginInvoke looks up the
        /// synchronous method by the same name and uses its parameter metadata, so the byte[]
        /// values still go out as base64. Begin returns as soon as the request has started, and
        /// callback runs when the response is ready, with asyncState handed through unchanged for
        /// the caller's own bookkeeping.
        /// </summary>
        public System.IAsyncResult BeginRegisterWebBox(string deviceClass, string version, byte[] macAdress, string serialNumber, string userIdentifier, string plantIdentifier, string language, int keyAlgorithm, string[] keyParameter, byte[] key, System.AsyncCallback callback, object asyncState) {
            // Same argument order as the blocking call; the two must stay in step because both are
            // serialized against one parameter description.
            return this.BeginInvoke("RegisterWebBox", new object[] {
                        deviceClass,
                        version,
                        macAdress,
                        serialNumber,
                        userIdentifier,
                        plantIdentifier,
                        language,
                        keyAlgorithm,
                        keyParameter,
                        key}, callback, asyncState);
        }
        
        /// <summary>
        /// EndInvoke waits if the call has not finished yet, and rethrows any transport or SOAP
        /// fault raised during the exchange. Passing an IAsyncResult from a different Begin method
        /// would pair the wrong response with this cast.
        /// </summary>
        public WebBoxServiceResult EndRegisterWebBox(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((WebBoxServiceResult)(results[0]));
        }

        /// <summary>
        /// C# allows RegisterWebBox to be overloaded, but SOAP messages need unique names.
        /// MessageName therefore gives this overload the name RegisterWebBox1, while the element
        /// names and SOAPAction still say RegisterWebBoxWithPlantName. The return attribute renames
        /// the result element, so the response is read from RegisterWebBoxWithPlantNameResult
        /// rather than the default name.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/RegisterWebBoxW" +
            "ithPlantName", RequestElementName="RegisterWebBoxWithPlantName", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseElementName="RegisterWebBoxWithPlantNameResponse", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Web.Services.WebMethodAttribute(MessageName="RegisterWebBox1")]
        [return: System.Xml.Serialization.XmlElementAttribute("RegisterWebBoxWithPlantNameResult")]
        public WebBoxServiceResult RegisterWebBox(string deviceClass, string version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] macAdress, string serialNumber, string userIdentifier, string plantIdentifier, string plantName, string language, int keyAlgorithm, string[] keyParameter, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] key) {
            // The string here must be the MessageName, not the C# method name. Passing
            // RegisterWebBox would pick up the first overload's metadata and serialize eleven
            // values against a ten-parameter description. plantName sits between plantIdentifier
            // and language, and that position is the only difference in layout from the first
            // overload.
            object[] results = this.Invoke("RegisterWebBox1", new object[] {
                        deviceClass,
                        version,
                        macAdress,
                        serialNumber,
                        userIdentifier,
                        plantIdentifier,
                        plantName,
                        language,
                        keyAlgorithm,
                        keyParameter,
                        key});
            return ((WebBoxServiceResult)(results[0]));
        }
        
        /// <summary>
        /// The Begin/End pair is suffixed with 1 instead of being overloaded, because asynchronous
        /// members with the same name and similar signatures would be hard to tell apart. The
        /// suffix also mirrors the MessageName the metadata is found under.
        /// </summary>
        public System.IAsyncResult BeginRegisterWebBox1(string deviceClass, string version, byte[] macAdress, string serialNumber, string userIdentifier, string plantIdentifier, string plantName, string language, int keyAlgorithm, string[] keyParameter, byte[] key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RegisterWebBox1", new object[] {
                        deviceClass,
                        version,
                        macAdress,
                        serialNumber,
                        userIdentifier,
                        plantIdentifier,
                        plantName,
                        language,
                        keyAlgorithm,
                        keyParameter,
                        key}, callback, asyncState);
        }
        
        /// <summary>
        /// Uses the same index-0 cast as the other End methods; the result type is
        /// WebBoxServiceResult, like the first overload, even though the wire name differs.
        /// </summary>
        public WebBoxServiceResult EndRegisterWebBox1(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((WebBoxServiceResult)(results[0]));
        }
        
        /// <summary>
        /// This third RegisterWebBox overload differs from the other two in both parameter order
        /// and return type. It starts with the byte[] instead of deviceClass, carries a password
        /// instead of plantIdentifier, puts version last, and yields WebBoxRegistrationResult. The
        /// C# overload resolution relies on that leading byte[] to tell it apart from the
        /// string-first overloads.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/RegisterWebBoxO" +
            "nNewPlant", RequestElementName="RegisterWebBoxOnNewPlant", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseElementName="RegisterWebBoxOnNewPlantResponse", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Web.Services.WebMethodAttribute(MessageName="RegisterWebBox2")]
        [return: System.Xml.Serialization.XmlElementAttribute("RegisterWebBoxOnNewPlantResult")]
        public WebBoxRegistrationResult RegisterWebBox([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] macAdress, string serialNumber, string userIdentifier, string password, string plantName, string language, int keyAlgorithm, string[] keyParameter, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] key, string version) {
            // Keyed by the MessageName RegisterWebBox2. Here version is the last array element,
            // unlike the first two overloads where it is second, so code copied between overloads
            // must be reordered to match each signature.
            object[] results = this.Invoke("RegisterWebBox2", new object[] {
                        macAdress,
                        serialNumber,
                        userIdentifier,
                        password,
                        plantName,
                        language,
                        keyAlgorithm,
                        keyParameter,
                        key,
                        version});
            // The cast is to WebBoxRegistrationResult, not WebBoxServiceResult. A caller switching
            // overloads must also change the type it stores the result in.
            return ((WebBoxRegistrationResult)(results[0]));
        }
        
        /// <summary>
        /// The 2 suffix tracks the MessageName, so the asynchronous form of the new-plant variant
        /// is reached only under this name.
        /// </summary>
        public System.IAsyncResult BeginRegisterWebBox2(byte[] macAdress, string serialNumber, string userIdentifier, string password, string plantName, string language, int keyAlgorithm, string[] keyParameter, byte[] key, string version, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RegisterWebBox2", new object[] {
                        macAdress,
                        serialNumber,
                        userIdentifier,
                        password,
                        plantName,
                        language,
                        keyAlgorithm,
                        keyParameter,
                        key,
                        version}, callback, asyncState);
        }
        
        /// <summary>
        /// Any exception from the exchange appears here rather than in BeginRegisterWebBox2,
        /// because the request runs in the background between the two calls.
        /// </summary>
        public WebBoxRegistrationResult EndRegisterWebBox2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((WebBoxRegistrationResult)(results[0]));
        }

        /// <summary>
        /// There is no MessageName attribute, because the C# name is already unique, so the default
        /// request and response element names derived from the method name apply.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/RegisterWebBoxO" +
            "nPlant", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public WebBoxServiceResult RegisterWebBoxOnPlant([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] macAdress, string serialNumber, string userIdentifier, string password, string plantIdentifier, int keyAlgorithm, string[] keyParameter, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] key, string version) {
            // Nine values in order: password sits directly after userIdentifier, and version comes
            // last. No language argument exists in this operation, unlike the RegisterWebBox
            // overloads.
            object[] results = this.Invoke("RegisterWebBoxOnPlant", new object[] {
                        macAdress,
                        serialNumber,
                        userIdentifier,
                        password,
                        plantIdentifier,
                        keyAlgorithm,
                        keyParameter,
                        key,
                        version});
            return ((WebBoxServiceResult)(results[0]));
        }
        
        /// <summary>
        /// Calls BeginInvoke with the same nine values and name as the blocking form, plus the
        /// callback and state the async pattern needs.
        /// </summary>
        public System.IAsyncResult BeginRegisterWebBoxOnPlant(byte[] macAdress, string serialNumber, string userIdentifier, string password, string plantIdentifier, int keyAlgorithm, string[] keyParameter, byte[] key, string version, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RegisterWebBoxOnPlant", new object[] {
                        macAdress,
                        serialNumber,
                        userIdentifier,
                        password,
                        plantIdentifier,
                        keyAlgorithm,
                        keyParameter,
                        key,
                        version}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the same result type as the blocking form, so code can switch between the two
        /// without changing how it reads the outcome.
        /// </summary>
        public WebBoxServiceResult EndRegisterWebBoxOnPlant(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((WebBoxServiceResult)(results[0]));
        }

        /// <summary>
        /// Only this operation takes a port, sent as an int. The proxy checks nothing, so a value
        /// outside 0 to 65535 is still serialized and left for the service to judge. No
        /// serialNumber is sent here, unlike the registration calls.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/UpdateWebBoxAd" +
            "ress", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public WebBoxServiceResult UpdateWebBoxAdress(string deviceClass, string version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] macAdress, string userIdentifier, string plantIdentifier, int port, int keyAlgorithm, string[] keyParameter, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] key) {
            // Position 5 carries port between plantIdentifier and keyAlgorithm. Moving it would
            // shift every later value into the wrong element.
            object[] results = this.Invoke("UpdateWebBoxAdress", new object[] {
                        deviceClass,
                        version,
                        macAdress,
                        userIdentifier,
                        plantIdentifier,
                        port,
                        keyAlgorithm,
                        keyParameter,
                        key});
            return ((WebBoxServiceResult)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous form takes the same nine values as the blocking one and adds the
        /// callback and state pair.
        /// </summary>
        public System.IAsyncResult BeginUpdateWebBoxAdress(string deviceClass, string version, byte[] macAdress, string userIdentifier, string plantIdentifier, int port, int keyAlgorithm, string[] keyParameter, byte[] key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateWebBoxAdress", new object[] {
                        deviceClass,
                        version,
                        macAdress,
                        userIdentifier,
                        plantIdentifier,
                        port,
                        keyAlgorithm,
                        keyParameter,
                        key}, callback, asyncState);
        }
        
        /// <summary>
        /// Index 0 holds the WebBoxServiceResult, as in the other registration-style End methods.
        /// </summary>
        public WebBoxServiceResult EndUpdateWebBoxAdress(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((WebBoxServiceResult)(results[0]));
        }

        /// <summary>
        /// A parameterless operation: with Wrapped style, the request body is an empty GetUtcNow
        /// element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/GetUtcNow", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetUtcNow() {
            // An empty array, not null, matches the empty parameter list. The response is returned
            // as a raw string, so any parsing into a date and time is left to the caller.
            object[] results = this.Invoke("GetUtcNow", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Passes an empty argument array, so only the callback and state differ from the blocking
        /// call.
        /// </summary>
        public System.IAsyncResult BeginGetUtcNow(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUtcNow", new object[0], callback, asyncState);
        }
        
        /// <summary>
        /// Yields the same unparsed string as GetUtcNow.
        /// </summary>
        public string EndGetUtcNow(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <summary>
        /// This operation spells its byte[] parameter macadress, while the registration calls use
        /// macAdress. The C# name becomes the XML element name, so renaming either one changes the
        /// wire format.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/RequestUpdateLi" +
            "st", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UpdateListResult RequestUpdateList([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] macadress, string deviceClass, string hwVersion, Binary[] binaryVersionArrayList) {
            // binaryVersionArrayList is serialized as a sequence of Binary elements. An empty
            // array and a null array may be written differently, so callers should not assume the
            // two are equivalent.
            object[] results = this.Invoke("RequestUpdateList", new object[] {
                        macadress,
                        deviceClass,
                        hwVersion,
                        binaryVersionArrayList});
            return ((UpdateListResult)(results[0]));
        }
        
        /// <summary>
        /// The same four values as the blocking form, followed by the callback and state.
        /// </summary>
        public System.IAsyncResult BeginRequestUpdateList(byte[] macadress, string deviceClass, string hwVersion, Binary[] binaryVersionArrayList, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RequestUpdateList", new object[] {
                        macadress,
                        deviceClass,
                        hwVersion,
                        binaryVersionArrayList}, callback, asyncState);
        }
        
        /// <summary>
        /// Yields an UpdateListResult. The serial- and Susy-keyed list calls further down return
        /// UpdateListResultI2 instead.
        /// </summary>
        public UpdateListResult EndRequestUpdateList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UpdateListResult)(results[0]));
        }

        /// <summary>
        /// fromAdress and byteCount pass through as plain ints with no bounds check here. A request
        /// with fromAdress 4096 and byteCount 512 sends exactly those two numbers as the sixth and
        /// seventh elements, and whatever range the service returns arrives inside UpdateResult.
        /// binaryVersion is a string in this operation, whereas the BySerial and BySusy variants
        /// take a BinaryVersion object.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/GetUpdate", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UpdateResult GetUpdate([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] macadress, string deviceClass, string hwVersion, string binaryIdentifier, string binaryVersion, int fromAdress, int byteCount) {
            // Seven values: the identity triple (macadress, deviceClass, hwVersion), then the
            // binary being asked for, then the offset and count last.
            object[] results = this.Invoke("GetUpdate", new object[] {
                        macadress,
                        deviceClass,
                        hwVersion,
                        binaryIdentifier,
                        binaryVersion,
                        fromAdress,
                        byteCount});
            return ((UpdateResult)(results[0]));
        }
        
        /// <summary>
        /// Each Begin call is an independent HTTP exchange. Several chunks can be requested in
        /// parallel, and their results arrive through separate End calls in whatever order the
        /// responses complete.
        /// </summary>
        public System.IAsyncResult BeginGetUpdate(byte[] macadress, string deviceClass, string hwVersion, string binaryIdentifier, string binaryVersion, int fromAdress, int byteCount, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUpdate", new object[] {
                        macadress,
                        deviceClass,
                        hwVersion,
                        binaryIdentifier,
                        binaryVersion,
                        fromAdress,
                        byteCount}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the UpdateResult for the range requested by the matching Begin call; nothing on
        /// this side ties a result to its offset except that pairing.
        /// </summary>
        public UpdateResult EndGetUpdate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UpdateResult)(results[0]));
        }

        /// <summary>
        /// Identifies the device by plantid, userid, MAC and serial number together with
        /// deviceClass. It reports installed binaries as BinaryI2 entries rather than the Binary
        /// entries of RequestUpdateList.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/RequestUpdateLi" +
            "stBySerial", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UpdateListResultI2 RequestUpdateListBySerial(string plantid, string userid, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] macadress, string serialNumber, string deviceClass, BinaryI2[] binaryI2VersionArrayList) {
            // Six values, with plantid and userid first. This leading pair is shared by every
            // BySerial, BySusy and UpdateDownloaded call, so keep it in front when adding
            // parameters.
            object[] results = this.Invoke("RequestUpdateListBySerial", new object[] {
                        plantid,
                        userid,
                        macadress,
                        serialNumber,
                        deviceClass,
                        binaryI2VersionArrayList});
            return ((UpdateListResultI2)(results[0]));
        }
        
        /// <summary>
        /// Same six values and order as the blocking form, followed by the callback and state.
        /// </summary>
        public System.IAsyncResult BeginRequestUpdateListBySerial(string plantid, string userid, byte[] macadress, string serialNumber, string deviceClass, BinaryI2[] binaryI2VersionArrayList, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RequestUpdateListBySerial", new object[] {
                        plantid,
                        userid,
                        macadress,
                        serialNumber,
                        deviceClass,
                        binaryI2VersionArrayList}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns UpdateListResultI2, the same type as RequestUpdateListBySusy, so one handler can
        /// process results from either lookup.
        /// </summary>
        public UpdateListResultI2 EndRequestUpdateListBySerial(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UpdateListResultI2)(results[0]));
        }

        /// <summary>
        /// Unlike GetUpdate, binaryVersion is a BinaryVersion object, serialized as a nested
        /// element rather than a string. As in GetUpdate, fromAdress and byteCount are sent without
        /// checks.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/GetUpdateBySeria" +
            "l", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UpdateResultI2 GetUpdateBySerial(string plantid, string userid, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] macadress, string serialNumber, string deviceClass, string binaryIdentifier, BinaryVersion binaryVersion, int fromAdress, int byteCount) {
            // Nine values. deviceClass sits at position 4 here; the BySusy twin puts susyID, an
            // int, in that slot and is otherwise identical.
            object[] results = this.Invoke("GetUpdateBySerial", new object[] {
                        plantid,
                        userid,
                        macadress,
                        serialNumber,
                        deviceClass,
                        binaryIdentifier,
                        binaryVersion,
                        fromAdress,
                        byteCount});
            return ((UpdateResultI2)(results[0]));
        }
        
        /// <summary>
        /// Mirrors the blocking form's nine values, then adds the callback and state.
        /// </summary>
        public System.IAsyncResult BeginGetUpdateBySerial(string plantid, string userid, byte[] macadress, string serialNumber, string deviceClass, string binaryIdentifier, BinaryVersion binaryVersion, int fromAdress, int byteCount, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUpdateBySerial", new object[] {
                        plantid,
                        userid,
                        macadress,
                        serialNumber,
                        deviceClass,
                        binaryIdentifier,
                        binaryVersion,
                        fromAdress,
                        byteCount}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns UpdateResultI2, the type shared with GetUpdateBySusy.
        /// </summary>
        public UpdateResultI2 EndGetUpdateBySerial(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UpdateResultI2)(results[0]));
        }

        /// <summary>
        /// The same request shape as RequestUpdateListBySerial, except that the device class string
        /// is replaced by the integer susyID.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/RequestUpdateLi" +
            "stBySusy", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UpdateListResultI2 RequestUpdateListBySusy(string plantid, string userid, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] macadress, string serialNumber, int susyID, BinaryI2[] binaryI2VersionArrayList) {
            // susyID is boxed as an int in the array and serialized as an integer element. A value
            // of 0 is still sent, because value types are never omitted the way null references
            // can be.
            object[] results = this.Invoke("RequestUpdateListBySusy", new object[] {
                        plantid,
                        userid,
                        macadress,
                        serialNumber,
                        susyID,
                        binaryI2VersionArrayList});
            return ((UpdateListResultI2)(results[0]));
        }
        
        /// <summary>
        /// Same six values as the blocking form, with the callback and state appended.
        /// </summary>
        public System.IAsyncResult BeginRequestUpdateListBySusy(string plantid, string userid, byte[] macadress, string serialNumber, int susyID, BinaryI2[] binaryI2VersionArrayList, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RequestUpdateListBySusy", new object[] {
                        plantid,
                        userid,
                        macadress,
                        serialNumber,
                        susyID,
                        binaryI2VersionArrayList}, callback, asyncState);
        }
        
        /// <summary>
        /// Yields the same UpdateListResultI2 type as the serial-keyed list request.
        /// </summary>
        public UpdateListResultI2 EndRequestUpdateListBySusy(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UpdateListResultI2)(results[0]));
        }

        /// <summary>
        /// The chunk request matching RequestUpdateListBySusy. Its parameters are identical to
        /// GetUpdateBySerial except for susyID in place of deviceClass.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/GetUpdateBySusy" +
            "", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UpdateResultI2 GetUpdateBySusy(string plantid, string userid, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] macadress, string serialNumber, int susyID, string binaryIdentifier, BinaryVersion binaryVersion, int fromAdress, int byteCount) {
            // binaryVersion at position 7 is a BinaryVersion object, and the offset and count
            // follow it in the last two slots.
            object[] results = this.Invoke("GetUpdateBySusy", new object[] {
                        plantid,
                        userid,
                        macadress,
                        serialNumber,
                        susyID,
                        binaryIdentifier,
                        binaryVersion,
                        fromAdress,
                        byteCount});
            return ((UpdateResultI2)(results[0]));
        }
        
        /// <summary>
        /// Same nine values as the blocking form, plus the callback and state.
        /// </summary>
        public System.IAsyncResult BeginGetUpdateBySusy(string plantid, string userid, byte[] macadress, string serialNumber, int susyID, string binaryIdentifier, BinaryVersion binaryVersion, int fromAdress, int byteCount, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUpdateBySusy", new object[] {
                        plantid,
                        userid,
                        macadress,
                        serialNumber,
                        susyID,
                        binaryIdentifier,
                        binaryVersion,
                        fromAdress,
                        byteCount}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns UpdateResultI2, the same as the serial-keyed chunk request.
        /// </summary>
        public UpdateResultI2 EndGetUpdateBySusy(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UpdateResultI2)(results[0]));
        }

        /// <summary>
        /// Reports a binary by identity and version without any offset or count, and returns an
        /// UpdateDownloadResult. This overload keys the device by the deviceClass string.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/UpdateDownloaded" +
            "", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UpdateDownloadResult UpdateDownloaded(string plantid, string userid, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] macadress, string serialNumber, string deviceClass, string binaryIdentifier, BinaryVersion binaryVersion) {
            // Seven values ending with the BinaryVersion object.
            object[] results = this.Invoke("UpdateDownloaded", new object[] {
                        plantid,
                        userid,
                        macadress,
                        serialNumber,
                        deviceClass,
                        binaryIdentifier,
                        binaryVersion});
            return ((UpdateDownloadResult)(results[0]));
        }
        
        /// <summary>
        /// Same seven values as the blocking call, then the callback and state.
        /// </summary>
        public System.IAsyncResult BeginUpdateDownloaded(string plantid, string userid, byte[] macadress, string serialNumber, string deviceClass, string binaryIdentifier, BinaryVersion binaryVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateDownloaded", new object[] {
                        plantid,
                        userid,
                        macadress,
                        serialNumber,
                        deviceClass,
                        binaryIdentifier,
                        binaryVersion}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the UpdateDownloadResult for the matching Begin call.
        /// </summary>
        public UpdateDownloadResult EndUpdateDownloaded(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UpdateDownloadResult)(results[0]));
        }

        /// <summary>
        /// This overload is told apart from the previous one in C# only by int susyID versus string
        /// deviceClass at position 5. On the wire it uses the MessageName UpdateDownloaded1 and the
        /// element names UpdateDownloadedBySusyId and UpdateDownloadedBySusyIdResult, so a call
        /// such as UpdateDownloaded(p, u, m, s, 7, b, v) resolves here and goes out as the BySusyId
        /// message.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/UpdateDownloaded" +
            "BySusyId", RequestElementName="UpdateDownloadedBySusyId", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseElementName="UpdateDownloadedBySusyIdResponse", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Web.Services.WebMethodAttribute(MessageName="UpdateDownloaded1")]
        [return: System.Xml.Serialization.XmlElementAttribute("UpdateDownloadedBySusyIdResult")]
        public UpdateDownloadResult UpdateDownloaded(string plantid, string userid, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] macadress, string serialNumber, int susyID, string binaryIdentifier, BinaryVersion binaryVersion) {
            // The name must be UpdateDownloaded1 to pick up this overload's metadata. Using
            // UpdateDownloaded would serialize an int against a string parameter description.
            object[] results = this.Invoke("UpdateDownloaded1", new object[] {
                        plantid,
                        userid,
                        macadress,
                        serialNumber,
                        susyID,
                        binaryIdentifier,
                        binaryVersion});
            return ((UpdateDownloadResult)(results[0]));
        }
        
        /// <summary>
        /// The 1 suffix again follows the MessageName, because Begin methods cannot be told apart
        /// by overloading the way the blocking ones are.
        /// </summary>
        public System.IAsyncResult BeginUpdateDownloaded1(string plantid, string userid, byte[] macadress, string serialNumber, int susyID, string binaryIdentifier, BinaryVersion binaryVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateDownloaded1", new object[] {
                        plantid,
                        userid,
                        macadress,
                        serialNumber,
                        susyID,
                        binaryIdentifier,
                        binaryVersion}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the same UpdateDownloadResult type as the deviceClass overload.
        /// </summary>
        public UpdateDownloadResult EndUpdateDownloaded1(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UpdateDownloadResult)(results[0]));
        }

        /// <summary>
        /// Takes credentials as two plain strings with no device identity, plus a requestType
        /// string and a BinaryI2 array. Both strings are serialized as ordinary XML text, so they
        /// travel as readable values inside the request body.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/ExportUpdates" +
            "", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UpdateAllResult ExportUpdates(string userName, string passWord, string requestType, BinaryI2[] binaryI2VersionArrayList) {
            // Four values; requestType is passed through unchanged, and no set of allowed values
            // is checked here.
            object[] results = this.Invoke("ExportUpdates", new object[] {
                        userName,
                        passWord,
                        requestType,
                        binaryI2VersionArrayList});
            return ((UpdateAllResult)(results[0]));
        }
        
        /// <summary>
        /// Same four values as the blocking call, then the callback and state.
        /// </summary>
        public System.IAsyncResult BeginExportUpdates(string userName, string passWord, string requestType, BinaryI2[] binaryI2VersionArrayList, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ExportUpdates", new object[] {
                        userName,
                        passWord,
                        requestType,
                        binaryI2VersionArrayList}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns an UpdateAllResult, a type used by no other operation in this class.
        /// </summary>
        public UpdateAllResult EndExportUpdates(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UpdateAllResult)(results[0]));
        }

        /// <summary>
        /// data goes as base64 and crc as an unsigned 16-bit value, so crc can only hold 0 to
        /// 65535. The proxy sends crc exactly as given and never computes it from data, leaving any
        /// consistency check to the service.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/RegisterDeviceT" +
            "ype", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public WebBoxServiceResult RegisterDeviceType(string deviceType, string version, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] macadress, string userIdentifier, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] data, ushort crc, int keyAlgorithm, string[] keyParameter, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] key) {
            // Nine values with crc boxed as ushort. Changing its C# type to int would also change
            // the XML type declared for that element.
            object[] results = this.Invoke("RegisterDeviceType", new object[] {
                        deviceType,
                        version,
                        macadress,
                        userIdentifier,
                        data,
                        crc,
                        keyAlgorithm,
                        keyParameter,
                        key});
            return ((WebBoxServiceResult)(results[0]));
        }
        
        /// <summary>
        /// Same nine values as the blocking form, with crc still a ushort, followed by the callback
        /// and state.
        /// </summary>
        public System.IAsyncResult BeginRegisterDeviceType(string deviceType, string version, byte[] macadress, string userIdentifier, byte[] data, ushort crc, int keyAlgorithm, string[] keyParameter, byte[] key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RegisterDeviceType", new object[] {
                        deviceType,
                        version,
                        macadress,
                        userIdentifier,
                        data,
                        crc,
                        keyAlgorithm,
                        keyParameter,
                        key}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the same WebBoxServiceResult type as the registration calls.
        /// </summary>
        public WebBoxServiceResult EndRegisterDeviceType(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((WebBoxServiceResult)(results[0]));
        }

        /// <summary>
        /// The credential arrives as a string named passwordMD5. The proxy performs no hashing, so
        /// whatever the caller supplies is sent as-is. The result type is WebBoxPlantResult.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("www.solar-hub.example/WebServices/MelroBexWebBoxBaseService/RequestPlantsFo" +
            "rUser", RequestNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", ResponseNamespace="www.solar-hub.example/WebServices/MelroBexWebBoxBaseService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public WebBoxPlantResult RequestPlantsForUser(string userIdentifier, string passwordMD5, int keyAlgorithm, string[] keyParameter, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] key, string version) {
            // Six values with version last, following the layout of RegisterWebBoxOnPlant rather
            // than the deviceClass-first calls.
            object[] results = this.Invoke("RequestPlantsForUser", new object[] {
                        userIdentifier,
                        passwordMD5,
                        keyAlgorithm,
                        keyParameter,
                        key,
                        version});
            return ((WebBoxPlantResult)(results[0]));
        }
        
        /// <summary>
        /// Same six values as the blocking call, with the callback and state appended.
        /// </summary>
        public System.IAsyncResult BeginRequestPlantsForUser(string userIdentifier, string passwordMD5, int keyAlgorithm, string[] keyParameter, byte[] key, string version, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RequestPlantsForUser", new object[] {
                        userIdentifier,
                        passwordMD5,
                        keyAlgorithm,
                        keyParameter,
                        key,
                        version}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the WebBoxPlantResult from index 0. Like every End method here, it must be
        /// called exactly once per Begin so the pending exchange is completed and its errors are
        /// observed.
        /// </summary>
        public WebBoxPlantResult EndRequestPlantsForUser(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((WebBoxPlantResult)(results[0]));
        }
    }
}
