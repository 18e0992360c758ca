using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;
using EntitiesExporters.Export;

namespace StudioRuntimes.Utilities
{
    /// <summary>What of a take can be exported.</summary>
    public static class StudioClipHelper
    {
        /// <summary>Why the take cannot be exported with these options, or null when it can.</summary>
        public static string GetExportWarnings(this IClipPlayer clipPlayer, ExportOptions options)
        {
            var clips = clipPlayer.GetClips();
            if (clips.Count == 0 || clips.All(c => c.GetLayers().Count == 0)) return "The clip has no motion to export.";
            if (clips.Any(c => c.GetLayers().Any(l => l.action is BaseLiveAction))) return "Live clips cannot be exported; record them first.";
            if (GetClipExportedEntities(clipPlayer, options).Count == 0) return "The clip's actors and characters are no longer in the scene.";
            if (!options.ExportBodySkeleton && options.Format != ExportFormats.CSV) return "Choose the body skeleton to export.";
            return null;
        }

        /// <summary>The actors and characters of the scene that the take's clips animate (all are exported, whatever the options).</summary>
        public static List<Entity> GetClipExportedEntities(this IClipPlayer clipPlayer, ExportOptions options) =>
            clipPlayer.GetClips().Select(c => c.TryGetMainTargetEntity(out var entity) ? entity : null).Where(e => e != null).Distinct().ToList();
    }
}
