using System.Runtime.Serialization;

namespace Ozeki.MediaGateway.SilverlightService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="KeyValuePair", Namespace="http://schemas.datacontract.org/2004/07/Ozeki.MediaGateway")]
    public partial class KeyValuePair {
        
        [DataMemberAttribute()]
        public string Key { get; set; }
        
        [DataMemberAttribute()]
        public object Value { get; set; }
    }
}
