/*
 * Turns status code strings into readable text. A fixed dictionary maps each known code to a short
 * and a full description. GetDescription looks a code up, StatusMessage formats one code as a
 * line, and CodesToMessage joins several such lines. StatusData is the immutable pair of
 * descriptions stored in the dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Resto.Front.Api.DrabeDex.Api.Models
{
	internal static class StatusDescriptions
	{
		/// <summary>
		/// Keys are matched as exact strings with the default comparer, so a code must match
		/// character for character, including leading zeros: "100" does not find "0100".
		/// </summary>
		private static readonly Dictionary<string, StatusData> Codes = new Dictionary<string, StatusData>
		{
			{ "0000", new StatusData("All OK","Command is executed without warnings or errors") },
			{ "0100", new StatusData("Pin OK","PIN code is correct") },
			{ "0210", new StatusData("Internet Available","Internet Connection is available") },
			{ "0220", new StatusData("Internet Unavailable","Internet Connection is not available") },
			{ "1100", new StatusData("Storage 90% Full","Storage used to store audit packages is 90% percent full. It is time to perform the audit.") },
			{ "1300", new StatusData("Smart Card is not present","Secure element card is not inserted in the E-SDC smart card reader") },
			{ "1400", new StatusData("Audit Required","Total Sale and Refund amount reached 75% of the SE limit. It is time to perform the audit.") },
			{ "1500", new StatusData("Pin Code Required","Indicates that POS must provide the PIN code") },
			{ "1999", new StatusData("Undefined Warning","Something is wrong, but a specific warning is not defined for that situation. The manufacturer can use manufacturer-specific codes to describe the warning in more detail") },
			{ "2100", new StatusData("Pin Not OK","PIN code sent by the POS is invalid") },
			{ "2110", new StatusData("Card Locked","The number of allowed PIN entries exceeded. The card is locked for use") },
			{ "2210", new StatusData("SE Locked","Secure Element is locked. No additional invoices can be signed before the audit is completed") },
			{ "2220", new StatusData("SE Communication","Failed E-SDC cannot connect to the Secure Element applet") },
			{ "2230", new StatusData("SE Protocol Mismatch","Secure Element does not support requested protocol version") },
			{ "2310", new StatusData("Invalid tax labels","Tax Labels sent by the POS are not defined") },
			{ "2400", new StatusData("Not configured","SDC device is not fully configured for invoice signing (i.e., tax rates or verification URL are missing)") },
			{ "2800", new StatusData("Field Required","A field is required (a mandatory invoice request field is missing)") },
			{ "2801", new StatusData("Field Value Too Long","The length of the field value is longer than expected") },
			{ "2802", new StatusData("Field Value Too Short","The length of the field value is shorter than expected") },
			{ "2803", new StatusData("Invalid Field Length","The length of the field value is shorter or longer than expected") },
			{ "2804", new StatusData("Field Out Of Range","A field value out of expected range") },
			{ "2805", new StatusData("Invalid Field Value","A field contains an invalid value") },
			{ "2806", new StatusData("Invalid Data Format","The data format is invalid") },
			{ "2807", new StatusData("List Too Short","The list of items or the list of tax labels in the invoice request does not contain at least one element (item/label).") },
			{ "2808", new StatusData("List Too Long","The list of items or the list of tax labels in the invoice request exceeds the maximum allowed number of elements (items/labels) or byte size." +
																" The maximum values depend on an SDC's capacity for processing invoice requests and can be manufacturer-specific.") },
			{ "2809", new StatusData("Secure Element Expired","The digital certificate on the smart card secure element has expired.") },
		};

		/// <summary>
		/// Shared fallback returned for any code not in the dictionary, so a lookup never returns
		/// null for a non-null code.
		/// </summary>
		private static readonly StatusData DefaultData = new StatusData("Unknown status", "Status description unavailable");

		/// <summary>
		/// A null code throws ArgumentNullException from the dictionary lookup rather than falling
		/// back to DefaultData.
		/// </summary>
		public static StatusData GetDescription(string code)
		{
			if(!Codes.TryGetValue(code, out StatusData description)) return DefaultData;
			return description;
		}

		/// <summary>
		/// Example: "2100" gives "2100 - Pin Not OK. PIN code sent by the POS is invalid", and an
		/// unknown "9999" gives "9999 - Unknown status. Status description unavailable".
		/// </summary>
		public static string StatusMessage(string code)
		{
			StatusData description = GetDescription(code);
			return $"{code} - {description.ShortDescription}. {description.FullDescription}";
		}

		public static string CodesToMessage(IEnumerable<string> codes)
		{
			// Null or empty input returns an empty string rather than a blank line, so the section
			// adds nothing to a combined message.
			if(codes==null || codes.Count()==0) return string.Empty;
			StringBuilder sb = new StringBuilder();
			foreach (var code in codes)
			{
				// AppendLine ends every line with Environment.NewLine, including the last one, so
				// the result ends with a line break whenever any code is given.
				sb.AppendLine(StatusMessage(code));
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// Immutable pair of texts, with private setters assigned only in the constructor.
	/// </summary>
	internal class StatusData
	{
		public StatusData(string shortDescription, string fullDescription)
		{
			ShortDescription = shortDescription;
			FullDescription = fullDescription;
		}

		public string ShortDescription { get; private set; }

		public string FullDescription { get; private set; }
	}
}
