// Stand-in for MongoDB: a small in-process server speaking the subset of the MongoDB wire
// protocol that the DAL sends. It is not MongoDB itself. This part runs the commands against
// documents kept in memory per database and collection, under one lock.

using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;

namespace MongoStandIn
{
    internal sealed class CommandHandler
    {
        private const int MaxWireVersion = 17;

        private readonly object _lock = new object();
        private readonly Dictionary<string, List<BsonDocument>> _collections = new Dictionary<string, List<BsonDocument>>();

        public BsonDocument Execute(BsonDocument command)
        {
            string name = command.GetElement(0).Name;
            string database = command.GetValue("$db", "admin").AsString;
            try
            {
                lock (_lock)
                {
                    switch (name)
                    {
                        case "hello":
                        case "isMaster":
                        case "ismaster":
                            return Hello();
                        case "ping":
                        case "endSessions":
                        case "killCursors":
                            return Ok();
                        case "buildInfo":
                        case "buildinfo":
                            return Ok().Add("version", "7.0.0").Add("versionArray", new BsonArray { 7, 0, 0, 0 });
                        case "find":
                            return Find(database, command);
                        case "aggregate":
                            return Aggregate(database, command);
                        case "count":
                            return Count(database, command);
                        case "insert":
                            return Insert(database, command);
                        case "update":
                            return Update(database, command);
                        case "delete":
                            return Delete(database, command);
                        default:
                            return Error(59, "CommandNotFound", "no such command: '" + name + "'");
                    }
                }
            }
            catch (Exception ex)
            {
                return Error(2, "BadValue", ex.Message);
            }
        }

        private static BsonDocument Hello()
        {
            return new BsonDocument
            {
                { "helloOk", true },
                { "isWritablePrimary", true },
                { "ismaster", true },
                { "maxBsonObjectSize", 16 * 1024 * 1024 },
                { "maxMessageSizeBytes", 48000000 },
                { "maxWriteBatchSize", 100000 },
                { "localTime", DateTime.UtcNow },
                { "minWireVersion", 0 },
                { "maxWireVersion", MaxWireVersion },
                { "readOnly", false },
                { "ok", 1.0 }
            };
        }

        private BsonDocument Find(string database, BsonDocument command)
        {
            IEnumerable<BsonDocument> documents = Matching(database, command, "filter");
            documents = DocumentFilter.Sort(documents, command.GetValue("sort", null) as BsonDocument);
            documents = SkipAndLimit(documents, command);
            if (command.Contains("projection"))
            {
                throw new NotSupportedException("projections are not supported");
            }
            return Cursor(database, command, documents.Select(d => d.DeepClone().AsBsonDocument));
        }

        // Only the stages CountDocuments sends: $match, $skip, $limit, $sort and a $group
        // on a constant _id that counts with {$sum: 1}.
        private BsonDocument Aggregate(string database, BsonDocument command)
        {
            IEnumerable<BsonDocument> documents = Collection(database, command[0].AsString);
            foreach (BsonValue stage in command["pipeline"].AsBsonArray)
            {
                BsonElement step = stage.AsBsonDocument.GetElement(0);
                switch (step.Name)
                {
                    case "$match":
                        documents = documents.Where(d => DocumentFilter.Matches(d, step.Value.AsBsonDocument));
                        break;
                    case "$sort":
                        documents = DocumentFilter.Sort(documents, step.Value.AsBsonDocument);
                        break;
                    case "$skip":
                        documents = documents.Skip(step.Value.ToInt32());
                        break;
                    case "$limit":
                        documents = documents.Take(step.Value.ToInt32());
                        break;
                    case "$group":
                        documents = CountGroup(documents.ToList(), step.Value.AsBsonDocument);
                        break;
                    default:
                        throw new NotSupportedException("unsupported pipeline stage " + step.Name);
                }
            }
            return Cursor(database, command, documents.Select(d => d.DeepClone().AsBsonDocument));
        }

        private static IEnumerable<BsonDocument> CountGroup(List<BsonDocument> documents, BsonDocument group)
        {
            BsonValue id = group["_id"];
            BsonElement[] counters = group.Where(e => e.Name != "_id").ToArray();
            if ((id.IsString && id.AsString.StartsWith("$")) || counters.Any(c => !IsCountOfOne(c.Value)))
            {
                throw new NotSupportedException("only a $group on a constant _id counting with {$sum: 1} is supported");
            }
            if (documents.Count == 0)
            {
                return documents;
            }
            BsonDocument result = new BsonDocument("_id", id);
            foreach (BsonElement counter in counters)
            {
                result.Add(counter.Name, documents.Count);
            }
            return new List<BsonDocument> { result };
        }

        private static bool IsCountOfOne(BsonValue accumulator)
        {
            BsonDocument sum = accumulator as BsonDocument;
            return sum != null && sum.ElementCount == 1 && sum.Contains("$sum") && sum["$sum"].IsNumeric && sum["$sum"].ToDouble() == 1;
        }

        private BsonDocument Count(string database, BsonDocument command)
        {
            IEnumerable<BsonDocument> documents = SkipAndLimit(Matching(database, command, "query"), command);
            return Ok().Add("n", documents.Count());
        }

