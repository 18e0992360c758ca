namespace EntityTypes.MotionLibrary {
    /// <summary>Where a motion of the library stands for the team; the other spellings the code uses are the same values.</summary>
    public enum AssetState {
        USER_DOES_NOT_OWN,
        USER_IN_CART,
        Cart = USER_IN_CART,
        AddedToCart = USER_IN_CART,
        Purchased,
        Downloaded,
    }
}
