/*
 * Declares an empty base class shared by the action, comment and document services.
 */
namespace RenveTec.Logic.Services
{
    public class BaseService
    {
    }
}
