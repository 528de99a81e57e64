/*
 * Declares a class with no properties, so an instance carries no data.
 */
namespace VELTEVIK.Common.Models.Dtos
{
    public class QueryNotificationDto
    {
    }
}
