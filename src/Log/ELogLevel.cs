/*
 * Levels a CLogger entry can carry; Error is the only one.
 */
namespace GARRAVIA.Log
{
    public enum ELogLevel
    {
        Error
    }
}
