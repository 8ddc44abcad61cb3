using System.Runtime.Serialization;

namespace Ozeki.MediaGateway.SilverlightService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="MConnectionState", Namespace="http://schemas.datacontract.org/2004/07/Ozeki.MediaGateway")]
    public enum MConnectionState : int {
        
        [EnumMemberAttribute()]
        Success = 0,
        
        [EnumMemberAttribute()]
        LncTrialPeriod = 1,
        
        [EnumMemberAttribute()]
        LncTrialPeriodExpired = 2,
        
        [EnumMemberAttribute()]
        LncConnectionLimit = 3,
    }
}
