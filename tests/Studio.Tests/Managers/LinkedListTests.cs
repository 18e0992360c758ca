/*
 * Checks that a LinkedEventList mirrors the inserts and removals of the EventList it is linked to
 * and stops following it after UnLinkAndClear. It also checks that a MultipleLinkedEventList
 * concatenates its sources in link order, gains no duplicate items when one source is linked
 * twice, and drops a source's items once it is unlinked.
 */
using Entities.Abstractions.Generics;
using Studio2.Scripts.Models;
using Xunit;

namespace Studio.Tests.Managers
{
    public class LinkedListTests
    {
        [Fact]
        public void ALinkedListFollowsItsSourceUntilUnlinked()
        {
            var source = new EventList<string> { "a", "b" };
            var linked = new LinkedEventList<string>();
            linked.LinkTo(source);

            // Trace: {a, b} becomes {c, a, b} after the insert, and RemoveAt(2) drops b, leaving
            // {c, a}.
            source.Insert(0, "c");
            source.RemoveAt(2);
            Assert.Equal(new[] { "c", "a" }, linked);

            linked.UnLinkAndClear();
            source.Add("d");
            Assert.Empty(linked);
        }

        [Fact]
        public void AnAggregateDropsTheItemsOfARemovedList()
        {
            var teamA = new EventList<string> { "anna" };
            var teamB = new EventList<string> { "ben" };
            var all = new MultipleLinkedEventList<string>();
            all.AddLinkedList(teamA);
            all.AddLinkedList(teamB);
            // teamA is linked a second time, yet "anna" must appear only once in the assertion
            // below.
            all.AddLinkedList(teamA);

            teamB.Add("bea");
            Assert.Equal(new[] { "anna", "ben", "bea" }, all);

            all.RemoveLinkedList(teamB);
            teamB.Add("bob");
            Assert.Equal(new[] { "anna" }, all);
        }
    }
}
