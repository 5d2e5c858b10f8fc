/*
 * Wraps I2 Localization lookups. Translate fetches the text for a key, and its overloads then fill
 * in numbered or named parameters through LocalizationManager.ApplyLocalizationParams. Key holds
 * the term strings as constants. Translation exposes one property per key, and each property calls
 * Translate whenever it is read, so the text follows the language active at that moment. The
 * numbered overload reuses one static dictionary across calls.
 */
using System.Collections.Generic;
using I2.Loc;

public static class Loc
{
    /// <summary>
    /// Parameter names for the positional overload. The value at position i is stored under
    /// _indices[i], so at most ten parameters can be passed.
    /// </summary>
    private static readonly string[] _indices = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

    /// <summary>
    /// Scratch dictionary shared by every positional call instead of allocating a new one. Its
    /// contents only last until the next such call.
    /// </summary>
    public static Dictionary<string, object> _parameterDictionary = new Dictionary<string, object>(10);

    public static string Translate(string key)
    {
        // Looks up the term with fixed arguments and returns the text before any parameters are
        // applied. The two overloads below start from this result.
        return LocalizationManager.GetTranslation(key, true, 0, true, false, null, null);
    }

    public static string Translate(string key, params string[] parameters)
    {
        // Cleared first so that entries from an earlier call with more parameters do not carry
        // over. After a call with three values, a two-value call would otherwise still hold key
        // "2".
        _parameterDictionary.Clear();
        for (int i = 0; i < parameters.Length; i++)
        {
            // Example: Translate(Key.clan_membercount, "5", "20") stores "0"→"5" and "1"→"20", so
            // placeholders named 0 and 1 in the text receive those values.
            _parameterDictionary[_indices[i]] = parameters[i];
        }

        var translation = Translate(key);
        LocalizationManager.ApplyLocalizationParams(ref translation, _parameterDictionary, true);
        return translation;
    }

    public static string Translate(string key, Dictionary<string, object> parameters)
    {
        // Works like the positional form, except the caller supplies the names and values, so the
        // shared dictionary is left untouched.
        var translation = Translate(key);
        LocalizationManager.ApplyLocalizationParams(ref translation, parameters, true);
        return translation;
    }

    public static class Translation
    {
        /// <summary>
        /// Each property does a fresh lookup on every read, and nothing is cached.
        /// </summary>
        public static string clan_joinrequestsent => Translate(Key.clan_joinrequestsent);
        public static string clan_leavemessage => Translate(Key.clan_leavemessage);
        public static string clan_membercount => Translate(Key.clan_membercount);
        public static string clan_minvalor => Translate(Key.clan_minvalor);
        public static string clan_roletype_founder => Translate(Key.clan_roletype_founder);
        public static string clan_roletype_member => Translate(Key.clan_roletype_member);
        public static string clan_roster => Translate(Key.clan_roster);
        public static string clan_type_closed => Translate(Key.clan_type_closed);
        public static string clan_type_inviteonly => Translate(Key.clan_type_inviteonly);
        public static string clan_type_open => Translate(Key.clan_type_open);
        public static string genaral_valor => Translate(Key.genaral_valor);
        public static string general_clan => Translate(Key.general_clan);
        public static string general_decline => Translate(Key.general_decline);
        public static string general_edit => Translate(Key.general_edit);
        public static string general_join => Translate(Key.general_join);
        public static string general_leave => Translate(Key.general_leave);
        public static string general_place => Translate(Key.general_place);
        public static string general_role => Translate(Key.general_role);
        public static string general_search => Translate(Key.general_search);
        public static string something => Translate(Key.something);
    }

    public static class Key
    {
        /// <summary>
        /// Term names as they appear in the localization source. Each field name is its term with
        /// the dots replaced by underscores.
        /// </summary>
        public const string clan_joinrequestsent = "clan.joinrequestsent";
        public const string clan_leavemessage = "clan.leavemessage";
        public const string clan_membercount = "clan.membercount";
        public const string clan_minvalor = "clan.minvalor";
        public const string clan_roletype_founder = "clan.roletype.founder";
        public const string clan_roletype_member = "clan.roletype.member";
        public const string clan_roster = "clan.roster";
        public const string clan_type_closed = "clan.type.closed";
        public const string clan_type_inviteonly = "clan.type.inviteonly";
        public const string clan_type_open = "clan.type.open";
        public const string genaral_valor = "genaral.valor";
        public const string general_clan = "general.clan";
        public const string general_decline = "general.decline";
        public const string general_edit = "general.edit";
        public const string general_join = "general.join";
        public const string general_leave = "general.leave";
        public const string general_place = "general.place";
        public const string general_role = "general.role";
        public const string general_search = "general.search";
        public const string something = "something";
    }
}
