namespace Oblatix.ManicTime.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

public class DeleteThumbnailViewModel
{
    public string EnvironmentId { get; set; } = "";

    public string Image { get; set; } = "";
}
