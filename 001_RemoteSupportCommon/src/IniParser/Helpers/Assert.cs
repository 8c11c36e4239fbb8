namespace IniParser.Helpers
{
    static class Assert
    {
        internal static bool StringHasNoBlankSpaces(string s) => s.Contains(" ") == false;
    }
}
