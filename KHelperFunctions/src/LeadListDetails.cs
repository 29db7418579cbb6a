/*
 * Holds a lead list's id and alias, which default to -1 and an empty string.
 */
namespace KHelperFunctions
{
    public class LeadListDetails
    {
        public int id { get; set; }
        public string alias { get; set; }
        public LeadListDetails()
        {
            this.id = -1;
            this.alias = "";
        }
    }
}
