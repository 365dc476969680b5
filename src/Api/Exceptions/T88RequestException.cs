/*
 * Exception for a failed request that keeps the HTTP status and the returned Error, and builds its
 * message from the error text plus each model-state property's codes as rendered by
 * StatusDescriptions.
 */
using System;
using System.Net;
using System.Text;
using Resto.Front.Api.DrabeDex.Api.Models;

namespace Resto.Front.Api.DrabeDex.Api.Exceptions
{
	internal class T88RequestException : Exception
	{
		public Error Error { get; private set; }

		public HttpStatusCode StatusCode { get; private set; }

		public T88RequestException(HttpStatusCode statusCode, Error error)
		{
			StatusCode = statusCode;
			Error = error;
		}

		public override string Message
		{
			get
			{
				return Error.Message + "\n" + ModelStatesToMessage(Error.ModelState);
			}
		}

		private static string ModelStatesToMessage(System.Collections.Generic.IEnumerable<ModelError> states)
		{
			StringBuilder sb = new StringBuilder();
			// Each property yields its name on one line, followed by one described line per code.
			foreach (ModelError state in states)
			{
				string modelMessage = StatusDescriptions.CodesToMessage(state.Errors);
				sb.AppendLine(state.Property + "\n" + modelMessage);
			}
			return sb.ToString();
		}
	}
}
