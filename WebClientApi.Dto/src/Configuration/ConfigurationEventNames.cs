/*
 * Holds event name constants; ConfigSectionChangedEventDto returns CONFIG_SECTION_CHANGED as its
 * EventName.
 */
namespace WebClientApi.Dto.Configuration
{
    public class ConfigurationEventNames
    {
        public const string CONFIG_SECTION_CHANGED = "ConfigSectionChanged";
    }
}
