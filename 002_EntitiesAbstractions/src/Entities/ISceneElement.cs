using System;

namespace Entities {
    /// <summary>What the scene lists and names: entities, clips and clip players.</summary>
    public interface ISceneElement {
        Guid guid { get; }
        string name { get; }
    }
}
