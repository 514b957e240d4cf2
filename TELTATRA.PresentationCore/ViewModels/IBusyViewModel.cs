namespace TELTATRA.PresentationCore.ViewModels
{
    /// <summary>
    /// A view model that tells its workspace while it is busy, and with what.
    /// </summary>
    internal interface IBusyViewModel
    {
        bool IsBusy { get; }

        string UiBusyText { get; }
    }
}
