/*
 * Turns on Application Insights sampling for the default telemetry sink when the configured
 * percentage is between 0 and 100. An optional processor that marks some items to be kept is
 * placed ahead of the sampling step, and the chain is then built. The settings in use are logged
 * as JSON.
 */
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Oblatix.ManicTime.Shared;

namespace Oblatix.ManicTime.Server.AppInsights;

public static class AppInsightsConfigurationExtensions
{
    public static IApplicationBuilder ConfigureAppInsights(this IApplicationBuilder app)
    {
        var samplingSettings = app.ApplicationServices.GetService<IOptions<AppInsightsSamplingSettings>>()!.Value;
        // A null Percentage fails both comparisons, so sampling is skipped and the .Value read
        // below is reached only when a value is present.
        if (samplingSettings.Percentage >= 0.0 && samplingSettings.Percentage <= 100.0)
        {
            var builder = app.ApplicationServices.GetService<TelemetryConfiguration>()!.DefaultTelemetrySink
                .TelemetryProcessorChainBuilder;

            if (samplingSettings.ExcludedCategories != null || samplingSettings.ExcludedMinSeverityLevel.HasValue)
            {
                // This is added before UseSampling so that it runs first and can mark items before
                // the sampler sees them.
                builder.Use(telemetryProcessor => new ExtendedSamplingTelemetryProcessor(telemetryProcessor,
                    samplingSettings.ExcludedCategories, samplingSettings.ExcludedMinSeverityLevel));
            }

            // The type names are joined with commas, so ["Request","Dependency"] becomes
            // "Request,Dependency".
            var sampleExcludedTypes = samplingSettings.ExcludedTypes == null
                ? null
                : string.Join(",", samplingSettings.ExcludedTypes);

            // Build applies the chain; without it the added processors are not used.
            builder
                .UseSampling(samplingSettings.Percentage.Value, sampleExcludedTypes)
                .Build();

            var logger = app.ApplicationServices.GetService<ILoggerFactory>()!.CreateLogger(typeof(AppInsightsConfigurationExtensions).FullName);
            logger.LogInformation("Sampling enabled: " + samplingSettings.ToJson());
        }

        return app;
    }
}
