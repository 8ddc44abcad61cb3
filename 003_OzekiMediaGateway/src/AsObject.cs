using System.Collections.Generic;
using System.Linq;
using Ozeki.MediaGateway.SilverlightService;

namespace Ozeki.MediaGateway
{
    /// <summary>
    /// An object of named values that can be passed to and from the gateway.
    /// </summary>
    public class AsObject : Dictionary<string, object>
    {
        /// <summary>
        /// Gives the service's form of this object; nested AsObjects are converted too.
        /// </summary>
        internal InternalAsObject ConvertToInternalAsObject()
        {
            return new InternalAsObject
            {
                Properties = this.Select(p => new KeyValuePair { Key = p.Key, Value = p.Value is AsObject ? ((AsObject)p.Value).ConvertToInternalAsObject() : p.Value }).ToArray()
            };
        }

        /// <summary>
        /// Gives the AsObject of the service's form; nested objects are converted too.
        /// </summary>
        internal static AsObject CreateAsObject(InternalAsObject internalAsObject)
        {
            AsObject asObject = new AsObject();
            foreach (KeyValuePair pair in internalAsObject.Properties ?? new KeyValuePair[0])
            {
                asObject[pair.Key] = pair.Value is InternalAsObject ? CreateAsObject((InternalAsObject)pair.Value) : pair.Value;
            }
            return asObject;
        }
    }
}
