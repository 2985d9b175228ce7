namespace Oblatix.ManicTime.Shared.Tags.Validation;

public interface IApprovedTagsContainerReader
{
    Task<ApprovedTagsContainer> GetAsync(int? userId, CancellationToken cancellationToken);
}
