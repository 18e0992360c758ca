namespace EntitiesUserFunctions {
    /// <summary>A user's edit of the scene that can be done and undone.</summary>
    public interface ICommand {
        void Do();
        void Undo();
    }
}
