using MelriLia.GTP.LicenseCheck;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace MelriLia.GTP.LicenseCheck {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://melrilia.nu/", ConfigurationName="LicenseCheck.LicenseCheckSoap")]
    public interface LicenseCheckSoap {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://melrilia.nu/IsValid", ReplyAction="*")]
        System.IAsyncResult BeginIsValid(IsValidRequest request, System.AsyncCallback callback, object asyncState);
        
        IsValidResponse EndIsValid(System.IAsyncResult result);
    }
}
