/*
 * Yields every FbxFileFormat value, sorted by underlying value as Enum.GetValues gives them,
 * rebuilt on each enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EntitiesExporters.FbxSdkWrapper;

namespace Entities.Exporters.FBX.Enumerables {
    public class FbxFormatEnumerable : IEnumerable<FbxFileFormat> {
        public IEnumerator<FbxFileFormat> GetEnumerator() => Enum.GetValues(typeof(FbxFileFormat)).Cast<FbxFileFormat>().GetEnumerator();

        /// <summary>
        /// Non-generic callers get the same sequence.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
