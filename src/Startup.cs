/*
 * Wires the application together at startup. AddWelreRixServices first copies configuration values
 * into the static AppSettings, then registers the database context, the application services and
 * the external API clients. The clients' configuration objects are taken from AppSettings, so
 * those assignments must run first. UseWelreRix runs database setup on the built application, and
 * InitializeTimers starts the fund-transfer timer from a short-lived service scope.
 */
using WelreRix.Data;
using WelreRix.Factories;
using WelreRix.Persistance;
using WelreRix.Requests.Mobile;
using WelreRix.Services;
using WelreRix.Services.Backend;
using WelreRix.Services.Mobile;
using ApplicationCore.Common.Extensions;
using DirectPay.Biller;
using DirectPay.CEFT;
using DirectPay.IPG;
using Email;
using EChannelling;
using EvvoLor.Helpers.Timers;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Pomelo.EntityFrameworkCore.MySql.Infrastructure;
using SMS.Dialog;
using System.Collections.Generic;
using Thyaga;

namespace WelreRix
{
    public static class Startup
    {
        public static IServiceCollection AddWelreRixServices(this IServiceCollection services, IConfiguration configuration)
        {
            // Indexer values are null when a key is absent; the int.Parse calls below throw
            // ArgumentNullException for a missing key and FormatException for non-numeric text,
            // which stops startup.
            AppSettings.SecretKey = configuration["SecretKey"];
            AppSettings.AppSecretKey = configuration["AppSecretKey"];  
            AppSettings.OTPSecretKey = configuration["OTPSecretKey"];  
            AppSettings.OTPResendDuration = int.Parse(configuration["OTPResendDuration"]);  
            AppSettings.TokenDuration = int.Parse(configuration["TokenDuration"]);
            AppSettings.TokenRefreshDuration = int.Parse(configuration["TokenRefreshDuration"]);
            AppSettings.NotificationAPI = configuration["NotificationAPI"];
            AppSettings.MaxDevicesPerUser = int.Parse(configuration["MaxDevicesPerUser"]);
            // Get returns null when the section is missing or empty, so these lists and the
            // configuration objects below may be null.
            AppSettings.RefundRequestMails = configuration.GetSection("RefundRequestMails").Get<List<string>>();
            AppSettings.CeftFailMails = configuration.GetSection("CeftFailMails").Get<List<string>>();

            AppSettings.EmailConfiguration = configuration.GetSection("EmailConfiguration").Get<EmailConfiguration>();
            AppSettings.DialogSMSConfiguration = configuration.GetSection("DialogSMSConfiguration").Get<DialogSMSConfiguration>();
            AppSettings.IPGConfiguration = configuration.GetSection("IPGConfiguration").Get<DPIPGConfiguration>();
            AppSettings.CEFTConfiguration = configuration.GetSection("CEFTConfiguration").Get<CEFTConfiguration>();
            AppSettings.BillerConfiguration = configuration.GetSection("BillerConfiguration").Get<BillerConfiguration>();
            AppSettings.ThyagaConfiguration = configuration.GetSection("ThyagaConfiguration").Get<ThyagaConfiguration>();
            // The eChannelling settings are read from the section named ECConfiguration.
            AppSettings.EChannellingConfiguration = configuration.GetSection("ECConfiguration").Get<EChannellingConfiguration>();
            AppSettings.PusherConfiguration = configuration.GetSection("PusherConfiguration").Get<PusherConfiguration>();


            #region Database

            var conn = configuration.GetConnectionString("ApplicationDB");
            // ServerVersion.AutoDetect opens a connection to read the server version, so the
            // database must be reachable while services are registered. The context is transient,
            // so each resolution creates a new instance.
            services.AddDbContext<ApplicationDBContext>(options =>
                options.UseMySql(conn, ServerVersion.AutoDetect(conn)), ServiceLifetime.Transient);

            // Resolves the interface through the concrete registration above, so each request for
            // IApplicationDBContext also gets a new context.
            services.AddTransient<IApplicationDBContext>(provider =>
            {
                return provider.GetService<ApplicationDBContext>();
            });

            // The factory is built once from the same connection string and shared as a singleton.
            var dbFactory = new ApplicationDbContextFactory(conn);
            services.AddSingleton<ApplicationDbContextFactory>(dbFactory);
            // Scoped services live for one DI scope, such as one HTTP request, and are shared by
            // everything resolved in that scope.
            services.AddScoped<IAuthService, AuthService>();
            services.AddScoped<IUserService, UserService>();
            services.AddScoped<IRoleService, RoleService>();
            services.AddScoped<IBranchService, BranchService>();
            services.AddScoped<IAdvertisementService, AdvertisementService>();
            services.AddScoped<IBankService, BankService>();
            services.AddScoped<IIPGProviderService, IPGProviderService>();
            services.AddScoped<IIPGCurrencyService, IPGCurrencyService>();
            services.AddScoped<IKycService, KycService>();
            services.AddScoped<IMobileAuthService, MobileAuthService>();
            services.AddScoped<IMobileUserService, MobileUserService>();
            services.AddScoped<IMobileGeneralService, MobileGeneralService>();
            services.AddScoped<IIPGService, IPGService>();
            services.AddScoped<IAppVersionService, AppVersionService>();
            services.AddScoped<ICeftService, CeftService>();
            services.AddScoped<IBeneficiaryService, BeneficiaryService>();
            services.AddScoped<IBillerService, BillerService>();
            services.AddScoped<IThyagaService, ThyagaService>();
            services.AddScoped<IEChannellingService, EChannellingService>();
            
            services.AddScoped<IAppUserService, AppUserService>();  
            services.AddScoped<IDashBoardService, DashboardService>();
            services.AddScoped<ITranHistoryService, TranHistoryService>();
            services.AddScoped<IReportService, ReportService>();

            services.AddScoped<INotificationsService, NotificationsService>();
            services.AddScoped<INewsFeedService, NewsFeedService>();

            services.AddScoped<ISequenceGenerator, SequenceGenerator>();
            services.AddScoped<IActivityLogService, ActivityLogService>();

            // CommissionEngine is resolved through ICommissionEngine and keeps the transient
            // context it received for its whole scope.
            services.AddScoped<ICommissionEngine, CommissionEngine>();
            services.AddScoped<INotificationService, NotificationService>();
            services.AddScoped<ICEFTFundTransferTimer, CEFTFundTransferTimer>();

        


            // Each configuration object is registered as the singleton instance held in
            // AppSettings, and the API client after it is scoped.
            services.AddSingleton<EmailConfiguration>(AppSettings.EmailConfiguration);
            services.AddScoped<EmailManagerService>();

            services.AddSingleton<DialogSMSConfiguration>(AppSettings.DialogSMSConfiguration);
            services.AddScoped<DialogSMSService>();

            services.AddSingleton<DPIPGConfiguration>(AppSettings.IPGConfiguration);
            services.AddScoped<DPIPGService>();

            services.AddSingleton<CEFTConfiguration>(AppSettings.CEFTConfiguration);
            services.AddScoped<CEFTAPIService>();

            services.AddSingleton<BillerConfiguration>(AppSettings.BillerConfiguration);
            services.AddScoped<BillerAPIService>();

            services.AddSingleton<ThyagaConfiguration>(AppSettings.ThyagaConfiguration);
            services.AddScoped<ThyagaAPIService>();

            services.AddSingleton<EChannellingConfiguration>(AppSettings.EChannellingConfiguration);
            services.AddScoped<EChannellingAPIService>();


            #endregion Database


            return services;
        }

        public static IApplicationBuilder UseWelreRix(this IApplicationBuilder app)
        {
            // Runs EnsureCreated and then CreateDbFunctions for ApplicationDBContext, and returns
            // the same builder for chaining.
            app.EnsureCreated<ApplicationDBContext>();
            app.CreateDbFunctions<ApplicationDBContext>();
            return app;
        }
    }


    public static class WebAplicationExtensions
    {
        public static WebApplication InitializeTimers(this WebApplication webApplication)
        {
            // The timer is registered as scoped, so it is resolved from a scope created here, and
            // that scope is disposed when the method returns.
            using (var serviceScope = webApplication.Services.GetRequiredService<IServiceScopeFactory>().CreateScope())
            {
                var ceftTimer = serviceScope.ServiceProvider.GetService<ICEFTFundTransferTimer>();
                // The start task is not awaited and receives a default cancellation token, so the
                // method returns without waiting for the timer to start.
                ceftTimer.StartAsync(default);
                return webApplication;
            }
        }
    }
}
