/*
 * Packs a four-part firmware version into one uint with the major number in the top byte, so
 * ordering, equality and hashing all work on that single number and a higher major always outranks
 * any minor, patch or build.
 */
using System;

namespace DeviceLibrary.Models
{
    /// <summary>A firmware version packed in one number, a byte each for major, minor, patch and build.</summary>
    [Serializable]
    public struct FirmwareVersion : IEquatable<FirmwareVersion>, IComparable<FirmwareVersion>
    {
        public uint Value { get; set; }

        public FirmwareVersion(uint value)
        {
            Value = value;
        }

        /// <summary>Reads "major.minor.patch[.build]".</summary>
        public static FirmwareVersion Parse(string version)
        {
            string[] parts = version.Trim().Split('.');
            uint value = 0;
            for (int i = 0; i < 4; i++)
                value = (value << 8) | (i < parts.Length ? byte.Parse(parts[i]) : 0u);
            return new FirmwareVersion(value);
        }

        /// <summary>Whether a version was read at all: 0.0.0.0 stands for a hub or sensor whose firmware is unknown.</summary>
        public bool IsValid() => Value != 0;

        public int CompareTo(FirmwareVersion other) => Value.CompareTo(other.Value);
        public bool Equals(FirmwareVersion other) => Value == other.Value;
        public override bool Equals(object obj) => obj is FirmwareVersion other && Equals(other);
        public override int GetHashCode() => (int)Value;

        public static bool operator <(FirmwareVersion a, FirmwareVersion b) => a.Value < b.Value;
        public static bool operator >(FirmwareVersion a, FirmwareVersion b) => a.Value > b.Value;
        public static bool operator <=(FirmwareVersion a, FirmwareVersion b) => a.Value <= b.Value;
        public static bool operator >=(FirmwareVersion a, FirmwareVersion b) => a.Value >= b.Value;
        public static bool operator ==(FirmwareVersion a, FirmwareVersion b) => a.Value == b.Value;
        public static bool operator !=(FirmwareVersion a, FirmwareVersion b) => a.Value != b.Value;

        /// <summary>
        /// Unpacks the bytes from the top down, so the text always has four parts even when fewer
        /// were parsed.
        /// </summary>
        public override string ToString() => $"{Value >> 24}.{(Value >> 16) & 0xFF}.{(Value >> 8) & 0xFF}.{Value & 0xFF}";
    }
}
