using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace Ozeki.MediaGateway.SilverlightService
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName="SilverlightService.IPolicyRetriever")]
    public interface IPolicyRetriever {
        
        [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IPolicyRetriever/GetSilverlightPolicy", ReplyAction="http://tempuri.org/IPolicyRetriever/GetSilverlightPolicyResponse")]
        IAsyncResult BeginGetSilverlightPolicy(AsyncCallback callback, object asyncState);
        
        byte[] EndGetSilverlightPolicy(IAsyncResult result);
    }
}
