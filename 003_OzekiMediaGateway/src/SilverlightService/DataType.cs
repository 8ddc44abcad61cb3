using System.Runtime.Serialization;

namespace Ozeki.MediaGateway.SilverlightService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="DataType", Namespace="http://schemas.datacontract.org/2004/07/Ozeki.MediaGateway.Data")]
    public enum DataType : int {
        
        [EnumMemberAttribute()]
        Audio = 0,
        
        [EnumMemberAttribute()]
        Video = 1,
    }
}
