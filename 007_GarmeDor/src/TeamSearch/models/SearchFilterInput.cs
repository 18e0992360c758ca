using System.Collections.Generic;

namespace TeamSearch.models
{
    /// <summary>What a library search asked for.</summary>
    public class SearchFilterInput
    {
        public string query { get; set; }
        public int page { get; set; }
        public Dictionary<string, List<string>> filters { get; set; }
    }
}
