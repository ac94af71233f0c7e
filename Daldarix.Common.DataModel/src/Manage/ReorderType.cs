/*
 * Places a moved reference relative to a drop target; None is zero and thus the default.
 */
namespace Daldarix.Common.DataModel.Manage
{
    public enum ReorderType
    {
        None = 0,
        Above = 1,
        On = 2,
        Below = 3,
        Before = 4,
        After = 5,
        Inside = 6,
    }
}