        private BsonDocument Insert(string database, BsonDocument command)
        {
            List<BsonDocument> collection = Collection(database, command[0].AsString);
            BsonArray documents = command["documents"].AsBsonArray;
            BsonArray writeErrors = new BsonArray();
            int inserted = 0;
            for (int index = 0; index < documents.Count; index++)
            {
                BsonDocument document = documents[index].DeepClone().AsBsonDocument;
                DocumentUpdate.EnsureIdFirst(document);
                if (collection.Any(d => DocumentFilter.Compare(d["_id"], document["_id"]) == 0))
                {
                    writeErrors.Add(new BsonDocument
                    {
                        { "index", index },
                        { "code", 11000 },
                        { "errmsg", "E11000 duplicate key error collection: " + Namespace(database, command) + " index: _id_ dup key: { _id: " + document["_id"] + " }" }
                    });
                    if (command.GetValue("ordered", true).ToBoolean())
                    {
                        break;
                    }
                    continue;
                }
                collection.Add(document);
                inserted++;
            }
            BsonDocument reply = new BsonDocument("n", inserted);
            if (writeErrors.Count > 0)
            {
                reply.Add("writeErrors", writeErrors);
            }
            return reply.Add("ok", 1.0);
        }

        private BsonDocument Update(string database, BsonDocument command)
        {
            List<BsonDocument> collection = Collection(database, command[0].AsString);
            BsonArray updates = command["updates"].AsBsonArray;
            BsonArray upserted = new BsonArray();
            int matched = 0;
            int modified = 0;
            for (int index = 0; index < updates.Count; index++)
            {
                BsonDocument statement = updates[index].AsBsonDocument;
                BsonDocument filter = statement.GetValue("q", new BsonDocument()).AsBsonDocument;
                if (!statement["u"].IsBsonDocument)
                {
                    throw new NotSupportedException("pipeline updates are not supported");
                }
                BsonDocument update = statement["u"].AsBsonDocument;
                List<BsonDocument> targets = collection.Where(d => DocumentFilter.Matches(d, filter)).ToList();
                if (!statement.GetValue("multi", false).ToBoolean())
                {
                    targets = targets.Take(1).ToList();
                }
                if (targets.Count == 0 && statement.GetValue("upsert", false).ToBoolean())
                {
                    BsonDocument document = DocumentUpdate.Upsert(filter, update);
                    collection.Add(document);
                    upserted.Add(new BsonDocument { { "index", index }, { "_id", document["_id"] } });
                    matched++;
                }
                foreach (BsonDocument target in targets)
                {
                    matched++;
                    if (DocumentUpdate.Apply(target, update))
                    {
                        modified++;
                    }
                }
            }
            BsonDocument reply = new BsonDocument { { "n", matched }, { "nModified", modified } };
            if (upserted.Count > 0)
            {
                reply.Add("upserted", upserted);
            }
            return reply.Add("ok", 1.0);
        }

        private BsonDocument Delete(string database, BsonDocument command)
        {
            List<BsonDocument> collection = Collection(database, command[0].AsString);
            int deleted = 0;
            foreach (BsonValue item in command["deletes"].AsBsonArray)
            {
                BsonDocument statement = item.AsBsonDocument;
                BsonDocument filter = statement.GetValue("q", new BsonDocument()).AsBsonDocument;
                if (statement.GetValue("limit", 0).ToInt32() == 1)
                {
                    int position = collection.FindIndex(d => DocumentFilter.Matches(d, filter));
                    if (position >= 0)
                    {
                        collection.RemoveAt(position);
                        deleted++;
                    }
                }
                else
                {
                    deleted += collection.RemoveAll(d => DocumentFilter.Matches(d, filter));
                }
            }
            return new BsonDocument { { "n", deleted }, { "ok", 1.0 } };
        }

        private List<BsonDocument> Collection(string database, string name)
        {
            string key = database + "." + name;
            if (!_collections.TryGetValue(key, out List<BsonDocument> collection))
            {
                collection = new List<BsonDocument>();
                _collections.Add(key, collection);
            }
            return collection;
        }

        private IEnumerable<BsonDocument> Matching(string database, BsonDocument command, string filterField)
        {
            BsonDocument filter = command.GetValue(filterField, new BsonDocument()).AsBsonDocument;
            return Collection(database, command[0].AsString).Where(d => DocumentFilter.Matches(d, filter)).ToList();
        }

        // limit 0 means no limit; a negative limit counts as its absolute value.
        private static IEnumerable<BsonDocument> SkipAndLimit(IEnumerable<BsonDocument> documents, BsonDocument command)
        {
            documents = documents.Skip(command.GetValue("skip", 0).ToInt32());
            int limit = Math.Abs(command.GetValue("limit", 0).ToInt32());
            return limit == 0 ? documents : documents.Take(limit);
        }

        // All results go in firstBatch with cursor id 0, so the driver never sends getMore.
        private static BsonDocument Cursor(string database, BsonDocument command, IEnumerable<BsonDocument> documents)
        {
            BsonDocument cursor = new BsonDocument
            {
                { "firstBatch", new BsonArray(documents.ToList()) },
                { "id", 0L },
                { "ns", Namespace(database, command) }
            };
            return new BsonDocument { { "cursor", cursor }, { "ok", 1.0 } };
        }

        private static string Namespace(string database, BsonDocument command)
        {
            return database + "." + command[0].ToString();
        }

        private static BsonDocument Ok()
        {
            return new BsonDocument("ok", 1.0);
        }

        private static BsonDocument Error(int code, string codeName, string message)
        {
            return new BsonDocument { { "ok", 0.0 }, { "errmsg", message }, { "code", code }, { "codeName", codeName } };
        }
    }
}
