/*
 * Holds one configuration entry as a pair of name and value strings.
 */
namespace MenuRole.Forms
{
    class ConfigList
    {
        public string ConfigValue { get; set; }
        public string ConfigName { get; set; }
    }
}
