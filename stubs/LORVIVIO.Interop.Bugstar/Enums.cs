// Stand-in for the enums of LORVIVIO.Interop.Bugstar (maker's bug tracker client, not available).
namespace LORVIVIO.Interop.Bugstar
{
    public enum BugCategory { A, B, C, D, Task, Todo, Wish, Track, Development }

    public enum BugState { Open, Resolved, Closed, Waived }

    public enum Workflow { Simple, RequiresBuild, RequiresVerification }

    public enum BugAction { Fix, Waive }
}
