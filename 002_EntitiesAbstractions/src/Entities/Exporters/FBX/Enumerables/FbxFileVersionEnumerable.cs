/*
 * Yields every FbxFileVersion value, sorted by underlying value as Enum.GetValues gives them,
 * rebuilt on each enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EntitiesExporters.FbxSdkWrapper;

namespace Entities.Exporters.FBX.Enumerables {
    public class FbxFileVersionEnumerable : IEnumerable<FbxFileVersion> {
        public IEnumerator<FbxFileVersion> GetEnumerator() => Enum.GetValues(typeof(FbxFileVersion)).Cast<FbxFileVersion>().GetEnumerator();

        /// <summary>
        /// Non-generic callers get the same sequence.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
