namespace Cyroto.MvxPlugins.Extensions.Core
{
    public interface IStringExtensions
    {
        /// <summary>
        /// The text with its diacritics removed, e.g. "São Paulo" becomes "Sao Paulo".
        /// </summary>
        string RemoveAccents(string text);
    }
}
