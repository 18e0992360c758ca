/*
 * Extension methods that order items so numbers inside names compare by value rather than digit by
 * digit. Every overload builds the same padded sort key from a name of its element type. The
 * Descending overloads order by that key smallest first. The Ascending overloads sort the same way
 * and then reverse the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities;
using Entities.Animation.ClipPlayer;
using JalvorixSession.models;
using GarmeDor.models;
using StudioRuntimes.FileAPI;
using StudioRuntimes.Presets;
using StudioRuntimes.Utilities;

namespace Studio2.Scripts.Helpers
{
    public static class FilterListHelper
    {

        /// <summary>
        /// Left-pads each run of digits with zeros to 50 characters, so string ordering matches
        /// numeric ordering: in "Take 2" the 2 becomes forty-nine zeros followed by 2, which sorts
        /// before the padded 10 of "Take 10". Digit runs already 50 or more long are unchanged. A
        /// null value makes Regex.Replace throw ArgumentNullException.
        /// </summary>
        private static string AlphanumericSortDescRegex(string value)
        {
            return Regex.Replace(value, @"\d+", m => m.Value.PadLeft(50, '0'));
        }
        public static IEnumerable<IClipPlayer> AlphanumericSortDescending(this IEnumerable<IClipPlayer> me)
        {
            // Smallest key first; for example, "Clip 2" comes before "Clip 10".
            return me.OrderBy(x => AlphanumericSortDescRegex(x.name));
        }
        
        public static IEnumerable<Entity> AlphanumericSortDescending(this IEnumerable<Entity> me)
        {
            return me.OrderBy(x => AlphanumericSortDescRegex(x.name));
        }
        
        public static IEnumerable<StudioFolder> AlphanumericSortDescending(this IEnumerable<StudioFolder> me)
        {
            return me.OrderBy(x => AlphanumericSortDescRegex(x.name));
        }
        
        
        public static IEnumerable<RmpAssetBase> AlphanumericSortAscending(this IEnumerable<RmpAssetBase> me)
        {
            // Reverse buffers the whole sorted sequence and yields the largest key first; for
            // example, "Asset 10" comes before "Asset 2".
            return me.OrderBy(x => AlphanumericSortDescRegex(x.name)).Reverse();
        }
        
        public static IEnumerable<RmpAssetBase> AlphanumericSortDescending(this IEnumerable<RmpAssetBase> me)
        {
            return me.OrderBy(x => AlphanumericSortDescRegex(x.name));
        }
        
        
        public static IEnumerable<IStudioPreset> AlphanumericSortDescending(this IEnumerable<IStudioPreset> me)
        {
            return me.OrderBy(x => AlphanumericSortDescRegex(x.PresetName));
        }
        
        public static IEnumerable<IMotionLibrarySearchParameter> AlphanumericSortDescending(this IEnumerable<IMotionLibrarySearchParameter> me)
        {
            // Keys on GetFilterParameterDisplayName(); OrderBy calls it once per element to build
            // the key.
            return me.OrderBy(x => AlphanumericSortDescRegex(x.GetFilterParameterDisplayName()));
        }
		
        public static IEnumerable<ISceneOutlinerItem> AlphanumericSortAscending(this IEnumerable<ISceneOutlinerItem> me)
        {
            // Same reversal as the asset overload: the largest key comes first.
            return me.OrderBy(x => AlphanumericSortDescRegex(x.Name)).Reverse();
        }
        
        public static IEnumerable<ISceneOutlinerItem> AlphanumericSortDescending(this IEnumerable<ISceneOutlinerItem> me)
        {
            return me.OrderBy(x => AlphanumericSortDescRegex(x.Name));
        }

    }
}
