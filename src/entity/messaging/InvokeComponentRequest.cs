/*
 * Request message asking for the method named by methodName to be called on a component of one
 * entity, with the argument values in parameters.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.communication.messaging.amf;
using System.Linq;

namespace com.garrarel.entitysystem.entity.messaging
{
    public class InvokeComponentRequest : AbstractRequest
    {
        public string      componentCanonicalName;
        public EntityId    entityId;
        public string      methodName;
        public List<object> parameters;

        public InvokeComponentRequest()
        {
        }
		public override string ToString ()
		{
			// A null list prints as an empty string and null elements print as the word null, so
			// the log line still shows each argument position.
			string parametersResult = parameters == null ? string.Empty : string.Join(", ",
                              parameters.Select(p => p == null ? "null" : p.ToString()).ToArray());
			return string.Format("[InvokeComponentRequest entityId={0}, componentCanonicalName={1}, methodName={2}, parameters={3}]",entityId,componentCanonicalName, methodName,parametersResult);
		}
	}
}
