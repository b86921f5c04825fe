// Stand-in for the org.bson.types library's ObjectId class; generation and formatting are handed
// on to the MongoDB.Bson package.
using System;

namespace org.bson.types
{
    [Serializable]
    public class ObjectId
    {
        public static readonly ObjectId EMPTY = new ObjectId(MongoDB.Bson.ObjectId.Empty);

        private readonly MongoDB.Bson.ObjectId value;

        private ObjectId(MongoDB.Bson.ObjectId value)
        {
            this.value = value;
        }

        public static ObjectId GenerateNewId()
        {
            return new ObjectId(MongoDB.Bson.ObjectId.GenerateNewId());
        }

        /// <summary>
        /// The id as 24 hexadecimal digits.
        /// </summary>
        public string ValueOf()
        {
            return value.ToString();
        }

        public override bool Equals(object obj)
        {
            var other = obj as ObjectId;
            return other != null && value == other.value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public static bool operator ==(ObjectId x, ObjectId y)
        {
            return Object.Equals(x, y);
        }

        public static bool operator !=(ObjectId x, ObjectId y)
        {
            return !Object.Equals(x, y);
        }

        public override string ToString()
        {
            return ValueOf();
        }
    }
}
