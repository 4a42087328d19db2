/*
 * Formats a DateTime with the short time ("t") or short date ("d") pattern of the current culture.
 */
using UnityEngine;
using System;
using System.Globalization;

public static class DateTimeExtensions {

	public static string ToShortTimeString(this DateTime dateTime)
	{
		return dateTime.ToString("t", DateTimeFormatInfo.CurrentInfo);
	}
	
	public static string ToShortDateString(this DateTime dateTime)
	{
		return dateTime.ToString("d", DateTimeFormatInfo.CurrentInfo);
	}
}
