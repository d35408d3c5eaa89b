/*
 * Entity storing one setting as a string key and a string value.
 */
namespace MelsaFen.Data.utils
{
    public partial class SETTINGS
    {
        public string KEY { get; set; }
        public string VALUE { get; set; }
    }
}
