using System.Runtime.Serialization;

namespace Ozeki.MediaGateway.SilverlightService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="InternalAsObject", Namespace="http://schemas.datacontract.org/2004/07/Ozeki.MediaGateway")]
    public partial class InternalAsObject {
        
        [DataMemberAttribute()]
        public KeyValuePair[] Properties { get; set; }
    }
}
