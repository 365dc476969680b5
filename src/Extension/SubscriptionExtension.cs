/*
 * Gathers the plugin's long-lived subscriptions into one CompositeDisposable: the DI container, a
 * culture-change handler and the cheque task processor resolved from that container. Unsubscribe
 * disposes them all at once.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api.Data.Organization;

namespace Resto.Front.Api.DrabeDex.Extension
{
	internal static class SubscriptionExtension
	{
		/// <summary>
		/// Read from PluginContext once, when the class is first used.
		/// </summary>
		private static readonly IOperationService operationService = PluginContext.Operations;
		private static readonly INotificationService notificationService = PluginContext.Notifications;

		internal static void Subscribe(this CompositeDisposable subscriptions)
		{
			var serviceProvider = DIContainer.Instance.ServiceHost.Services;

			// Because the container is added, disposing the subscriptions also disposes it.
			subscriptions.Add(DIContainer.Instance);
				subscriptions.Add(notificationService.CurrentCultureChanged
					.Subscribe(cultures => ReinitializeCultureSubscribe(cultures.Item1, cultures.Item2)));
				subscriptions.Add(operationService.RegisterChequeTaskProcessor(
					serviceProvider
						.GetService<Resto.Front.Api.Devices.IChequeTaskProcessor>()));
		}

		private static void ReinitializeCultureSubscribe(
			CultureInfo? culture = null,
			CultureInfo? uiCulture = null)
		{
			// When no culture is given, the host terminal's culture and UI culture are used.
			if (culture == null && uiCulture == null)
			{
				var hostTerminalSettings = operationService.GetHostTerminalSettings();
				culture = hostTerminalSettings.Culture;
				uiCulture = hostTerminalSettings.UICulture;
			}

			CultureInfo.CurrentCulture = culture;
			CultureInfo.CurrentUICulture = uiCulture;
			// Setting the default thread cultures as well makes threads started later use the same
			// cultures.
			CultureInfo.DefaultThreadCurrentCulture = culture;
			CultureInfo.DefaultThreadCurrentUICulture = uiCulture;
		}

		internal static void Unsubscribe(this CompositeDisposable subscriptions)
		{
			subscriptions.Dispose();
		}
	}
}
