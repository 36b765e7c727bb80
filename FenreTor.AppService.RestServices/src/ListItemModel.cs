/*
 * Shared id and name pair used in many option lists.
 */
namespace FenreTor.AppService.RestServices
{
    public class ListItemModel
    {
        public int Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Returns Name, so a combobox or list shows the name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
