/*
 * Declares no members, so Newtonsoft serializes an instance as an empty object.
 */
using Newtonsoft.Json;

namespace QuaneFen.Models
{
    public class DeleteOrderData
    {
    }
}
