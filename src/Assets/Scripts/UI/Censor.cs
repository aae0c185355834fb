/*
 * Checks and masks text against one case-insensitive pattern: ApproveText rejects any text with a
 * match, and CensorText replaces each match with as many asterisks.
 */
using System.Text.RegularExpressions;

// Filters improper words out of callsigns, game names and chat
public static class Censor
{
    /// <summary>
    /// The terms match anywhere, so a longer word that contains one also fails approval.
    /// </summary>
    private static readonly Regex bannedWords = new Regex("fuck|shit|cunt|bitch|nigg|fag|whore|slut|pussy|bastard|asshole|retard|twat|wank|dildo|penis|vagina", RegexOptions.IgnoreCase);

    public static bool ApproveText(string text)
    {
        return !bannedWords.IsMatch(text);
    }

    public static string CensorText(string text)
    {
        return bannedWords.Replace(text, m => new string('*', m.Length));
    }
}
