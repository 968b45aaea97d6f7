namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies
{
    /// <summary>
    /// Both calls are synchronous, so callers on the UI thread block until they return.
    /// </summary>
    public interface IBusyIndicatorService
    {
        /// <summary>
        /// Synchronous method to present the ActivityIndicator.
        /// </summary>
        /// <param name="message">Optional message to present while
        /// the app is busy.</param>
        void Show(string message = null);

        /// <summary>
        /// Synchronous method to hide the ActivityIndicator.
        /// </summary>
        void Hide();
    }
}
