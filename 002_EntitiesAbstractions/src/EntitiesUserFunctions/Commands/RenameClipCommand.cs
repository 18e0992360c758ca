/*
 * Renames an animation clip. Do saves the current name before assigning the new one, so Undo
 * restores the name the clip had when the command last ran.
 */
using Entities.Animation;

namespace EntitiesUserFunctions.Commands {
    public class RenameClipCommand : ICommand {
        private readonly AnimationClip _clip;
        private readonly string _name;
        private string _previousName;

        public RenameClipCommand(AnimationClip clip, string name) {
            _clip = clip;
            _name = name;
        }

        public void Do() {
            _previousName = _clip.name;
            _clip.name = _name;
        }

        public void Undo() => _clip.name = _previousName;
    }
}
