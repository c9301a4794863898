/*
 * Pairs a document id, used as the NSwag document name and in its JSON path, with a display title.
 */
namespace GarsaNex.Util.Swagger
{
    public class SwaggerGroupItem
    {
        public SwaggerGroupItem(string groupId, string groupName)
        {
            this.GroupId = groupId;
            this.GroupName = groupName;
        }

        public string GroupId { get; set; }

        public string GroupName { get; set; }
    }
}
