/*
 * Static logging helpers that wrap a message or exception in a tagged text block and send it to
 * System.Diagnostics. Errors, exceptions, fatal and invalid-path reports go through Trace.Fail,
 * while warnings and user messages only write a line through Debug. Defining TRACE and DEBUG here
 * keeps those conditional calls compiled in this file.
 */
#define TRACE
#define DEBUG

using System;
using System.Diagnostics;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace SelnoVan
{
	public class Log
	{
		/// <summary>
		/// Runs once before first use, so every entry reaches the listeners at once without an
		/// explicit Flush.
		/// </summary>
		static Log()
		{
			Trace.AutoFlush = true;
			Debug.AutoFlush = true;
		}
		
		/// <summary>
		/// Callers built without DEBUG drop Assert calls entirely, so the condition is not even
		/// evaluated there.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Assert(bool condition, params Object[] parList)
		{
			if (!condition)
				Log.Error("Assert failed", parList);
		}

		/// <summary>
		/// Log an error
		/// </summary>
		public static void Error(string errorMessage, params Object[] parList)
		{
			// Capacity is message length plus 128 per argument, e.g. a 20-char message with 2
			// arguments starts at 276.
			StringBuilder sbMessage = new StringBuilder(errorMessage.Length + parList.Length * 128);
			sbMessage.Append("[Message]\n");
			sbMessage.Append(errorMessage);
			sbMessage.Append("\n");
			// The short message is the Fail message and the tagged block its detail text.
			Trace.Fail(errorMessage,sbMessage.ToString());
		}
		
		/// <summary>
		/// Log a warning
		/// </summary>
		public static void Warning(string warningMessage, params Object[] parList)
		{
			StringBuilder sbMessage = new StringBuilder(warningMessage.Length + parList.Length * 128);
			sbMessage.Append("[Message]\n");
			sbMessage.Append(warningMessage);
			sbMessage.Append("\n");

			// In this overload the second argument is the category, so the block is written as the
			// category.
			Debug.WriteLine(warningMessage, sbMessage.ToString());
		}
		
		
		public static void Exception(Exception ex, params Object[] parList)
		{
			String sEx = ex.ToString();
			StringBuilder sbMessage = new StringBuilder(sEx.Length + parList.Length * 128);
			sbMessage.Append("[Exception]\n");
			sbMessage.Append(sEx);
			sbMessage.Append("\n");
			// Joins only one level of inner exception with " -- "; ToString text goes in the
			// detail.
			String error = ex.Message;
			if (null != ex.InnerException)
				error = error + " -- " + ex.InnerException.Message;
			Trace.Fail(error,sbMessage.ToString());
		}
		
		public static void SysFatalError(String errorMessage,  params Object[] parList)
		{
			StringBuilder sbMessage = new StringBuilder(errorMessage.Length + parList.Length * 128);
			sbMessage.Append("[Message]\n");
			sbMessage.Append(errorMessage);
			sbMessage.Append("\n");
			// Single-argument Fail: the tagged block is the whole message, with no separate
			// detail.
			Trace.Fail(sbMessage.ToString());
		}
		
		public static void SiteFatalError(String errorMessage,  params Object[] parList)
		{
			StringBuilder sbMessage = new StringBuilder(errorMessage.Length + parList.Length * 128);
			sbMessage.Append("[Message]\n");
			sbMessage.Append(errorMessage);
			sbMessage.Append("\n");

			Trace.Fail(errorMessage, sbMessage.ToString());
		}
		
		
		public static void InvalidCodePath(String message, params Object[] parList)
		{
			StringBuilder sbMessage = new StringBuilder(message.Length + parList.Length * 128);
			sbMessage.Append("[Message]\n");
			sbMessage.Append(message);
			sbMessage.Append("\n");
			
			Trace.Fail(message, sbMessage.ToString());
		}

		/// <summary>
		/// Log a message to the user
		/// </summary>
		public static void UserError(string userErrorMessage, params Object[] parList)
		{
			StringBuilder sbMessage = new StringBuilder(userErrorMessage.Length + parList.Length * 128);
			sbMessage.Append("[UserMessage]\n");
			sbMessage.Append(userErrorMessage);
			sbMessage.Append("\n");
			Debug.WriteLine(sbMessage.ToString());
		}
	}
	
}
