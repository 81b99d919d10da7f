/*
 * Wraps the IceLink Android recorder so that the shared Audio instance is told when capture starts
 * and stops.
 */
using Android.Content;
using CALBEREL.SoldeTor.Environment.Core;
using FM.IceLink;
using FM.IceLink.Android;

namespace CALBEREL.SoldeTor.Softphone
{

	public class AudioRecordSource : FM.IceLink.Android.AudioRecordSource
	{
		public AudioRecordSource(Context context, AudioConfig config) : base(context, config)
		{
		}

		protected override Future<object> DoStop()
        {
			// EndCall runs before the base stop, so it still happens when stopping fails.
			Audio.Instance.EndCall();

            var promise = new Promise<object>();
            base.DoStop().Then(o =>
            {
                promise.Resolve(o);
            },
            (ex) =>
            {
                // A NullReferenceException from the base stop resolves the promise with null as if
                // stopping succeeded. Any other error rejects it.
                if (ex is System.NullReferenceException)
                {
                    promise.Resolve(null);
                    return;
                }
                promise.Reject(ex);
            });
            return promise;
        }

		public override Future<object> Start()
        {
			Audio.Instance.StartCall();

			return base.Start();
        }
    }
}
