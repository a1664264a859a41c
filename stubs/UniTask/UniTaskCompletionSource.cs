// Stand-in for UniTask's UniTaskCompletionSource (Cysharp.Threading.Tasks): a task completed by hand.
namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource
    {
        private readonly Promise promise = new Promise();

        public UniTask Task => new UniTask(promise);

        /// <summary>Returns false when the task was already completed.</summary>
        public bool TrySetResult()
        {
            return promise.TrySetResult();
        }
    }
}
