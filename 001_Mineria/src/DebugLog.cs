/*
 * Static logging entry points. Every method discards its arguments except LogException, which
 * forwards to Unity's Debug.LogException, and DescribeIndex, which returns an empty string.
 */
using System;
using UnityEngine;
using SH.Model;

public sealed class DebugLog
{
	public static void LogEntries(ISpeedAdjustable[] requests) {}

	public static void LogEntry(ISpeedAdjustable request) {}

	/// <summary>
	/// Callers get an empty string for every code, never null.
	/// </summary>
	public static string DescribeIndex(int errorCode)
	{
		return string.Empty;
	}

	public static void LogPair(string tag, string msg) {}

	public static void LogFormat(string format, params object[] args) {}

	public static void LogException(Exception exception)
	{
		Debug.LogException(exception);
	}

	public static void LogWarningFormat(string format, params object[] args) {}

	public static void Log(object obj) {}

	public static void LogErrorFormat(string format, params object[] args) {}

	public static void LogWarning(object obj) {}
}
