// Stand-in for MongoDB: a small in-process server speaking the subset of the MongoDB wire
// protocol that the DAL sends. It is not MongoDB itself. This part applies updates
// (replacement documents and $set, $setOnInsert, $unset, $inc, $push) and builds upserted
// documents.

using System;
using System.Linq;
using MongoDB.Bson;

namespace MongoStandIn
{
    internal static class DocumentUpdate
    {
        // Updates the stored document in place; returns whether it changed.
        public static bool Apply(BsonDocument document, BsonDocument update)
        {
            BsonDocument before = document.DeepClone().AsBsonDocument;
            if (DocumentFilter.IsOperatorDocument(update))
            {
                ApplyOperators(document, update, false);
            }
            else
            {
                // a replacement keeps the old _id
                BsonValue id = document["_id"];
                document.Clear();
                document.Add("_id", id);
                foreach (BsonElement element in update.Where(e => e.Name != "_id"))
                {
                    document.Add(element.DeepClone());
                }
            }
            return !before.Equals(document);
        }

        // The document an upsert inserts when nothing matched the filter.
        public static BsonDocument Upsert(BsonDocument filter, BsonDocument update)
        {
            BsonDocument document = new BsonDocument();
            if (DocumentFilter.IsOperatorDocument(update))
            {
                CopyEqualities(filter, document);
                ApplyOperators(document, update, true);
            }
            else
            {
                document.AddRange(update.DeepClone().AsBsonDocument);
                if (!document.Contains("_id") && filter.TryGetValue("_id", out BsonValue id) && !DocumentFilter.IsOperatorDocument(id))
                {
                    document.Add("_id", id.DeepClone());
                }
            }
            EnsureIdFirst(document);
            return document;
        }

        // Adds an ObjectId _id when missing and puts _id first, as MongoDB stores it.
        public static void EnsureIdFirst(BsonDocument document)
        {
            BsonValue id = document.GetValue("_id", null) ?? ObjectId.GenerateNewId();
            document.Remove("_id");
            document.InsertAt(0, new BsonElement("_id", id));
        }

        private static void ApplyOperators(BsonDocument document, BsonDocument update, bool inserting)
        {
            foreach (BsonElement operation in update)
            {
                foreach (BsonElement field in operation.Value.AsBsonDocument)
                {
                    switch (operation.Name)
                    {
                        case "$set":
                            SetPath(document, field.Name, field.Value.DeepClone());
                            break;
                        case "$setOnInsert":
                            if (inserting)
                            {
                                SetPath(document, field.Name, field.Value.DeepClone());
                            }
                            break;
                        case "$unset":
                            RemovePath(document, field.Name);
                            break;
                        case "$inc":
                            Increment(document, field.Name, field.Value);
                            break;
                        case "$push":
                            Push(document, field.Name, field.Value);
                            break;
                        default:
                            throw new NotSupportedException("unknown update operator: " + operation.Name);
                    }
                }
            }
        }

        // The filter's equality fields (top level and inside $and) seed an upserted document.
        private static void CopyEqualities(BsonDocument filter, BsonDocument document)
        {
            foreach (BsonElement element in filter)
            {
                if (element.Name == "$and")
                {
                    foreach (BsonValue part in element.Value.AsBsonArray)
                    {
                        CopyEqualities(part.AsBsonDocument, document);
                    }
                    continue;
                }
                BsonValue value = element.Value;
                if (DocumentFilter.IsOperatorDocument(value))
                {
                    BsonDocument operators = value.AsBsonDocument;
                    if (operators.ElementCount != 1 || operators.GetElement(0).Name != "$eq")
                    {
                        continue;
                    }
                    value = operators[0];
                }
                if (!element.Name.StartsWith("$"))
                {
                    SetPath(document, element.Name, value.DeepClone());
                }
            }
        }

        private static void Increment(BsonDocument document, string path, BsonValue amount)
        {
            BsonValue container = Container(document, path, true, out string name);
            BsonValue current = Child(container, name);
            if (!amount.IsNumeric || (current != null && !current.IsNumeric))
            {
                throw new InvalidOperationException("Cannot apply $inc to a value of non-numeric type");
            }
            SetChild(container, name, current == null ? amount : Add(current, amount));
        }

        private static void Push(BsonDocument document, string path, BsonValue value)
        {
            BsonArray items = new BsonArray { value };
            if (value.IsBsonDocument && value.AsBsonDocument.Contains("$each"))
            {
                if (value.AsBsonDocument.ElementCount > 1)
                {
                    throw new NotSupportedException("only $each is supported with $push");
                }
                items = value["$each"].AsBsonArray;
            }
            BsonValue container = Container(document, path, true, out string name);
            BsonValue current = Child(container, name);
            if (current == null)
            {
                current = new BsonArray();
                SetChild(container, name, current);
            }
            if (!current.IsBsonArray)
            {
                throw new InvalidOperationException("The field '" + path + "' must be an array");
            }
            current.AsBsonArray.AddRange(items.Select(i => i.DeepClone()));
        }

        private static BsonValue Add(BsonValue left, BsonValue right)
        {
            if (left.IsDouble || right.IsDouble || left.IsDecimal128 || right.IsDecimal128)
            {
                return left.ToDouble() + right.ToDouble();
            }
            long sum = left.ToInt64() + right.ToInt64();
            bool fitsInt32 = sum >= int.MinValue && sum <= int.MaxValue;
            return left.IsInt32 && right.IsInt32 && fitsInt32 ? (BsonValue)(int)sum : sum;
        }

        private static void SetPath(BsonDocument document, string path, BsonValue value)
        {
            BsonValue container = Container(document, path, true, out string name);
            SetChild(container, name, value);
        }

        private static void RemovePath(BsonDocument document, string path)
        {
            BsonValue container = Container(document, path, false, out string name);
            if (container != null && container.IsBsonDocument)
            {
                container.AsBsonDocument.Remove(name);
            }
            else if (container != null && Child(container, name) != null)
            {
                SetChild(container, name, BsonNull.Value); // array elements are nulled, not removed
            }
        }

        // The document or array holding the last part of a dotted path; with create, missing
        // intermediate sub-documents are added.
        private static BsonValue Container(BsonDocument document, string path, bool create, out string name)
        {
            string[] parts = path.Split('.');
            BsonValue current = document;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                BsonValue next = Child(current, parts[i]);
                if (next == null || next.IsBsonNull)
                {
                    if (!create)
                    {
                        name = null;
                        return null;
                    }
                    next = new BsonDocument();
                    SetChild(current, parts[i], next);
                }
                current = next;
            }
            name = parts[parts.Length - 1];
            return current;
        }

        private static BsonValue Child(BsonValue container, string name)
        {
            if (container.IsBsonDocument)
            {
                return container.AsBsonDocument.GetValue(name, null);
            }
            if (container.IsBsonArray && int.TryParse(name, out int index) && index < container.AsBsonArray.Count)
            {
                return container.AsBsonArray[index];
            }
            return null;
        }

        private static void SetChild(BsonValue container, string name, BsonValue value)
        {
            if (container.IsBsonDocument)
            {
                container.AsBsonDocument[name] = value;
                return;
            }
            if (container.IsBsonArray && int.TryParse(name, out int index) && index >= 0)
            {
                BsonArray array = container.AsBsonArray;
                while (array.Count <= index)
                {
                    array.Add(BsonNull.Value);
                }
                array[index] = value;
                return;
            }
            throw new InvalidOperationException("Cannot create field '" + name + "' in element " + container);
        }
    }
}
