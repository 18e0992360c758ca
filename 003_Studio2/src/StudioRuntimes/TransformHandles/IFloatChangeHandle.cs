namespace StudioRuntimes.TransformHandles
{
    /// <summary>A value edited live (a slider drag) and then committed as one undoable change.</summary>
    public interface IFloatChangeHandle
    {
        float GetCurrentValue();
        void UpdateContinuous(float value);
        void Commit();
    }
}
