/*
 * Each method sends one Unity Analytics custom event, named after the method and carrying no
 * parameters; the AnalyticsResult that Analytics.CustomEvent returns is discarded.
 */
using UnityEngine.Analytics;

/// <summary>
/// The game's analytics events, one name each.
/// </summary>
public static class AnalyticsLocal
{
    public static void AndroidAppIntent() { Analytics.CustomEvent("AndroidAppIntent"); }
    public static void ViewMoreGames() { Analytics.CustomEvent("ViewMoreGames"); }
    public static void OpenWarinSpace() { Analytics.CustomEvent("OpenWarinSpace"); }
    public static void OpenReddit() { Analytics.CustomEvent("OpenReddit"); }
    public static void OpenDiscord() { Analytics.CustomEvent("OpenDiscord"); }
    public static void OpenFacebook() { Analytics.CustomEvent("OpenFacebook"); }
    public static void Shared() { Analytics.CustomEvent("Shared"); }
}
