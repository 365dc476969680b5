/*
 * Builds a dictionary from "key - value" strings by splitting on hyphens and trimming both halves.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Resto.Front.Api.DrabeDex.Extension
{
	internal static class StringCollectionExtension
	{
		public static Dictionary<string, string> ParseSettingsDefines(this StringCollection strings)
		{
			var dictionary = new Dictionary<string, string>();
			foreach (var config in strings)
			{
				// Text after a second hyphen is dropped; a missing hyphen or a repeated key
				// throws.
				var parts = config.Split('-');
				dictionary.Add(parts[0].Trim(), parts[1].Trim());
			}

			return dictionary;
		}
	}
}
