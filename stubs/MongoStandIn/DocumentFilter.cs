// Stand-in for MongoDB: a small in-process server speaking the subset of the MongoDB wire
// protocol that the DAL sends. It is not MongoDB itself. This part matches query filters:
// equality on a field or a dotted path into sub-documents, $in, $gt and $elemMatch.

using System;
using System.Linq;
using MongoDB.Bson;

namespace MongoStandIn
{
    internal static class DocumentFilter
    {
        public static bool Matches(BsonDocument document, BsonDocument filter)
        {
            foreach (BsonElement element in filter)
            {
                if (element.Name.StartsWith("$"))
                {
                    throw new NotSupportedException("unsupported operator " + element.Name);
                }
                if (!MatchesCondition(Resolve(document, element.Name), element.Value))
                {
                    return false;
                }
            }
            return true;
        }

        // The value at a dotted path through sub-documents; null when it is missing.
        public static BsonValue Resolve(BsonDocument document, string path)
        {
            BsonValue current = document;
            foreach (string part in path.Split('.'))
            {
                if (!current.IsBsonDocument || !current.AsBsonDocument.Contains(part))
                {
                    return null;
                }
                current = current[part];
            }
            return current;
        }

        public static bool IsOperatorDocument(BsonValue value)
        {
            return value.IsBsonDocument && value.AsBsonDocument.ElementCount > 0 && value.AsBsonDocument.GetElement(0).Name.StartsWith("$");
        }

        private static bool MatchesCondition(BsonValue value, BsonValue condition)
        {
            if (!IsOperatorDocument(condition))
            {
                return AreEqual(value, condition);
            }
            foreach (BsonElement element in condition.AsBsonDocument)
            {
                if (!MatchesOperator(value, element.Name, element.Value))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool MatchesOperator(BsonValue value, string name, BsonValue argument)
        {
            switch (name)
            {
                case "$in":
                    return argument.AsBsonArray.Any(a => AreEqual(value, a));
                case "$gt":
                    return value != null && value.CompareTo(argument) > 0;
                case "$elemMatch":
                    // from .Any(...): a filter on the fields of the array's sub-documents
                    return value != null && value.IsBsonArray
                        && value.AsBsonArray.Any(e => e.IsBsonDocument && Matches(e.AsBsonDocument, argument.AsBsonDocument));
                default:
                    throw new NotSupportedException("unsupported operator " + name);
            }
        }

        // BsonValue's == compares numbers by value (Int32 5 == Int64 5), strings ordinally.
        private static bool AreEqual(BsonValue value, BsonValue target)
        {
            return value != null && value == target;
        }
    }
}
