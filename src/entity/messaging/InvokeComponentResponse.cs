/*
 * Response message for a component invocation, carrying the entity id and the component and method
 * names along with the InvokeResult that holds the outcome.
 */
using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.entitysystem.entity.messaging
{
    public class InvokeComponentResponse : AbstractResponse
    {
        public string      componentCanonicalName;
        public EntityId    entityId;
        public InvokeResult invokeResult;
        public string      methodName;

        public InvokeComponentResponse()
        {
        }

		public override string ToString()
		{
			return string.Format("[InvokeComponentResponse entityId={0}, componentCanonicalName={1}, methodName={2}, invokeResult={3}]",entityId, componentCanonicalName,methodName, invokeResult);
		}
    }
}
