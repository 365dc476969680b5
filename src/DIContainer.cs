/*
 * Builds one process-wide dependency-injection host, registers the plugin's settings, cheque,
 * invoice, reference-data and printing services, and starts it. The first read of Instance creates
 * and starts the host, and later reads reuse it. Callers then fetch a running hosted service by
 * type or build fresh objects whose constructor arguments come from the container.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Resto.Front.Api.Devices;
using Resto.Front.Api.DrabeDex.Api;
using Resto.Front.Api.DrabeDex.Api.PaymentFactory;
using Resto.Front.Api.DrabeDex.Api.PositionFactory;
using Resto.Front.Api.DrabeDex.Services.Cfg;
using Resto.Front.Api.DrabeDex.Services.DocumentPrinter;
using Resto.Front.Api.DrabeDex.Services.EventHandlers;
using Resto.Front.Api.DrabeDex.Services.Http;
using Resto.Front.Api.DrabeDex.Services.InvoiceFactory;
using Resto.Front.Api.DrabeDex.Services.PaymentTypeManager;
using Resto.Front.Api.DrabeDex.Services.ReferenceManager;
using Resto.Front.Api.DrabeDex.Services.VatManager;
using System.Linq;

namespace Resto.Front.Api.DrabeDex
{
    internal class DIContainer : System.IDisposable
    {
        private bool disposedValue;
        private static DIContainer _instance;

        private DIContainer()
        {
            // The default builder supplies configuration, logging and the service provider, and
            // RegisterServices adds the plugin's types before Build.
            var host = Host.CreateDefaultBuilder();
            host.ConfigureServices(RegisterServices);

            ServiceHost = host.Build();
            // Start runs each hosted service's StartAsync before the constructor returns, so the
            // event handlers are active once Instance is first read.
            ServiceHost.Start();
        }

        internal static DIContainer Instance => _instance ?? (_instance = new DIContainer());

        internal IHost ServiceHost { get; private set; }

        private static void RegisterServices(HostBuilderContext context, IServiceCollection services)
        {
            services.AddSingleton<SettingsService>();

            services.AddSingleton<IChequeTaskProcessor, T88InvoiceServiceChequeTask>();
            services.AddSingleton<IReferenceDataManager, Services.ReferenceManager.ReferenceDataManager>();
            services.AddSingleton<IT88InvoiceServiceApi, T88InvoiceServiceApi>();
            services.AddSingleton<IInvoiceFactory, InvoiceFactory>();
            services.AddSingleton<IPositionFactory, PositionFactory>();
            services.AddSingleton<IPaymentFactory, PaymentFactory>();
            services.AddSingleton<IVatManager, VatManager>();
            services.AddSingleton<IPaymentTypeManager, PaymentTypeManager>();
            services.AddSingleton<IDocumentPrinter, DocumentPrinter>();
            // Hosted services are registered as IHostedService, which is how GetHostedService
            // finds them.
            services.AddHostedService<Services.EventHandlers.ChequeCopy>();
            services.AddHostedService<BeforeOrganizationDetailsEdited>();

            // Typed client registration: HttpAPIClient is transient and receives an HttpClient
            // from the client factory.
            services.AddHttpClient<IHttpAPIClient, HttpAPIClient>();
        }

        public T GetHostedService<T>()
        {
            // Returns default (null for classes) when no hosted service is a T. If several match,
            // the first in registration order wins.
            return ServiceHost.Services.GetServices<IHostedService>()
                .OfType<T>()
                .FirstOrDefault();
        }

        public T CreateService<T>()
        {
            // Builds a new T on every call, even if T is unregistered, and fills its constructor
            // parameters from the container.
            return ActivatorUtilities.CreateInstance<T>(Instance.ServiceHost.Services);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless, so the host is disposed at most
            // once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    ServiceHost.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            System.GC.SuppressFinalize(this);
        }
    }
}
