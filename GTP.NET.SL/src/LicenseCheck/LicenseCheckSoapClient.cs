namespace MelriLia.GTP.LicenseCheck {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class LicenseCheckSoapClient : System.ServiceModel.ClientBase<LicenseCheckSoap>, LicenseCheckSoap {
        
        private System.ServiceModel.ClientBase<LicenseCheckSoap>.BeginOperationDelegate onBeginIsValidDelegate;
        
        private System.ServiceModel.ClientBase<LicenseCheckSoap>.EndOperationDelegate onEndIsValidDelegate;
        
        private System.Threading.SendOrPostCallback onIsValidCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LicenseCheckSoap>.BeginOperationDelegate onBeginOpenDelegate;
        
        private System.ServiceModel.ClientBase<LicenseCheckSoap>.EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LicenseCheckSoap>.BeginOperationDelegate onBeginCloseDelegate;
        
        private System.ServiceModel.ClientBase<LicenseCheckSoap>.EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseCheckSoapClient"/> class.
        /// </summary>
        public LicenseCheckSoapClient() {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseCheckSoapClient"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">The endpoint configuration.</param>
        public LicenseCheckSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseCheckSoapClient"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">The endpoint configuration.</param>
        /// <param name="remoteAddress">The remote address.</param>
        public LicenseCheckSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseCheckSoapClient"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">The endpoint configuration.</param>
        /// <param name="remoteAddress">The remote address.</param>
        public LicenseCheckSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseCheckSoapClient"/> class.
        /// </summary>
        /// <param name="binding">The binding.</param>
        /// <param name="remoteAddress">The remote address.</param>
        public LicenseCheckSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Gets or sets the cookie container.
        /// </summary>
        /// <value>The cookie container.</value>
        public System.Net.CookieContainer CookieContainer {
            get {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    return httpCookieContainerManager.CookieContainer;
                }
                else {
                    return null;
                }
            }
            set {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    httpCookieContainerManager.CookieContainer = value;
                }
                else {
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an " +
                            "HttpCookieContainerBindingElement.");
                }
            }
        }
        
        /// <summary>
        /// Occurs when the IsValid operation completes.
        /// </summary>
        public event System.EventHandler<IsValidCompletedEventArgs> IsValidCompleted;
        
        /// <summary>
        /// Occurs when the Open operation completes.
        /// </summary>
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        /// <summary>
        /// Occurs when the Close operation completes.
        /// </summary>
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult LicenseCheckSoap.BeginIsValid(IsValidRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginIsValid(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private System.IAsyncResult BeginIsValid(string key, string license, string message, System.AsyncCallback callback, object asyncState) {
            IsValidRequest inValue = new IsValidRequest();
            inValue.Body = new IsValidRequestBody();
            inValue.Body.key = key;
            inValue.Body.license = license;
            inValue.Body.message = message;
            return ((LicenseCheckSoap)(this)).BeginIsValid(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        IsValidResponse LicenseCheckSoap.EndIsValid(System.IAsyncResult result) {
            return base.Channel.EndIsValid(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool EndIsValid(System.IAsyncResult result, out string message) {
            IsValidResponse retVal = ((LicenseCheckSoap)(this)).EndIsValid(result);
            message = retVal.Body.message;
            return retVal.Body.IsValidResult;
        }
        
        private System.IAsyncResult OnBeginIsValid(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string key = ((string)(inValues[0]));
            string license = ((string)(inValues[1]));
            string message = ((string)(inValues[2]));
            return this.BeginIsValid(key, license, message, callback, asyncState);
        }
        
        private object[] OnEndIsValid(System.IAsyncResult result) {
            string message;
            bool retVal = this.EndIsValid(result, out message);
            return new object[] {
                    message,
                    retVal};
        }
        
        private void OnIsValidCompleted(object state) {
            if ((this.IsValidCompleted != null)) {
                System.ServiceModel.ClientBase<LicenseCheckSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LicenseCheckSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.IsValidCompleted(this, new IsValidCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void IsValidAsync(string key, string license, string message) {
            this.IsValidAsync(key, license, message, null);
        }
        
        public void IsValidAsync(string key, string license, string message, object userState) {
            if ((this.onBeginIsValidDelegate == null)) {
                this.onBeginIsValidDelegate = new System.ServiceModel.ClientBase<LicenseCheckSoap>.BeginOperationDelegate(this.OnBeginIsValid);
            }
            if ((this.onEndIsValidDelegate == null)) {
                this.onEndIsValidDelegate = new System.ServiceModel.ClientBase<LicenseCheckSoap>.EndOperationDelegate(this.OnEndIsValid);
            }
            if ((this.onIsValidCompletedDelegate == null)) {
                this.onIsValidCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnIsValidCompleted);
            }
            base.InvokeAsync(this.onBeginIsValidDelegate, new object[] {
                        key,
                        license,
                        message}, this.onEndIsValidDelegate, this.onIsValidCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }
        
        private object[] OnEndOpen(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }
        
        private void OnOpenCompleted(object state) {
            if ((this.OpenCompleted != null)) {
                System.ServiceModel.ClientBase<LicenseCheckSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LicenseCheckSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new System.ServiceModel.ClientBase<LicenseCheckSoap>.BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new System.ServiceModel.ClientBase<LicenseCheckSoap>.EndOperationDelegate(this.OnEndOpen);
            }
            if ((this.onOpenCompletedDelegate == null)) {
                this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
            }
            base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
        }
        
        private object[] OnEndClose(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
            return null;
        }
        
        private void OnCloseCompleted(object state) {
            if ((this.CloseCompleted != null)) {
                System.ServiceModel.ClientBase<LicenseCheckSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LicenseCheckSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new System.ServiceModel.ClientBase<LicenseCheckSoap>.BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new System.ServiceModel.ClientBase<LicenseCheckSoap>.EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override LicenseCheckSoap CreateChannel() {
            return new LicenseCheckSoapClientChannel(this);
        }
        
        private class LicenseCheckSoapClientChannel : System.ServiceModel.ClientBase<LicenseCheckSoap>.ChannelBase<LicenseCheckSoap>, LicenseCheckSoap {
            
            public LicenseCheckSoapClientChannel(System.ServiceModel.ClientBase<LicenseCheckSoap> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginIsValid(IsValidRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("IsValid", _args, callback, asyncState);
                return _result;
            }
            
            public IsValidResponse EndIsValid(System.IAsyncResult result) {
                object[] _args = new object[0];
                IsValidResponse _result = ((IsValidResponse)(base.EndInvoke("IsValid", _args, result)));
                return _result;
            }
        }
    }

}
