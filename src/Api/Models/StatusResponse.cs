/*
 * JSON models for a device status response and its tax-rate tables, deserialized by
 * Newtonsoft.Json through the JsonProperty names. The response nests one current TaxRateGroup plus
 * a list of all groups, and each group holds categories with their rates.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Resto.Front.Api.DrabeDex.Api.Models
{
	internal class StatusResponse
	{
		[JsonProperty("isPinRequired")]
		public bool IsPinRequired { get; set; }

		[JsonProperty("auditRequired")]
		public bool AuditRequired { get; set; }

		/// <summary>
		/// Deserialized as a DateTime, so how any offset or zone is read follows Newtonsoft's
		/// default date handling.
		/// </summary>
		[JsonProperty("sdcDateTime")]
		public System.DateTime SdcDateTime { get; set; }

		[JsonProperty("lastInvoiceNumber")]
		public string LastInvoiceNumber { get; set; }

		[JsonProperty("protocolVersion")]
		public string ProtocolVersion { get; set; }

		[JsonProperty("secureElementVersion")]
		public string SecureElementVersion { get; set; }

		[JsonProperty("hardwareVersion")]
		public string HardwareVersion { get; set; }

		[JsonProperty("softwareVersion")]
		public string SoftwareVersion { get; set; }

		[JsonProperty("deviceSerialNumber")]
		public string DeviceSerialNumber { get; set; }

		[JsonProperty("make")]
		public string Make { get; set; }

		[JsonProperty("model")]
		public string Model { get; set; }

		/// <summary>
		/// Mssc and Gsc hold status code strings of the kind StatusDescriptions turns into text.
		/// </summary>
		[JsonProperty("mssc")]
		public List<string> Mssc { get; set; }

		[JsonProperty("gsc")]
		public List<string> Gsc { get; set; }

		[JsonProperty("supportedLanguages")]
		public List<string> SupportedLanguages { get; set; }

		[JsonProperty("uid")]
		public string Uid { get; set; }
		/// <summary>
		/// TaxCoreApi is kept as a plain string, not parsed into a Uri.
		/// </summary>
		[JsonProperty("taxCoreApi")]
		public string TaxCoreApi { get; set; }
		[JsonProperty("currentTaxRates")]
		public TaxRateGroup CurrentTaxRates { get; set; }
		[JsonProperty("allTaxRates")]
		public List<TaxRateGroup> AllTaxRates { get; set; }
	}

	internal class TaxRateGroup
	{
		[JsonProperty("groupId")]
		public int GroupId { get; set; }

		[JsonProperty("validFrom")]
		public System.DateTime ValidFrom { get; set; }

		[JsonProperty("taxCategories")]
		public List<TaxCategory> TaxCategories { get; set; }
	}
	
	internal class TaxCategory
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("categoryType")]
		public int CategoryType { get; set; }

		[JsonProperty("taxRates")]
		public List<TaxRate> TaxRates { get; set; }

		[JsonProperty("orderId")] 
		public int OrderId { get; set; }
	}

	internal class TaxRate
	{
		/// <summary>
		/// A bare JsonProperty uses the C# property name, so these read the JSON keys Rate and
		/// Label, which Newtonsoft matches case-insensitively when deserializing.
		/// </summary>
		[JsonProperty]
		public decimal Rate { get; set; }
		[JsonProperty]
		public string Label { get; set; }
	}
}
