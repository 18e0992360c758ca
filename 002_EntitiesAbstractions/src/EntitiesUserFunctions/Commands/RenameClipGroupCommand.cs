/*
 * Renames a clip group. The previous name is captured in Do, not the constructor, so Undo restores
 * the name the group had right before the rename.
 */
using Entities.Animation.ClipPlayer;

namespace EntitiesUserFunctions.Commands {
    public class RenameClipGroupCommand : ICommand {
        private readonly ClipGroup _clip;
        private readonly string _name;
        private string _previousName;

        public RenameClipGroupCommand(ClipGroup clipGroup, string name) {
            _clip = clipGroup;
            _name = name;
        }

        public void Do() {
            _previousName = _clip.name;
            _clip.name = _name;
        }

        public void Undo() => _clip.name = _previousName;
    }
}
