/*
 * Outcome of a component method call, pairing a developer message with a list of result values;
 * result stays null until assigned.
 */
using System.Collections.Generic;

namespace com.garrarel.entitysystem.entity.messaging
{
    public class InvokeResult
    {
        public string developerMessage;
        public List<object> result = null;

        public InvokeResult()
        {
        }

        public override string ToString()
        {
            return string.Format("{0} [developerMessage={1}, result={2}]", GetType().Name, developerMessage, result.ToStringElement());
        }
    }
}
