using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ServiceModel;

namespace Ozeki.MediaGateway.SilverlightService
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ISilverlightServiceCallback
    {
        
        [OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ISilverlightService/ConnectionStateChanged")]
        void ConnectionStateChanged(MConnectionState connectionState);
        
        [OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ISilverlightService/PublishStreamStateChanged")]
        void PublishStreamStateChanged(string streamName, StreamState streamState);
        
        [OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ISilverlightService/PlayStreamStateChanged")]
        void PlayStreamStateChanged(string streamName, StreamState streamState);
        
        [OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ISilverlightService/MediaDataReceived")]
        void MediaDataReceived(string streamName, CodecType codecType, DataType dataType, byte[] data, int timeStamp);
        
        [ServiceKnownTypeAttribute(typeof(byte[]))]
        [ServiceKnownTypeAttribute(typeof(DataType))]
        [ServiceKnownTypeAttribute(typeof(CodecType))]
        [ServiceKnownTypeAttribute(typeof(InternalAsObject))]
        [ServiceKnownTypeAttribute(typeof(KeyValuePair[]))]
        [ServiceKnownTypeAttribute(typeof(KeyValuePair))]
        [ServiceKnownTypeAttribute(typeof(string[]))]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        [OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ISilverlightService/MethodInvokedOnConnection")]
        [ServiceKnownTypeAttribute(typeof(MConnectionState))]
        [ServiceKnownTypeAttribute(typeof(StreamState))]
        [ServiceKnownTypeAttribute(typeof(InternalAsObject[]))]
        void MethodInvokedOnConnection(string methodName, object[] parameters);
        
        [ServiceKnownTypeAttribute(typeof(InternalAsObject))]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        [ServiceKnownTypeAttribute(typeof(MConnectionState))]
        [ServiceKnownTypeAttribute(typeof(StreamState))]
        [ServiceKnownTypeAttribute(typeof(DataType))]
        [OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ISilverlightService/MethodInvokedOnStream")]
        [ServiceKnownTypeAttribute(typeof(CodecType))]
        [ServiceKnownTypeAttribute(typeof(KeyValuePair[]))]
        [ServiceKnownTypeAttribute(typeof(byte[]))]
        [ServiceKnownTypeAttribute(typeof(KeyValuePair))]
        [ServiceKnownTypeAttribute(typeof(InternalAsObject[]))]
        [ServiceKnownTypeAttribute(typeof(string[]))]
        void MethodInvokedOnStream(string streamName, string methodName, object[] parameters);
        
        [OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ISilverlightService/KeepaliveInvoked")]
        void KeepaliveInvoked();
    }
}
