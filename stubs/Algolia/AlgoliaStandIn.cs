// Stand-in for the Algolia.Search client (the package is not served) and the motion library's search indices behind
// it. Indices live in this process and are filled by whoever runs it (AlgoliaIndices.Save). A search matches every
// word of the query in a record's text fields, applies facet filters (AND between groups, OR inside one), counts
// the facets of the matches, sorts by the index's ranking attribute and pages the hits.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Algolia.Search.Models.Search;
using Newtonsoft.Json.Linq;

namespace Algolia.Search.Models.Search
{
    public class Query
    {
        public Query(string searchQuery = null) => SearchQuery = searchQuery;

        public string SearchQuery { get; set; }
        public int? Page { get; set; }
        public int? HitsPerPage { get; set; }
        public List<List<string>> FacetFilters { get; set; }
        public List<string> Facets { get; set; }
    }

    public class SearchResponse<T>
    {
        public List<T> Hits { get; set; } = new List<T>();
        public int NbHits { get; set; }
        public int Page { get; set; }
        public int HitsPerPage { get; set; }
        public int NbPages { get; set; }
        public Dictionary<string, Dictionary<string, long>> Facets { get; set; } = new Dictionary<string, Dictionary<string, long>>();
    }
}

namespace Algolia.Search.Clients
{
    /// <summary>The indices of this process: records by index name, each index with its ranking (attribute, descending).</summary>
    public static class AlgoliaIndices
    {
        internal static readonly ConcurrentDictionary<string, (List<JObject> records, string rankBy, bool descending)> Indices =
            new ConcurrentDictionary<string, (List<JObject>, string, bool)>();

        public static void Save(string indexName, IEnumerable<JObject> records, string rankBy, bool descending) =>
            Indices[indexName] = (records.ToList(), rankBy, descending);
    }

    public class SearchClient
    {
        public SearchClient(string applicationId, string apiKey)
        {
        }

        public SearchIndex InitIndex(string indexName) => new SearchIndex(indexName);
    }

    public class SearchIndex
    {
        private static readonly string[] s_textFields = { "title", "description", "categories", "sub_categories", "basic_motions", "publisher" };
        private readonly string _name;

        public SearchIndex(string name) => _name = name;

        public Task<SearchResponse<T>> SearchAsync<T>(Query query)
        {
            if (!AlgoliaIndices.Indices.TryGetValue(_name, out var index))
                throw new InvalidOperationException($"Index {_name} does not exist");

            string[] words = (query.SearchQuery ?? "").ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            List<JObject> matches = index.records
                .Where(r => words.All(w => s_textFields.Any(f => Text(r[f]).Contains(w))))
                .Where(r => (query.FacetFilters ?? new List<List<string>>()).All(group => group.Any(filter => HasFacet(r, filter))))
                .ToList();
            if (index.rankBy != null)
                matches = (index.descending ? matches.OrderByDescending(r => r[index.rankBy]) : matches.OrderBy(r => r[index.rankBy]))
                    .ToList();

            int perPage = query.HitsPerPage ?? 20;
            int page = query.Page ?? 0;
            var response = new SearchResponse<T>
            {
                Hits = matches.Skip(page * perPage).Take(perPage).Select(r => r.ToObject<T>()).ToList(),
                NbHits = matches.Count, Page = page, HitsPerPage = perPage, NbPages = (matches.Count + perPage - 1) / perPage,
            };
            foreach (string facet in query.Facets ?? new List<string>())
                response.Facets[facet] = matches.SelectMany(r => Values(r[facet])).GroupBy(v => v).ToDictionary(g => g.Key, g => (long)g.Count());
            return Task.FromResult(response);
        }

        private static string Text(JToken token) => string.Join(" ", Values(token)).ToLowerInvariant();

        private static IEnumerable<string> Values(JToken token) =>
            token == null || token.Type == JTokenType.Null ? Enumerable.Empty<string>()
            : token is JArray array ? array.Select(v => (string)v) : new[] { token.ToString() };

        /// <summary>A filter is "attribute:value".</summary>
        private static bool HasFacet(JObject record, string filter)
        {
            int separator = filter.IndexOf(':');
            return separator > 0 && Values(record[filter.Substring(0, separator)]).Contains(filter.Substring(separator + 1));
        }
    }
}
