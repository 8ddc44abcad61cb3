using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ServiceModel;

namespace Ozeki.MediaGateway.SilverlightService
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName="SilverlightService.ISilverlightService", CallbackContract=typeof(ISilverlightServiceCallback))]
    public interface ISilverlightService
    {
        
        [ServiceKnownTypeAttribute(typeof(byte[]))]
        [ServiceKnownTypeAttribute(typeof(DataType))]
        [ServiceKnownTypeAttribute(typeof(CodecType))]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        [ServiceKnownTypeAttribute(typeof(MConnectionState))]
        [ServiceKnownTypeAttribute(typeof(StreamState))]
        [ServiceKnownTypeAttribute(typeof(InternalAsObject[]))]
        [OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/ISilverlightService/Connect")]
        [ServiceKnownTypeAttribute(typeof(KeyValuePair))]
        [ServiceKnownTypeAttribute(typeof(KeyValuePair[]))]
        [ServiceKnownTypeAttribute(typeof(string[]))]
        [ServiceKnownTypeAttribute(typeof(InternalAsObject))]
        IAsyncResult BeginConnect(object[] parameters, AsyncCallback callback, object asyncState);
        
        void EndConnect(IAsyncResult result);
        
        [OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/ISilverlightService/PlayMediaStream")]
        IAsyncResult BeginPlayMediaStream(string streamName, AsyncCallback callback, object asyncState);
        
        void EndPlayMediaStream(IAsyncResult result);
        
        [OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/ISilverlightService/PublishMediaStream")]
        IAsyncResult BeginPublishMediaStream(string streamName, AsyncCallback callback, object asyncState);
        
        void EndPublishMediaStream(IAsyncResult result);
        
        [OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/ISilverlightService/ClosePublishedStream")]
        IAsyncResult BeginClosePublishedStream(string streamName, AsyncCallback callback, object asyncState);
        
        void EndClosePublishedStream(IAsyncResult result);
        
        [OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/ISilverlightService/StopPlaying")]
        IAsyncResult BeginStopPlaying(string streamName, AsyncCallback callback, object asyncState);
        
        void EndStopPlaying(IAsyncResult result);
        
        [OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/ISilverlightService/SendMediaData")]
        IAsyncResult BeginSendMediaData(string streamName, DataType dataType, CodecType codecType, byte[] data, int timeStamp, AsyncCallback callback, object asyncState);
        
        void EndSendMediaData(IAsyncResult result);
        
        [ServiceKnownTypeAttribute(typeof(InternalAsObject[]))]
        [ServiceKnownTypeAttribute(typeof(InternalAsObject))]
        [ServiceKnownTypeAttribute(typeof(KeyValuePair[]))]
        [ServiceKnownTypeAttribute(typeof(KeyValuePair))]
        [ServiceKnownTypeAttribute(typeof(byte[]))]
        [ServiceKnownTypeAttribute(typeof(string[]))]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        [OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/ISilverlightService/InvokeOnConnection")]
        [ServiceKnownTypeAttribute(typeof(MConnectionState))]
        [ServiceKnownTypeAttribute(typeof(StreamState))]
        [ServiceKnownTypeAttribute(typeof(DataType))]
        [ServiceKnownTypeAttribute(typeof(CodecType))]
        IAsyncResult BeginInvokeOnConnection(string methodName, object[] parameters, AsyncCallback callback, object asyncState);
        
        void EndInvokeOnConnection(IAsyncResult result);
        
        [ServiceKnownTypeAttribute(typeof(KeyValuePair))]
        [ServiceKnownTypeAttribute(typeof(InternalAsObject[]))]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        [ServiceKnownTypeAttribute(typeof(string[]))]
        [ServiceKnownTypeAttribute(typeof(byte[]))]
        [ServiceKnownTypeAttribute(typeof(MConnectionState))]
        [ServiceKnownTypeAttribute(typeof(StreamState))]
        [ServiceKnownTypeAttribute(typeof(DataType))]
        [ServiceKnownTypeAttribute(typeof(CodecType))]
        [ServiceKnownTypeAttribute(typeof(InternalAsObject))]
        [ServiceKnownTypeAttribute(typeof(KeyValuePair[]))]
        [OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/ISilverlightService/InvokeOnMediaStream")]
        IAsyncResult BeginInvokeOnMediaStream(string streamName, string methodName, object[] parameters, AsyncCallback callback, object asyncState);
        
        void EndInvokeOnMediaStream(IAsyncResult result);
        
        [OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/ISilverlightService/InvokeKeepalive")]
        IAsyncResult BeginInvokeKeepalive(AsyncCallback callback, object asyncState);
        
        void EndInvokeKeepalive(IAsyncResult result);
    }
}
