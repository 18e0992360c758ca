/*
 * Checks that the event-raising list and stack report each change through their events, in call
 * order. The list must log inserts, moves and removes, with Clear bracketed by syncing markers.
 * The stack's Remove must report every item it pops on the way down to the one asked for.
 */
using System.Collections.Generic;
using Entities.Abstractions.Generics;
using Xunit;

namespace Studio.Tests.Parts
{
    public class EventCollectionTests
    {
        [Fact]
        public void A_list_raises_its_events_for_each_change()
        {
            var list = new EventList<string> { "a", "b" };
            var log = new List<string>();
            list.onObjectAddedAt += (_, e) => log.Add($"+{e.value}@{e.index}");
            list.onObjectRemovedAt += (_, e) => log.Add($"-{e.value}@{e.index}");
            list.onObjectMoved += (_, e) => log.Add($"{e.value}:{e.previousIndex}>{e.nextIndex}");
            list.onMultipleItemSyncing += (_, syncing) => log.Add(syncing ? "[" : "]");

            list.Insert(1, "c");
            list.MoveObject(0, 2);
            list.Remove("b");
            list.Remove("missing");
            list.Clear();

            // Trace from a,b: inserting c at 1 gives a,c,b; moving 0 to 2 gives c,b,a; removing b
            // hits index 1, leaving c,a; the missing item logs nothing; Clear then removes from
            // index 0 each time, so "-c@0" and "-a@0" sit between "[" and "]".
            Assert.Equal(new[] { "+c@1", "a:0>2", "-b@1", "[", "-c@0", "-a@0", "]" }, log);
            Assert.Empty(list);
        }

        [Fact]
        public void A_stack_pops_down_to_a_removed_item()
        {
            var stack = new EventStack<int>();
            var removed = new List<int>();
            stack.onItemRemoved += (_, item) => removed.Add(item);
            stack.AddRange(new[] { 1, 2, 3 });

            Assert.True(stack.Remove(2));
            Assert.False(stack.Remove(9));
            // The stack holds 1,2,3 with 3 on top, so removing 2 pops 3 and then 2. Removing 9
            // pops nothing, which leaves 1 for Pop.
            Assert.Equal(new[] { 3, 2 }, removed);
            Assert.Equal(1, stack.Pop());
        }
    }
}
