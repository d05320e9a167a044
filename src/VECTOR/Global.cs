/*
 * Keeps one assembly-wide static string-to-integer map, null until assigned.
 */
using System.Collections.Generic;

internal class Global
{
    internal static Dictionary<string, int> StringIndexMap;
}
