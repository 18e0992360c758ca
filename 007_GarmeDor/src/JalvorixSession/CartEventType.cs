namespace JalvorixSession
{
    /// <summary>What changed in the cart; the other spellings the code uses are the same values.</summary>
    public enum CartEventType
    {
        ItemAdded,
        Add = ItemAdded,
        ItemRemoved,
        Remove = ItemRemoved,
        CartCleared,
    }
}
