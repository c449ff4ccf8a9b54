namespace Wallpaper.Core;

using System;

/// <summary>
/// The persisted form of <see cref="PauseScope"/>. It follows the same idea as
/// <see cref="DisplayModeNames"/> for <see cref="DisplayMode"/>.
/// </summary>
public static class PauseScopeNames
{
    /// <summary>The persisted name of <see cref="PauseScope.All"/>.</summary>
    public const string All = "all";

    /// <summary>The persisted name of <see cref="PauseScope.CoveredScreen"/>.</summary>
    public const string Covered = "covered";

    /// <summary>Returns the persisted name for <paramref name="scope"/>; <see cref="TryParse"/> is the inverse.</summary>
    /// <param name="scope">The scope to render.</param>
    /// <returns><see cref="Covered"/> for <see cref="PauseScope.CoveredScreen"/>, <see cref="All"/> for everything else.</returns>
    public static string ToName(PauseScope scope) => scope == PauseScope.CoveredScreen ? Covered : All;

    /// <summary>Returns the scope for <paramref name="name"/>, or false when the name is unknown.</summary>
    /// <param name="name">The persisted value.</param>
    /// <param name="scope">The scope; <see cref="PauseScope.All"/> when the name is unknown.</param>
    /// <remarks>Matches exact casing only.</remarks>
    public static bool TryParse(string? name, out PauseScope scope)
    {
        // Ordinal comparison, so any other casing or a null name fails, and scope is left as
        // default.
        if (!All.Equals(name, StringComparison.Ordinal) && !Covered.Equals(name, StringComparison.Ordinal))
        {
            scope = default;
            return false;
        }

        // At this point the name is "all" or "covered". Anything other than "covered" maps to All.
        scope = name == Covered ? PauseScope.CoveredScreen : PauseScope.All;
        return true;
    }
}
