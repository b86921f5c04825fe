/*
 * Serializable key and value pair, the element type of TransportEntity.keyValueStore; the
 * parameterless constructor leaves both fields null.
 */
using System;

namespace com.garrarel.entitysystem.entity.messaging
{
    [Serializable]
    public class KeyValue
    {
        public string key;
        public object value;

        public KeyValue()
        {
        }

        public KeyValue(string key, object value)
        {
            this.key = key;
            this.value = value;
        }

        public override string ToString()
        {
            return "[KeyValue -> key: " + key + " , value: " + value + " ]";
        }
    }
}
