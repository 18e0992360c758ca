/*
 * Checks that the scene history filter keeps only runnable commands, ordered by time, and picks up
 * commands added later. A filtered list with no rule refuses a source.
 */
using System;
using System.Linq;
using Entities.Abstractions.Generics;
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.FilteredEventLists.Rules;
using StudioRuntimes;
using Xunit;

namespace Studio.Tests.Managers
{
    public class FilteredListTests
    {
        /// <summary>
        /// A null action makes the command not runnable, and the minute sets its time within the
        /// same hour.
        /// </summary>
        static StudioSceneCommand Command(string name, int minute, bool runnable = true)
            => new StudioSceneCommand(name, new DateTime(2026, 1, 1, 10, minute, 0), runnable ? () => { } : null);

        [Fact]
        public void SceneHistoryListsRunnableCommandsOldestFirstAndFollowsNewOnes()
        {
            var commands = new EventList<StudioSceneCommand> { Command("rename", 5), Command("broken", 1, false), Command("add", 2) };
            var history = new FilteredReadOnlyEventList(new SceneHistoryListRule(), commands);
            // broken is dropped, and add at 10:02 comes before rename at 10:05.
            Assert.Equal(new[] { "add", "rename" }, history.Cast<StudioSceneCommand>().Select(c => c.CommandName));

            commands.Add(Command("delete", 9));
            Assert.Equal("delete", ((StudioSceneCommand)history[2]).CommandName);
        }

        [Fact]
        public void FilteringWithoutARuleIsRefused()
        {
            var list = new FilteredReadOnlyEventList();
            Assert.Throws<Exception>(() => list.AssignEventList(new EventList<StudioSceneCommand>()));
        }
    }
}
