using System.Runtime.Serialization;

namespace Ozeki.MediaGateway.SilverlightService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="StreamState", Namespace="http://schemas.datacontract.org/2004/07/Ozeki.MediaGateway")]
    public enum StreamState : int {
        
        [EnumMemberAttribute()]
        PlayingStarted = 0,
        
        [EnumMemberAttribute()]
        PlayingFailed = 1,
        
        [EnumMemberAttribute()]
        PlayingDenied = 2,
        
        [EnumMemberAttribute()]
        PlayingStopped = 3,
        
        [EnumMemberAttribute()]
        PublishingSuccess = 4,
        
        [EnumMemberAttribute()]
        PublishingFailed = 5,
        
        [EnumMemberAttribute()]
        PublishingDenied = 6,
        
        [EnumMemberAttribute()]
        StreamClosed = 7,
    }
}
