/*
 * Names the two kinds of token: access and refresh.
 */
namespace RenveTec.Logic
{
    public enum TokenType
    {
        Access,
        Refresh
    }
}
