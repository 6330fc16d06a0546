/*
 * A language choice: display name, culture code, image and whether it's selected.
 */
namespace GARVAREN.Entity.Models
{
    public class LanguageModel
    {
        public string Name { get; set; }

        public string CultureCode { get; set; }

        public string Image { get; set; }

        public bool IsSelected { get; set; }
    }
}
