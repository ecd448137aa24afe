/*
 * Adds no fields, so only the inherited errors list and success flag are read.
 */
using Newtonsoft.Json;

namespace QuaneFen.Models
{
    public class SetBonusLimitResponse: ResponseBase
    {
    }
}
