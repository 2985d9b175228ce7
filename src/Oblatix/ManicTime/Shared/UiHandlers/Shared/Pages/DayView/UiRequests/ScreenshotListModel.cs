using Oblatix.ManicTime.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.ManicTime.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

public record ScreenshotListModel(string EnvironmentId, TimelineScreenshotModel[]? Updates, string? UpdatedTimestamp);
