namespace TELTATRA.PresentationCore.Controls.CollectionSelector
{
    /// <summary>
    /// How many items of a collection selector the user may select.
    /// </summary>
    public enum CollectionSelectorMode
    {
        Single,
        Multiple
    }
}
