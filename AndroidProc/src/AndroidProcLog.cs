/*
 * Writes tagged lines through Trace.WriteLine, e.g. Info("DM", "x") writes "[INFO][DM] x".
 */
using System.Diagnostics;

internal partial class AndroidProcLog
{
	protected unsafe static sbyte* s_name;

	internal static void Info(string tag, string message)
	{
		Trace.WriteLine("[INFO][" + tag + "] " + message);
	}

	internal static void Error(string tag, string message)
	{
		Trace.WriteLine("[ERROR][" + tag + "] " + message);
	}
}
