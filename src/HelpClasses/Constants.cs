/*
 * Holds the ten locale folder codes in one shared static array.
 */
namespace Launcher.HelpClasses
{
    class Constants
    {
        public static readonly string[] I18NFolders = { "deDE", "enGB", "enUS", "ruRU", "ptBR", "esMX", "frFR", "itIT", "ptPT", "esES" };
    }
}
