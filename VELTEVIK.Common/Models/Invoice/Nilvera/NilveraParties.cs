/*
 * Declares PartyInfo and Invoiceline, two model classes with no members.
 */
namespace VELTEVIK.Common.Models.Invoice.Nilvera
{
    public class PartyInfo
    {
    }

    public class Invoiceline
    {
    }
}
