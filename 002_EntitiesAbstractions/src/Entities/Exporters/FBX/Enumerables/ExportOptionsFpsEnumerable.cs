/*
 * Offers a fixed set of frame rates, each named with invariant-culture formatting so that 24 reads
 * "24" on any locale. New attributes are built on every enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Entities.Exporters.FBX.Enumerables {
    /// <summary>The frame rates offered for export.</summary>
    public class ExportOptionsFpsEnumerable : IEnumerable<ExportOptionAttribute> {
        private static readonly double[] FRAME_RATES = { 24, 25, 30, 48, 50, 60, 90, 100, 120 };

        public IEnumerator<ExportOptionAttribute> GetEnumerator() =>
            FRAME_RATES.Select(f => new ExportOptionAttribute(f.ToString(CultureInfo.InvariantCulture))).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
