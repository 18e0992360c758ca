/*
 * A covariant read-only list, so an IExposedList<Derived> can be used as an IExposedList<Base>.
 */
using System.Collections.Generic;

namespace Entities.ExposedDetails {
    public interface IExposedList<out T> : IReadOnlyList<T> {
    }
}
