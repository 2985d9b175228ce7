/*
 * Builds the set of tags a user can choose from when tagging. It resolves the user, finds their
 * server tag timeline, waits briefly for the Activity report to catch up with the timeline's last
 * change, and reads the approved tags. It can also read tag combinations from external sources
 * inside a user context scope for that user, because those sources depend on the current user
 * context. AvailableTagsBuilder then combines all of this into the result.
 */
using Oblatix.ManicTime.Server.Plugins.TagSources;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Reporting;
using Oblatix.ManicTime.Shared.ServerTagging;
using Oblatix.ManicTime.Shared.ServerTagging.DayView;
using Oblatix.ManicTime.Shared.Tagging.AvailableTagsReading;
using Oblatix.ManicTime.Shared.Tags.Validation;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.ServerTagging.AvailableTagsReading;

public class ServerAvailableTagsReader : IAvailableTagsReader
{
    private readonly ReportService _reportService;
    private readonly ServerTagTimelineService _serverTagTimelineService;
    private readonly IApprovedTagsContainerReader _approvedTagsContainerReader;
    private readonly TagEditingUserHelper _tagEditingUserHelper;
    private readonly TagSourceService _tagSourceService;
    private readonly AvailableTagsBuilder _availableTagsBuilder;
    private readonly IUserContextScopeFactory _userContextScopeFactory;
    private readonly UserContextFactory _userContextFactory;

    public ServerAvailableTagsReader(
        ReportService reportService,
        ServerTagTimelineService serverTagTimelineService,
        IApprovedTagsContainerReader approvedTagsContainerReader,
        TagEditingUserHelper tagEditingUserHelper,
        TagSourceService tagSourceService,
        AvailableTagsBuilder availableTagsBuilder,
        IUserContextScopeFactory userContextScopeFactory,
        UserContextFactory userContextFactory)
    {
        _reportService = reportService;
        _serverTagTimelineService = serverTagTimelineService;
        _approvedTagsContainerReader = approvedTagsContainerReader;
        _tagEditingUserHelper = tagEditingUserHelper;
        _tagSourceService = tagSourceService;
        _availableTagsBuilder = availableTagsBuilder;
        _userContextScopeFactory = userContextScopeFactory;
        _userContextFactory = userContextFactory;
    }

    public async Task<AvailableTags> GetAsync(int? userId, bool includeExternalSources, CancellationToken cancellationToken)
    {
        // The timeline is looked up with the resolved user's id, while the approved tags below are
        // read with the original userId argument, which may be null.
        var user = await _tagEditingUserHelper.GetUserForTagEditingAsync(userId, cancellationToken).ConfigureAwait(false);
        var tagTimeline = await _serverTagTimelineService.GetServerTagTimelineAsync(user.UserId, cancellationToken).ConfigureAwait(false);
        if (tagTimeline == null)
        {
            // Without a tag timeline there is nothing to build from, so the report wait and all
            // other reads are skipped.
            return AvailableTags.Empty;
        }

        // Waiting lets the builder see report data that includes the timeline's latest change, for
        // up to five seconds.
        await WaitForReportAsync(cancellationToken, tagTimeline).ConfigureAwait(false);
        var approvedTagsContainer = await _approvedTagsContainerReader.GetAsync(userId, cancellationToken).ConfigureAwait(false);
        // Stays empty when external sources are excluded, so the builder always receives an array.
        var externalSourceTags = Array.Empty<RecentTag>();
        if (includeExternalSources)
        {
            // creates user context scope to get tag sources data for the user (providers functionality uses user context)
            var userContext = await _userContextFactory.CreateAsync(user, cancellationToken).ConfigureAwait(false);
            // Disposing the scope right after the read keeps the user context from outliving this
            // call.
            using (_userContextScopeFactory.Create(userContext))
            {
                externalSourceTags = await GetExternalSourceTagsAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        return await _availableTagsBuilder.GetAsync(tagTimeline.PublishKey, approvedTagsContainer, externalSourceTags, cancellationToken).ConfigureAwait(false);
    }

    private async Task WaitForReportAsync(CancellationToken cancellationToken, Timeline tagTimeline)
    {
        // A timeline with no recorded change yields a null sequence, and then there is nothing to
        // wait for.
        var lastSequence = tagTimeline.GetLastChangeId()?.Sequence;
        if (lastSequence != null)
        {
            await _reportService.WaitForReportAsync("Activity", tagTimeline.PublishKey, lastSequence, TimeSpan.FromSeconds(5), cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task<RecentTag[]> GetExternalSourceTagsAsync(CancellationToken cancellationToken)
    {
        // The whole asynchronous stream is collected before mapping, so every source is read
        // before the builder runs.
        var tags = await _tagSourceService.GetTagCombinationsAsync(cancellationToken).ToArrayAsync(cancellationToken).ConfigureAwait(false);
        // Each combination becomes one RecentTag that carries its tags and notes.
        return tags.Select(a => RecentTag.Create(a.Tags.ToArray(), a.Notes)).ToArray();
    }
}
