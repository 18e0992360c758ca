/*
 * A List<T> filled from items that can also be passed around as an IExposedList<T>.
 */
using System.Collections.Generic;

namespace Entities.ExposedDetails {
    public class ExposedList<T> : List<T>, IExposedList<T> {
        public ExposedList(IEnumerable<T> items) : base(items) { }
    }
}
