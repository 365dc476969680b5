using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Resto.Front.Api.DrabeDex.Api.Enums;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;

namespace Resto.Front.Api.DrabeDex.Api.Models
{
	/// <summary>
	/// Body of an invoice signing request sent to the device.
	/// </summary>
	internal class InvoicesRequest
	{
		/// <summary>
		/// Defaults to local time at construction, so a request built early and sent later carries
		/// the earlier time.
		/// </summary>
		[JsonProperty("dateAndTimeOfIssue")]
		public DateTime DateAndTimeOfIssue { get; set; } = DateTime.Now;

		[JsonProperty("cashier")]
		public string Cashier { get; set; }

		[JsonProperty("buyerId")]
		public string BuyerId { get; set; }

		[JsonProperty("buyersCostCenter")]
		public string BuyersCostCenter { get; set; }

		/// <summary>
		/// The JSON key is singular "payment" although the property holds a list.
		/// </summary>
		[JsonProperty("payment")]
		public List<Payment> Payments { get; set; }

		[JsonProperty("totalAmount")]
		public decimal TotalAmount { get; set; }

		[JsonProperty("transactionType")]
		public TransactionType TransactionType { get; set; }

		/// <summary>
		/// This key is capitalised "Items", unlike every other key in the request.
		/// </summary>
		[JsonProperty("Items")]
		public List<Position> Positions { get; set; }

		[JsonProperty("invoiceNumber")]
		public string InvoiceNumber { get; set; }

		[JsonProperty("invoiceType")]
		public DocumentType InvoiceType { get; set; }

		[JsonProperty("referentDocumentNumber")]
		public string ReferentDocumentNumber { get; set; }
		
		[JsonProperty("referentDocumentDT")]
		public string ReferentDocumentDT { get; set; }

		[JsonProperty("options")]
		public InvoiceOptions Options { get; set; }
	}

	public class Payment
	{
		[JsonProperty("amount")]
		public decimal Amount { get; set; }
		[JsonProperty("paymentType")]
		public string PaymentType { get; set; }
	}

	public class Position
	{
		private const int GtinLength = 8;

		private string _gtin;

			/// <summary>
			/// The getter left-pads short codes with zeros to eight characters, e.g. "12345"
			/// becomes "00012345"; codes of eight or more characters and null pass through
			/// unchanged.
			/// </summary>
			[JsonProperty("gtin")]
		public string Gtin
		{
			get
			{
				// With a null code the comparison yields false, so the else branch returns null
				// and the length is never read.
				if (_gtin?.Length < GtinLength)
				{
					return new string('0', GtinLength - _gtin.Length) + _gtin;
				}
				else return _gtin;
			}
			set
			{
				_gtin = value;
			}
		}

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("quantity")]
		public decimal Quantity { get; set; }

		[JsonProperty("labels")]
		public List<string> Labels { get; set; }
		/// <summary>
		/// String contains decimal value with "." as delimeter between integer and fractional part. An SDC (i.e., a secure element) is allowed to round the unit price for internal use (e.g., up to 6 decimal digits).
		/// </summary>
		[JsonProperty("unitPrice")]
		public string UnitPrice { get; set; }

		/// <summary>
		/// A decimal value calculated by the POS.The receipt must contain a total sale amount in which the tax amounts are already included (per the applicable jurisdiction).See also 11 for an example of how the SDC verifies the total amount.
		/// </summary>
		[JsonProperty("totalAmount")]
		public decimal TotalAmount { get; set; }
	}
}
