/*
 * Adds ILog extension methods that prefix each entry with the calling file name, line and member,
 * filled in through caller-info attributes. Start and finish markers and debug info go to Info,
 * warnings go to Warn and errors go to Error. Each entry is the base message plus " :: " plus the
 * content. Attached data is written as indented JSON.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Resto.Front.Api.DrabeDex.Extension
{
	internal static class PluginLog
	{
		/// <summary>
		/// Ignoring reference loops keeps objects that point back to themselves from failing
		/// serialization, and StringEnumConverter writes enums by name instead of number.
		/// </summary>
		static readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
		{
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			Formatting = Formatting.Indented,
			Converters =
			{
				new StringEnumConverter()
			}
		};

		const string StartFunction = "Start";
		const string FinishFunction = "Finish";

		public static void StartMethod(this ILog log,
			string text = "",
			object? data = null,
			[CallerMemberName] string functionName = "",
			[CallerLineNumber] long lineNumber = 0,
			[CallerFilePath] string filename = "")
		{
			LogMessage(BaseMessage(functionName, lineNumber, filename),
				Message(StartFunction, text, data),
				log.Info);
		}

		public static void FinishMethod(this ILog log,
			string text = "",
			object? data = null,
			[CallerMemberName] string functionName = "",
			[CallerLineNumber] long lineNumber = 0,
			[CallerFilePath] string filename = "")
		{
			LogMessage(BaseMessage(functionName, lineNumber, filename),
				Message(FinishFunction, text, data),
				log.Info);
		}

		public static void DebugInfo(this ILog log,
			string text = "",
			object? data = null,
			[CallerMemberName] string functionName = "",
			[CallerLineNumber] long lineNumber = 0,
			[CallerFilePath] string filename = "")
		{
			// Null data adds nothing after the colon, so plain text still ends with ":".
			LogMessage(BaseMessage(functionName, lineNumber, filename),
				text + ":" + Serialize(data),
				log.Info);
		}

		public static void DebugWarn(this ILog log,
			string text = "",
			object? data = null,
			[CallerMemberName] string functionName = "",
			[CallerLineNumber] long lineNumber = 0,
			[CallerFilePath] string filename = "")
		{
			LogMessage(BaseMessage(functionName, lineNumber, filename),
				text + ":" + Serialize(data),
				log.Warn);
		}

		/// <summary>
		/// This overload is chosen over the object one when an Exception is passed; it logs the
		/// message, the inner exception's message if there is one, and the stack trace on separate
		/// lines.
		/// </summary>
		public static void DebugError(this ILog log,
			string text,
			Exception ex,
			[CallerMemberName] string functionName = "",
			[CallerLineNumber] long lineNumber = 0,
			[CallerFilePath] string filename = "")
		{
			LogMessage(BaseMessage(functionName, lineNumber, filename),
				text + ": ERROR: " + ex.Message + Environment.NewLine + ex.InnerException?.Message + Environment.NewLine + " StackTrace: " + ex?.StackTrace,
				log.Error);
		}

		public static void DebugError(this ILog log,
			string errorText = "",
			object? data = null,
			[CallerMemberName] string functionName = "",
			[CallerLineNumber] long lineNumber = 0,
			[CallerFilePath] string filename = "")
		{
			LogMessage(BaseMessage(functionName, lineNumber, filename),
				errorText + ": ERROR: " + errorText + ":" + Serialize(data),
				log.Error);
		}

		static string Serialize(object? data)
		{
			// Serialized data starts on a new line so the JSON block sits below the header.
			return data switch
			{
				null => string.Empty,
				_ => "\n" + JsonConvert.SerializeObject(data, _jsonSerializerSettings)
			};
		}

		static void LogMessage(
			string baseMessage,
			string content,
			Action<string>? logMethod)
		{
			// A null log delegate drops the message without logging anything.
			if (logMethod != null) logMethod(baseMessage + " :: " + content);
		}

		static string BaseMessage(string functionName, long lineNumber, string filename)
		{
			// Only the file name is kept, so the directory of the caller's source path stays out
			// of the log.
			return string.Format("(File: {0}, line {1}), Function:: {2}", Path.GetFileName(filename), lineNumber, functionName);
		}

		static string Message(string function, string text, object? data)
		{
			var dataText = string.Empty;
			// Non-null data is labelled with its runtime type name before the JSON.
			if (data != null) dataText = $"{data.GetType()} is:{Serialize(data)}";
			return $"{function}:: {text}: {dataText}";
		}
	}
}
