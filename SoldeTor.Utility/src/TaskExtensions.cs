/*
 * Forget lets a caller drop a task without awaiting it.
 */
using System.Threading.Tasks;

namespace SoldeTor.Utility
{
    public static class TaskExtensions
    {
        // supress await warning
        public static void Forget(this Task task) { }
    }
}
