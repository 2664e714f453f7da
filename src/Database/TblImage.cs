/*
 * The database entry of an uploaded image pair: its name and description, the links and blob
 * names of the high and low image, and its content state.
 */
using Database.Enums;

namespace Database
{
    public class TblImage
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageHigh { get; set; }
        public string ImageLow { get; set; }
        public string NameHigh { get; set; }
        public string NameLow { get; set; }
        public EnumContentState ContentState { get; set; }
    }
}
