// Stand-in for MongoDB: a small in-process server speaking the subset of the MongoDB wire
// protocol that the DAL sends. It is not MongoDB itself. This part matches query filters,
// compares values and sorts.

using System;
using System.Collections.Generic;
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
                switch (element.Name)
                {
                    case "$and":
                        if (!element.Value.AsBsonArray.All(f => Matches(document, f.AsBsonDocument)))
                        {
                            return false;
                        }
                        break;
                    case "$or":
                        if (!element.Value.AsBsonArray.Any(f => Matches(document, f.AsBsonDocument)))
                        {
                            return false;
                        }
                        break;
                    case "$nor":
                        if (element.Value.AsBsonArray.Any(f => Matches(document, f.AsBsonDocument)))
                        {
                            return false;
                        }
                        break;
                    default:
                        if (element.Name.StartsWith("$"))
                        {
                            throw new NotSupportedException("unknown top level operator: " + element.Name);
                        }
                        if (!MatchesCondition(Resolve(document, element.Name), element.Value))
                        {
                            return false;
                        }
                        break;
                }
            }
            return true;
        }

        // The values found at a dotted path; a path through an array of sub-documents yields
        // the value from each element. Empty when the field is missing.
        public static List<BsonValue> Resolve(BsonDocument document, string path)
        {
            List<BsonValue> values = new List<BsonValue>();
            Collect(document, path.Split('.'), 0, values);
            return values;
        }

        public static bool IsOperatorDocument(BsonValue value)
        {
            if (!value.IsBsonDocument || value.AsBsonDocument.ElementCount == 0)
            {
                return false;
            }
            string name = value.AsBsonDocument.GetElement(0).Name;
            return name.StartsWith("$") && name != "$and" && name != "$or" && name != "$nor";
        }

        // Orders values the way MongoDB does: by type class first, numbers by value whatever
        // their BSON type, strings ordinally, dates by value.
        public static int Compare(BsonValue left, BsonValue right)
        {
            int byType = TypeOrder(left).CompareTo(TypeOrder(right));
            if (byType != 0)
            {
                return byType;
            }
            if (left.IsNumeric)
            {
                bool integers = (left.IsInt32 || left.IsInt64) && (right.IsInt32 || right.IsInt64);
                return integers ? left.ToInt64().CompareTo(right.ToInt64()) : left.ToDouble().CompareTo(right.ToDouble());
            }
            switch (left.BsonType)
            {
                case BsonType.String:
                    return string.CompareOrdinal(left.AsString, right.AsString);
                case BsonType.DateTime:
                    return left.AsBsonDateTime.MillisecondsSinceEpoch.CompareTo(right.AsBsonDateTime.MillisecondsSinceEpoch);
                case BsonType.Document:
                    return CompareSequences(left.AsBsonDocument.Elements.ToList(), right.AsBsonDocument.Elements.ToList(), CompareElement);
                case BsonType.Array:
                    return CompareSequences(left.AsBsonArray.ToList(), right.AsBsonArray.ToList(), Compare);
                default:
                    return left.Equals(right) ? 0 : left.CompareTo(right);
            }
        }

        public static IEnumerable<BsonDocument> Sort(IEnumerable<BsonDocument> documents, BsonDocument sort)
        {
            if (sort == null || sort.ElementCount == 0)
            {
                return documents;
            }
            IComparer<BsonValue> comparer = Comparer<BsonValue>.Create(Compare);
            IOrderedEnumerable<BsonDocument> ordered = null;
            foreach (BsonElement key in sort)
            {
                string path = key.Name;
                bool descending = key.Value.ToInt32() < 0;
                Func<BsonDocument, BsonValue> sortKey = d => Resolve(d, path).FirstOrDefault() ?? BsonNull.Value;
                if (ordered == null)
                {
                    ordered = descending ? documents.OrderByDescending(sortKey, comparer) : documents.OrderBy(sortKey, comparer);
                }
                else
                {
                    ordered = descending ? ordered.ThenByDescending(sortKey, comparer) : ordered.ThenBy(sortKey, comparer);
                }
            }
            return ordered;
        }

        private static void Collect(BsonValue current, string[] parts, int index, List<BsonValue> values)
        {
            if (index == parts.Length)
            {
                values.Add(current);
            }
            else if (current.IsBsonDocument)
            {
                if (current.AsBsonDocument.TryGetValue(parts[index], out BsonValue next))
                {
                    Collect(next, parts, index + 1, values);
                }
            }
            else if (current.IsBsonArray)
            {
                BsonArray array = current.AsBsonArray;
                if (int.TryParse(parts[index], out int position))
                {
                    if (position < array.Count)
                    {
                        Collect(array[position], parts, index + 1, values);
                    }
                }
                else
                {
                    foreach (BsonValue item in array.Where(i => i.IsBsonDocument))
                    {
                        Collect(item, parts, index, values);
                    }
                }
            }
        }

        private static bool MatchesCondition(List<BsonValue> values, BsonValue condition)
        {
            if (!IsOperatorDocument(condition))
            {
                return EqualsAny(values, condition);
            }
            foreach (BsonElement element in condition.AsBsonDocument)
            {
                if (!MatchesOperator(values, element.Name, element.Value))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool MatchesOperator(List<BsonValue> values, string name, BsonValue argument)
        {
            switch (name)
            {
                case "$eq":
                    return EqualsAny(values, argument);
                case "$ne":
                    return !EqualsAny(values, argument);
                case "$in":
                    return argument.AsBsonArray.Any(a => EqualsAny(values, a));
                case "$nin":
                    return !argument.AsBsonArray.Any(a => EqualsAny(values, a));
                case "$gt":
                    return CompareAny(values, argument, c => c > 0);
                case "$gte":
                    return CompareAny(values, argument, c => c >= 0);
                case "$lt":
                    return CompareAny(values, argument, c => c < 0);
                case "$lte":
                    return CompareAny(values, argument, c => c <= 0);
                case "$exists":
                    return (values.Count > 0) == argument.ToBoolean();
                case "$not":
                    return !MatchesCondition(values, argument);
                case "$elemMatch":
                    return values.Any(v => v.IsBsonArray && v.AsBsonArray.Any(e => ElementMatches(e, argument.AsBsonDocument)));
                default:
                    throw new NotSupportedException("unknown operator: " + name);
            }
        }

        // $elemMatch takes either operators applied to the element itself or a filter on
        // the fields of a sub-document element.
        private static bool ElementMatches(BsonValue element, BsonDocument condition)
        {
            if (IsOperatorDocument(condition))
            {
                return MatchesCondition(new List<BsonValue> { element }, condition);
            }
            return element.IsBsonDocument && Matches(element.AsBsonDocument, condition);
        }

        // Equality against an array matches the array itself or any of its elements;
        // null matches a missing field.
        private static bool EqualsAny(List<BsonValue> values, BsonValue target)
        {
            if (values.Count == 0)
            {
                return target.IsBsonNull;
            }
            return Candidates(values).Any(v => Compare(v, target) == 0);
        }

        // Range operators only compare values of the same type class (numbers with numbers...).
        private static bool CompareAny(List<BsonValue> values, BsonValue target, Func<int, bool> accept)
        {
            return Candidates(values).Any(v => TypeOrder(v) == TypeOrder(target) && accept(Compare(v, target)));
        }

        private static IEnumerable<BsonValue> Candidates(List<BsonValue> values)
        {
            foreach (BsonValue value in values)
            {
                yield return value;
                if (value.IsBsonArray)
                {
                    foreach (BsonValue item in value.AsBsonArray)
                    {
                        yield return item;
                    }
                }
            }
        }

        private static int CompareElement(BsonElement left, BsonElement right)
        {
            int byName = string.CompareOrdinal(left.Name, right.Name);
            return byName != 0 ? byName : Compare(left.Value, right.Value);
        }

        private static int CompareSequences<T>(List<T> left, List<T> right, Func<T, T, int> compare)
        {
            for (int i = 0; i < left.Count && i < right.Count; i++)
            {
                int result = compare(left[i], right[i]);
                if (result != 0)
                {
                    return result;
                }
            }
            return left.Count.CompareTo(right.Count);
        }

        private static int TypeOrder(BsonValue value)
        {
            switch (value.BsonType)
            {
                case BsonType.MinKey: return 0;
                case BsonType.Null: case BsonType.Undefined: return 1;
                case BsonType.Int32: case BsonType.Int64: case BsonType.Double: case BsonType.Decimal128: return 2;
                case BsonType.String: return 3;
                case BsonType.Document: return 4;
                case BsonType.Array: return 5;
                case BsonType.Binary: return 6;
                case BsonType.ObjectId: return 7;
                case BsonType.Boolean: return 8;
                case BsonType.DateTime: return 9;
                case BsonType.Timestamp: return 10;
                case BsonType.RegularExpression: return 11;
                default: return 12;
            }
        }
    }
}
