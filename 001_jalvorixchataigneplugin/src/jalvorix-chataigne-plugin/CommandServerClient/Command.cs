/*
 * Describes one command as a tracking id, a name, a version and named arguments, written to JSON
 * under the keys TrackId, Command and Arguments. The name-based constructor makes a fresh id and
 * turns an argument list into a dictionary before it hands off to the JSON constructor. Because
 * the JSON constructor takes the id as given, a read-back command keeps the id it was sent with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Jalvorix.CommandServerClient {
    public class Command {
        public class CommandArgument {
            public string Name { get; }
            public object Value { get; }

            public CommandArgument(string name, object value) {
                this.Name = name;
                this.Value = value;
            }
        }

        public const String TRACK_ID_PROPERTY_NAME = "TrackId";
        [JsonProperty(TRACK_ID_PROPERTY_NAME)] public string TrackId { get; }
        [JsonProperty("Command")] public string Name { get; }

        public int Version { get; }
        [JsonProperty("Arguments")] public IReadOnlyDictionary<string, object> Arguments { get; }

        /// <summary>
        /// Each call gets a new 36-character hyphenated GUID as its id. A repeated argument name
        /// makes ToDictionary throw, and a null list leaves Arguments null.
        /// </summary>
        public Command(string name,
            IEnumerable<CommandArgument>? arguments = null,
            int version = 1
        ) : this(
            Guid.NewGuid().ToString("D"),
            name,
            arguments?.ToDictionary(x => x.Name, x => x.Value),
            version) { }

        [JsonConstructor]
        public Command(string trackId,
            string name,
            IReadOnlyDictionary<string, object>? arguments = null,
            int version = 1
        ) {
            TrackId = trackId;
            Name = name;
            Version = version;
            // A new dictionary is built here, so later changes to the caller's dictionary do not
            // reach this command, and a null input stays null.
            Arguments = arguments?.ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
