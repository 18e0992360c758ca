/*
 * A read-only event list that can link to another list, or unlink and clear itself.
 */
using Entities.Abstractions.Generics;

namespace Studio2.Scripts.Models {
    public interface ILinkedEventList : IReadOnlyEventList {
        void LinkTo(IReadOnlyEventList ListToLink);
        void UnLinkAndClear();
    }
}
