/*
 * Point choices valued sequentially from zero; All is a distinct value, not combined flags.
 */
using Common_UI;

namespace Common_DataTypes
{
    public enum CRPoints
    {
        None,
        All,
        Local,
        Remote,
        Device1,
        Deivce2
    }
}
