namespace KneeboardBuilder.Utilities
{
    /// <summary>
    /// Delegates shared by the view models' static events.
    /// </summary>
    public static class EventHandlers
    {
        public delegate void ProfileChangedHandler();
    }
}
