/*
 * Error categories with fixed numeric values: communication, business logic, account-related.
 */
namespace Markers.Model
{
    public enum ErrorType
    {
        Communication = 0,

        BusinessLogic = 1,

        AccountRelated = 2,
    }
}
