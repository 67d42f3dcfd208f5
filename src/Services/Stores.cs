/*
 * Thin SQL helpers over the Db class for two generic side tables. ExtPropStore encodes a table and
 * its id column in one "Table:column" constant. Each method splits that constant to build the SQL
 * text and binds the id, key and value as parameters. Its Set and LngStore.Set are upserts, so
 * writing an existing key replaces the value instead of adding a second row.
 */
using System.Collections.Generic;
using System.Linq;

namespace Services
{
    /// <summary>
    /// Key/value extended properties kept in the tables OBJECTExtProp(id column, ep_key, ep_value).
    /// </summary>
    internal static class ExtPropStore
    {
        /// <summary>
        /// The part before ':' is the table and the part after it is the id column. For example,
        /// "IdeaExtProp:idea_id" gives table IdeaExtProp and column idea_id.
        /// </summary>
        internal const string Idea = "IdeaExtProp:idea_id";
        internal const string Organisation = "OrganisationExtProp:org_id";
        internal const string Message = "MessageExtProp:message_id";

        static string Table(string store) => store.Split(':')[0];

        /// <summary>
        /// Takes index 1 of the split, so a store string without ':' throws
        /// IndexOutOfRangeException here.
        /// </summary>
        static string Column(string store) => store.Split(':')[1];

        internal static string Get(string store, string key, int id) =>
            Db.First<string>($"select ep_value from {Table(store)} where {Column(store)} = @id and ep_key = @key", new { id, key });

        /// <summary>
        /// Rows come back ordered by ep_key and are copied from Pair into KeyValuePair instances.
        /// </summary>
        internal static List<KeyValuePair<string, string>> GetAll(string store, int id) =>
            Db.Query<Pair>($"select ep_key as key, ep_value as value from {Table(store)} where {Column(store)} = @id order by ep_key", new { id })
                .Select(x => new KeyValuePair<string, string>(x.Key, x.Value)).ToList();

        /// <summary>
        /// The on-conflict clause needs a unique constraint on (id column, ep_key). Calling Set
        /// twice with the same key leaves one row holding the last value.
        /// </summary>
        internal static int Set(string store, string key, string value, int id) =>
            Db.Execute($"insert into {Table(store)} ({Column(store)}, ep_key, ep_value) values (@id, @key, @value) " +
                       $"on conflict ({Column(store)}, ep_key) do update set ep_value = excluded.ep_value", new { id, key, value });

        internal static int Drop(string store, string key, int id) =>
            Db.Execute($"delete from {Table(store)} where {Column(store)} = @id and ep_key = @key", new { id, key });

        /// <summary>
        /// With useLike the value is wrapped for a substring match, so "abc" becomes "%abc%";
        /// otherwise the match is exact.
        /// </summary>
        internal static List<int> FindIds(string store, string key, string value, bool useLike = false) =>
            Db.Query<int>($"select {Column(store)} from {Table(store)} where ep_key = @key and ep_value {(useLike ? "like" : "=")} @value",
                new { key, value = useLike ? "%" + value + "%" : value });

        /// <summary>
        /// Receives the aliased key and value columns before GetAll converts them.
        /// </summary>
        class Pair
        {
            public string Key { get; set; }
            public string Value { get; set; }
        }
    }

    /// <summary>
    /// Translations of labels and descriptions, one row per object kind, object, field and language (table ObjectLng).
    /// </summary>
    internal static class LngStore
    {
        /// <summary>
        /// Upserts one translation keyed by (kind, object_id, field, lng), so a repeat Set
        /// overwrites the stored value.
        /// </summary>
        internal static int Set(string kind, string field, string lng, string value, int id) =>
            Db.Execute("insert into ObjectLng (kind, object_id, field, lng, value) values (@kind, @id, @field, @lng, @value) " +
                       "on conflict (kind, object_id, field, lng) do update set value = excluded.value", new { kind, id, field, lng, value });

        internal static string Get(string kind, string field, string lng, int id) =>
            Db.First<string>("select value from ObjectLng where kind = @kind and object_id = @id and field = @field and lng = @lng",
                new { kind, id, field, lng });
    }
}
