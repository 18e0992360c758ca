/*
 * Supplies JSONFrame with the actors, Newtons and characters to encode, and the frame rate it
 * records.
 */
using System.Collections.Generic;

namespace Jalvorix.LiveStreamService
{
    public interface IJSONLiveStreamOptions
    {
        IEnumerable<ActorOptions> GetActorsToStream();
        IEnumerable<NewtonOptions> GetNewtonsToStream();
        IEnumerable<CharacterOptions> GetCharactersToStream();
        float GetExpectedStreamFPS();
    }
}
