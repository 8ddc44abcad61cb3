using System.Runtime.Serialization;

namespace Ozeki.MediaGateway.SilverlightService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="CodecType", Namespace="http://schemas.datacontract.org/2004/07/Ozeki.MediaGateway.Data")]
    public enum CodecType : int {
        
        [EnumMemberAttribute()]
        PCM = 0,
        
        [EnumMemberAttribute()]
        Speex8000 = 1,
        
        [EnumMemberAttribute()]
        H264 = 2,
        
        [EnumMemberAttribute()]
        Jpeg = 3,
    }
}
