// Stand-in for MongoDB: a small in-process server speaking the subset of the MongoDB wire
// protocol that the DAL sends. It is not MongoDB itself. This part applies updates
// (replacement documents, $set, and $push with $each) and builds upserted documents.

using System;
using System.Linq;
using MongoDB.Bson;

namespace MongoStandIn
{
    internal static class DocumentUpdate
    {
        // Updates the stored document in place.
        public static void Apply(BsonDocument document, BsonDocument update)
        {
            if (DocumentFilter.IsOperatorDocument(update))
            {
                ApplyOperators(document, update);
                return;
            }
            // a replacement keeps the old _id
            BsonValue id = document["_id"];
            document.Clear();
            document.Add("_id", id);
            document.AddRange(update.Where(e => e.Name != "_id"));
        }

        // The document an upsert inserts when nothing matched the filter: a replacement as it
        // is, or the filter's equality fields with the update operators applied.
        public static BsonDocument Upsert(BsonDocument filter, BsonDocument update)
        {
            if (!DocumentFilter.IsOperatorDocument(update))
            {
                return WithId(update);
            }
            BsonDocument document = new BsonDocument();
            foreach (BsonElement element in filter)
            {
                if (element.Name.StartsWith("$") || element.Name.Contains('.') || DocumentFilter.IsOperatorDocument(element.Value))
                {
                    throw new NotSupportedException("an upsert by operators needs a filter of plain field equalities");
                }
                document.Add(element);
            }
            ApplyOperators(document, update);
            return WithId(document);
        }

        // Adds an ObjectId _id in first place when the document has none, as MongoDB does.
        public static BsonDocument WithId(BsonDocument document)
        {
            if (!document.Contains("_id"))
            {
                document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            }
            return document;
        }

        private static void ApplyOperators(BsonDocument document, BsonDocument update)
        {
            foreach (BsonElement operation in update)
            {
                foreach (BsonElement field in operation.Value.AsBsonDocument)
                {
                    BsonDocument parent = Parent(document, field.Name, out string name);
                    switch (operation.Name)
                    {
                        case "$set":
                            parent[name] = field.Value;
                            break;
                        case "$push":
                            Push(parent, name, field.Value);
                            break;
                        default:
                            throw new NotSupportedException("unsupported update operator " + operation.Name);
                    }
                }
            }
        }

        // PushEach sends {$push: {path: {$each: [...]}}}; a missing field becomes an array.
        private static void Push(BsonDocument parent, string name, BsonValue value)
        {
            BsonDocument push = value.AsBsonDocument;
            if (push.ElementCount != 1 || !push.Contains("$each"))
            {
                throw new NotSupportedException("only $push with $each is supported");
            }
            if (!parent.Contains(name))
            {
                parent.Add(name, new BsonArray());
            }
            parent[name].AsBsonArray.AddRange(push["$each"].AsBsonArray);
        }

        // The sub-document holding the last part of a dotted path; the ones on the way must exist.
        private static BsonDocument Parent(BsonDocument document, string path, out string name)
        {
            string[] parts = path.Split('.');
            BsonDocument parent = document;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                parent = parent[parts[i]].AsBsonDocument;
            }
            name = parts[parts.Length - 1];
            return parent;
        }
    }
}
