namespace Oblatix.ManicTime.Shared.Timelines;

/// <summary>
/// An environment (a computer) that timelines come from, and its owner.
/// </summary>
public record TimelineEnvironment(int? OwnerId, TimelineEnvironmentInfo Environment);

public record TimelineEnvironmentInfo(string EnvironmentId);
