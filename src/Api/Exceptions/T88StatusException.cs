/*
 * Exception carrying two lists of status code strings; its message renders the Gsc list, then the
 * Mssc list, one described line per code.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api.DrabeDex.Api.Models;

namespace Resto.Front.Api.DrabeDex.Api.Exceptions
{
	internal class T88StatusException : Exception
	{
		private IEnumerable<string> MsscCodes { get; set; }

		private IEnumerable<string> GscCodes { get; set; }

		public T88StatusException(IEnumerable<string> msscCodes, IEnumerable<string> gscCodes)
		{
			MsscCodes = msscCodes;
			GscCodes = gscCodes;
		}

		public override string Message
		{
			get
			{
				// A null or empty list leaves its section blank after the label.
				return "Gsc: " + StatusDescriptions.CodesToMessage(GscCodes) + "\nMssc: " + StatusDescriptions.CodesToMessage(MsscCodes);
			}
		}
	}
}
