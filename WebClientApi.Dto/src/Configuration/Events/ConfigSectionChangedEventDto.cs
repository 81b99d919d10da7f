/*
 * Config change event whose EventName is fixed here but virtual, so subclasses may override it.
 */
namespace WebClientApi.Dto.Configuration.Events
{
    public class ConfigSectionChangedEventDto
    {
        public virtual string EventName => ConfigurationEventNames.CONFIG_SECTION_CHANGED;
        public long ChangedSections { get; set; }
    }
}
