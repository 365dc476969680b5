/*
 * Parameterless exception carrying no data beyond the base Exception defaults.
 */
using System;

namespace Resto.Front.Api.DrabeDex.Api.Exceptions
{
	internal class T88AttentionException : Exception
	{
		public T88AttentionException()
		{

		}
	}
}
