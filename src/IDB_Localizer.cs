namespace Cal.CalDB
{
    /// <summary>
    /// Gives the text for a key. The library's caller implements it and hands it to the source;
    /// the default entries take their text from it.
    /// </summary>
    public interface IDB_Localizer
    {
        string Localize(string key, bool Suffix_UpperLocstd = false);
    }
}
