/*
 * Lists each value of an enum type given at run time as its ExportOptionAttribute. A value without
 * one gets an attribute named after the member. The constructor rejects a type that is not an enum
 * with an ArgumentException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Entities.Exporters.FBX.Enumerables {
    /// <summary>The values of any export option enum, as they are shown.</summary>
    public class ExportOptionsEnumerable : IEnumerable<ExportOptionAttribute> {
        private readonly Type _enumType;

        public ExportOptionsEnumerable(Type enumType) =>
            _enumType = enumType.IsEnum ? enumType : throw new ArgumentException($"{enumType} is not an enum.", nameof(enumType));

        public IEnumerator<ExportOptionAttribute> GetEnumerator() =>
            Enum.GetValues(_enumType).Cast<Enum>().Select(v => v.GetExportOptionInfo() ?? new ExportOptionAttribute(v.ToString())).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
