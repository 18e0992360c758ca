/*
 * Holds the dashboard lists. Every scene sits both in the flat scenes list and in its project's
 * list in projectScenes, and AddScene and RemoveScene keep the two in step. Clear empties projects
 * and scenes but leaves sampleScenes.
 */
using System.Collections.Generic;
using Entities.Abstractions.Generics;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;

namespace StudioRuntimes.FileAPI.Dashboard
{
    /// <summary>The projects of the selected team with their scenes, and the sample scenes.</summary>
    public class DashboardData
    {
        public EventList<RmpProject> projects { get; } = new EventList<RmpProject>();
        public EventList<RmpScene> scenes { get; } = new EventList<RmpScene>();
        public Dictionary<ProjectId, EventList<RmpScene>> projectScenes { get; } = new Dictionary<ProjectId, EventList<RmpScene>>();
        public EventList<RmpScene> sampleScenes { get; } = new EventList<RmpScene>();

        public void AddScene(RmpScene scene)
        {
            scenes.Add(scene);
            // A scene whose project has no list yet gets a new one, so adding never fails on a
            // missing key.
            if (!projectScenes.TryGetValue(scene.project_id, out EventList<RmpScene> list))
                projectScenes[scene.project_id] = list = new EventList<RmpScene>();
            list.Add(scene);
        }

        public bool RemoveScene(RmpScene scene)
        {
            if (projectScenes.TryGetValue(scene.project_id, out EventList<RmpScene> list))
                list.Remove(scene);
            // The result reflects only the flat list, not the per-project list.
            return scenes.Remove(scene);
        }

        public void Clear()
        {
            projects.Clear();
            scenes.Clear();
            projectScenes.Clear();
        }
    }
}
