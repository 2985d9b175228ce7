using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Tags.Validation;

/// <summary>
/// The approved tags of the settings ("approvedTags"), the same for every user.
/// </summary>
public class SettingsApprovedTagsContainerReader : IApprovedTagsContainerReader
{
    private readonly GlobalAppSettings _appSettings;

    public SettingsApprovedTagsContainerReader(GlobalAppSettings appSettings)
    {
        _appSettings = appSettings;
    }

    public Task<ApprovedTagsContainer> GetAsync(int? userId, CancellationToken cancellationToken)
    {
        return Task.FromResult(new ApprovedTagsContainer(_appSettings.GetSnapshot().Get<string[]?>("approvedTags") ?? []));
    }
}
