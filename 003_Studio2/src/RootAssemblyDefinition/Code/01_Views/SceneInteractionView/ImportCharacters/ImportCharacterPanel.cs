namespace Assets.Studio2.Scripts.Views.SceneView.Import.ImportCharacter
{
    public enum ImportState
    {
        Default = 0,
        Importing = 1,
        Failed = 2,
    }
}
