/*
 * Contract for a keyed setting: read, set, parse from text, or reset to default.
 */
namespace Ixnovik.Core.Shared
{
    interface IIxnovikSettingsItem
    {
        string Key { get; }

        object GetValue();

        void SetValue(object value);

        void ParseAndSetValue(string value);

        void SetDefault();
    }
}
