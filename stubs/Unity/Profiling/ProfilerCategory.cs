// Stands in for Unity.Profiling.ProfilerCategory: the category a profiler counter belongs to.
namespace Unity.Profiling
{
    public readonly struct ProfilerCategory
    {
        public ProfilerCategory(string name) { Name = name; }
        public string Name { get; }
        public static ProfilerCategory Render => new ProfilerCategory("Render");
        public static ProfilerCategory Memory => new ProfilerCategory("Memory");
        public static ProfilerCategory Internal => new ProfilerCategory("Internal");
        public override string ToString() => Name;
    }
}
