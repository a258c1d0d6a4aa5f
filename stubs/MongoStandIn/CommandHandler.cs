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

        // The stage that CountDocuments sends after its $match.
        private static readonly BsonDocument CountStage = BsonDocument.Parse("{ $group: { _id: 1, n: { $sum: 1 } } }");

        private readonly object _lock = new object();
        private readonly Dictionary<string, List<BsonDocument>> _collections = new Dictionary<string, List<BsonDocument>>();

        public BsonDocument Execute(BsonDocument command)
        {
            string name = command.GetElement(0).Name;
            try
            {
                lock (_lock)
                {
                    switch (name)
                    {
                        case "isMaster": // the handshake, by OP_QUERY
                        case "hello":    // the heartbeat, every 10 s
                            return Hello();
                        case "find":
                            return Find(command);
                        case "aggregate":
                            return Aggregate(command);
                        case "insert":
                            return Insert(command);
                        case "update":
                            return Update(command);
                        default:
                            return Error(59, "no such command: '" + name + "'");
                    }
                }
            }
            catch (Exception ex)
            {
                return Error(2, ex.Message);
            }
        }

        // A standalone server. Without connectionId the driver also asks getLastError, and
        // shrugs off the error; without topologyVersion it polls; without
        // logicalSessionTimeoutMinutes it sends no sessions.
        private static BsonDocument Hello()
        {
            return new BsonDocument
            {
                { "helloOk", true },
                { "maxWireVersion", MaxWireVersion },
                { "ok", 1.0 }
            };
        }

        private BsonDocument Find(BsonDocument command)
        {
            RequireOnly(command, "find", "filter", "sort", "skip", "limit", "$db");
            BsonDocument filter = command["filter"].AsBsonDocument;
            IEnumerable<BsonDocument> documents = Collection(command).Where(d => DocumentFilter.Matches(d, filter));
            if (command.Contains("sort"))
            {
                documents = Sort(documents, command["sort"].AsBsonDocument);
            }
            if (command.Contains("skip"))
            {
                documents = documents.Skip(command["skip"].ToInt32());
            }
            if (command.Contains("limit"))
            {
                documents = documents.Take(command["limit"].ToInt32());
            }
            return Cursor(command, documents);
        }

        // The DAL sorts on one number field; BsonValue compares numbers by value.
        private static IEnumerable<BsonDocument> Sort(IEnumerable<BsonDocument> documents, BsonDocument sort)
        {
            if (sort.ElementCount != 1)
            {
                throw new NotSupportedException("only a sort on one field is supported");
            }
            BsonElement key = sort.GetElement(0);
            Func<BsonDocument, BsonValue> value = d => DocumentFilter.Resolve(d, key.Name);
            return key.Value.ToInt32() < 0 ? documents.OrderByDescending(value) : documents.OrderBy(value);
        }

        // Only what CountDocuments sends: a $match, then the counting stage, which gives no
        // document when nothing matched.
        private BsonDocument Aggregate(BsonDocument command)
        {
            BsonArray pipeline = command["pipeline"].AsBsonArray;
            if (pipeline.Count != 2 || pipeline[0].AsBsonDocument.GetElement(0).Name != "$match" || !pipeline[1].Equals(CountStage))
            {
                throw new NotSupportedException("unsupported pipeline " + pipeline);
            }
            BsonDocument filter = pipeline[0]["$match"].AsBsonDocument;
            int count = Collection(command).Count(d => DocumentFilter.Matches(d, filter));
            List<BsonDocument> counts = new List<BsonDocument>();
            if (count > 0)
            {
                counts.Add(new BsonDocument { { "_id", 1 }, { "n", count } });
            }
            return Cursor(command, counts);
        }

        // Each command is parsed from its own message, so its documents can be stored as they are.
        private BsonDocument Insert(BsonDocument command)
        {
            List<BsonDocument> collection = Collection(command);
            BsonArray documents = command["documents"].AsBsonArray;
            foreach (BsonValue document in documents)
            {
                collection.Add(DocumentUpdate.WithId(document.AsBsonDocument));
            }
            return new BsonDocument { { "n", documents.Count }, { "ok", 1.0 } };
        }

        // UpdateOne and ReplaceOne: each statement changes the first match or, with upsert,
        // inserts a new document.
        private BsonDocument Update(BsonDocument command)
        {
            List<BsonDocument> collection = Collection(command);
            BsonArray updates = command["updates"].AsBsonArray;
            BsonArray upserted = new BsonArray();
            int matched = 0;
            for (int index = 0; index < updates.Count; index++)
            {
                BsonDocument statement = updates[index].AsBsonDocument;
                RequireOnly(statement, "q", "u", "upsert");
                BsonDocument filter = statement["q"].AsBsonDocument;
                BsonDocument update = statement["u"].AsBsonDocument;
                BsonDocument target = collection.FirstOrDefault(d => DocumentFilter.Matches(d, filter));
                if (target != null)
                {
                    DocumentUpdate.Apply(target, update);
                    matched++;
                }
                else if (statement.GetValue("upsert", false).ToBoolean())
                {
                    BsonDocument document = DocumentUpdate.Upsert(filter, update);
                    collection.Add(document);
                    upserted.Add(new BsonDocument { { "index", index }, { "_id", document["_id"] } });
                }
            }
            // n counts the matched and the upserted documents; nModified is left out.
            BsonDocument reply = new BsonDocument("n", matched + upserted.Count);
            if (upserted.Count > 0)
            {
                reply.Add("upserted", upserted);
            }
            return reply.Add("ok", 1.0);
        }

        private List<BsonDocument> Collection(BsonDocument command)
        {
            string key = Namespace(command);
            if (!_collections.TryGetValue(key, out List<BsonDocument> collection))
            {
                collection = new List<BsonDocument>();
                _collections.Add(key, collection);
            }
            return collection;
        }

        // All results go in firstBatch with cursor id 0, so the driver never sends getMore.
        // They are copies: the reply is written out after the lock is released.
        private static BsonDocument Cursor(BsonDocument command, IEnumerable<BsonDocument> documents)
        {
            BsonDocument cursor = new BsonDocument
            {
                { "firstBatch", new BsonArray(documents.Select(d => d.DeepClone())) },
                { "id", 0L },
                { "ns", Namespace(command) }
            };
            return new BsonDocument { { "cursor", cursor }, { "ok", 1.0 } };
        }

        private static string Namespace(BsonDocument command)
        {
            return command["$db"].AsString + "." + command[0].AsString;
        }

        // Anything the DAL does not send fails loudly rather than being ignored.
        private static void RequireOnly(BsonDocument document, params string[] names)
        {
            foreach (string name in document.Names)
            {
                if (!names.Contains(name))
                {
                    throw new NotSupportedException("unsupported field '" + name + "'");
                }
            }
        }

        private static BsonDocument Error(int code, string message)
        {
            return new BsonDocument { { "ok", 0.0 }, { "errmsg", message }, { "code", code } };
        }
    }
}
