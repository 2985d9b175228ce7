using System.Reactive.Subjects;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Server.ActiveDirectory;
using Oblatix.ManicTime.Server.Authentication.ManicTime;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.Plugins.TagSources;
using Oblatix.ManicTime.Server.PrimaryTeams;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.PersonalReports;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Server.ServerTagging.AvailableTagsReading;
using Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Server.Web;
using Oblatix.ManicTime.Server.Workplaces.Rules.Users;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Runtime;
using Oblatix.ManicTime.Shared.Reporting;
using Oblatix.ManicTime.Shared.Screenshots.Storage;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Files;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Helpers;
using Oblatix.ManicTime.Shared.ServerTagging;
using Oblatix.ManicTime.Shared.ServerTagging.DayView;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Tagging;
using Oblatix.ManicTime.Shared.Tagging.AvailableTagsReading;
using Oblatix.ManicTime.Shared.Tags.Validation;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.Locking;
using Oblatix.ManicTime.Shared.TranslationServices;
using Oblatix.ManicTime.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server;

/// <summary>
/// Builds the root Autofac container of the server.
/// </summary>
public class AutofacConfigurator
{
    private readonly GlobalAppSettings _appSettings;
    private readonly ServerStartupArguments _startupArguments;
    private readonly ServerRuntimeContext _runtimeContext;

    public AutofacConfigurator(GlobalAppSettings appSettings, ServerStartupArguments startupArguments, ServerRuntimeContext runtimeContext)
    {
        _appSettings = appSettings;
        _startupArguments = startupArguments;
        _runtimeContext = runtimeContext;
    }

    public IServiceProvider Configure()
    {
        var builder = new ContainerBuilder();
        builder.RegisterInstance(_appSettings);
        builder.RegisterInstance(_startupArguments);
        builder.RegisterInstance(_runtimeContext);
        builder.RegisterInstance(TimeProvider.System).As<TimeProvider>();
        builder.Register(c => c.Resolve<GlobalAppSettings>().GetSnapshot()).As<IGlobalAppSettingsSnapshot>();

        var services = new ServiceCollection();
        services.AddLogging(a => a.AddProvider(new ApplicationLogLoggerProvider()));
        builder.Populate(services);

        builder.RegisterType<DocumentDatabase>().SingleInstance();
        builder.RegisterType<UserDatabase>().As<IUserDatabase>().SingleInstance();
        builder.RegisterType<ServerRoleDatabase>().SingleInstance();
        builder.RegisterInstance(new Subject<TeamSaved>()).As<ISubject<TeamSaved>, IObservable<TeamSaved>>();
        builder.RegisterType<TeamDatabase>().SingleInstance();
        builder.RegisterType<TimelineService>().As<ITimelineService>().SingleInstance();
        builder.RegisterType<ServerTagTimelineService>().SingleInstance();
        builder.RegisterType<TagImportService>().SingleInstance();
        builder.RegisterType<TimelineLockService>().SingleInstance();
        builder.RegisterType<ReportService>().SingleInstance();
        builder.RegisterType<TagEditingUserHelper>().SingleInstance();
        builder.RegisterType<SettingsApprovedTagsContainerReader>().As<IApprovedTagsContainerReader>().SingleInstance();
        builder.RegisterType<TagSourceService>().SingleInstance();
        builder.RegisterType<AvailableTagsBuilder>().SingleInstance();
        builder.RegisterType<ServerAvailableTagsReader>().As<IAvailableTagsReader>().SingleInstance();
        builder.RegisterType<DayWorkSummaryReader>().SingleInstance();
        builder.RegisterType<PersonalReportSettingsReader>().SingleInstance();
        builder.RegisterType<TranslationCache>().SingleInstance();
        builder.RegisterType<PersonalDayWorkSummaryReportReader>().SingleInstance();
        builder.RegisterType<TimelineEnvironmentDatabase>().SingleInstance();
        builder.RegisterType<ScreenshotsDatabase>().SingleInstance();
        builder.RegisterType<ScreenshotStorageService>().SingleInstance();
        builder.RegisterType<ScreenshotCaptureFileService>().SingleInstance();
        builder.RegisterType<TimelineHandlerHelper>().InstancePerLifetimeScope();
        builder.RegisterType<ScreenshotHelper>().InstancePerLifetimeScope();
        builder.RegisterType<ScreenshotsService>().InstancePerLifetimeScope();
        builder.RegisterType<DocumentVersionTokenProvider>().SingleInstance();
        builder.RegisterType<CloudWebCatApiKeyProvider>().SingleInstance();
        builder.RegisterType<WebCatApiKeyHashProvider>().SingleInstance();
        builder.Register<IWebCatApiKeyProvider>(c => string.IsNullOrEmpty(c.Resolve<GlobalAppSettings>().GetSnapshot().Get<string?>("automaticCategoryAssignment.apiKey"))
            ? c.Resolve<WebCatApiKeyHashProvider>()
            : c.Resolve<CloudWebCatApiKeyProvider>()).SingleInstance();

        builder.RegisterType<TagCombinationListDatabase>().SingleInstance();
        builder.RegisterType<WindowsUserFinder>().As<IWindowsUserFinder>().SingleInstance();
        builder.RegisterType<LeaveService>().SingleInstance();
        builder.RegisterType<LeaveTypeDatabase>().SingleInstance();
        builder.RegisterType<AnnualLeaveDatabase>().SingleInstance();
        builder.RegisterType<NotificationService>().SingleInstance();
        builder.RegisterType<ScreenshotsDiagnosticsService>().SingleInstance();
        builder.RegisterType<AssignmentUpdaterFactory>().SingleInstance();
        builder.RegisterType<MultitenancySettings>().As<IMultitenancySettings>().SingleInstance();
        builder.RegisterType<UserService>().AsSelf().As<IUserService>().SingleInstance();

        builder.RegisterModule<ManicTimeAuthenticationModule>();
        builder.RegisterModule<LicensingModule>();
        builder.RegisterModule<LicensingModule2>();
        builder.RegisterActiveDirectory();
        builder.RegisterModule<MyTimelinesModule>();
        builder.RegisterPrimaryTeams();

        builder.RegisterType<StorageConfigurationStartupService>().As<IStartupService>().SingleInstance();
        builder.RegisterType<AddAdministratorStartupService>().As<IStartupService>().SingleInstance();
        builder.RegisterType<PrimaryTeamsStartupService>().As<IStartupService>().SingleInstance();
        builder.RegisterType<StartupServiceController>().SingleInstance();

        IContainer? container = null;
        builder.Register(c => new KestrelWebHost(container!, c.Resolve<GlobalAppSettings>(), c.Resolve<StartupServiceController>())).As<IWebHost>().SingleInstance();

        container = builder.Build();
        return new AutofacServiceProvider(container);
    }
}
